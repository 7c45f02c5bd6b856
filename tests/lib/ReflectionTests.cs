/*
 * Tests the reflection extensions on the nested Thing type. It checks reading and writing fields
 * and properties by name, including private ones, calling methods by name, reading Description
 * attributes from enum values and members, and the type helpers for creating instances, checking
 * inheritance and wrapping a single value.
 */
using System;
using System.ComponentModel;
using System.Linq;
using com.syrorel.util;
using Xunit;

#pragma warning disable CS0618
namespace tests.lib {
	public class ReflectionTests {
		/// <summary>
		/// Only Apple has a Description, so Pear gives null.
		/// </summary>
		enum Fruit { [Description("red fruit")] Apple, Pear }

		abstract class Base { }
		class Thing : Base {
			[Description("a number")] public int Field = 1;
			private string hidden = "h";
			public string Prop { get; set; } = "p";
			public int ReadOnly => 7;
			public readonly int Fixed = 3;
			public int Add(int a, int b) => a + b;
			public string Hidden => hidden;
		}

		[Fact]
		public void GetsFieldsAndPropertiesByName() {
			var t = new Thing();
			Assert.True(t.TryGetFieldOrProperty("Field", out int f));
			Assert.True(t.TryGetFieldOrProperty("Prop", out string p));
			// The lookup also reaches the private field "hidden".
			Assert.True(t.TryGetFieldOrProperty("hidden", out object h));
			Assert.Equal((1, "p", "h"), (f, p, (string)h));
			Assert.False(t.TryGetFieldOrProperty("Missing", out int _));
			// The call returns false both for an unknown name and when the stored value doesn't
			// fit the requested out type, such as the string Prop read as int.
			Assert.False(t.TryGetFieldOrProperty("Prop", out int _));
		}

		[Fact]
		public void SetsFieldsAndPropertiesWhenTheValueFits() {
			var t = new Thing();
			Assert.True(t.TrySetFieldOrProperty("Field", 5));
			Assert.True(t.TrySetFieldOrProperty("Prop", (object)"q"));
			// A null value with an explicit string type is accepted by the string property, which
			// then reads null.
			Assert.True(t.TrySetFieldOrProperty("Prop", null, typeof(string)));
			Assert.True(t.TrySetFieldOrProperty("hidden", (object)"x"));
			Assert.Equal((5, null, "x"), (t.Field, t.Prop, t.Hidden));
			Assert.False(t.TrySetFieldOrProperty("Field", (object)"text"));
			// A null declared as object doesn't fit the int field. The get-only property, the
			// readonly field and unknown names are refused as well.
			Assert.False(t.TrySetFieldOrProperty("Field", null, typeof(object)));
			Assert.False(t.TrySetFieldOrProperty("ReadOnly", (object)1));
			Assert.False(t.TrySetFieldOrProperty("Fixed", (object)1));
			Assert.False(t.TrySetFieldOrProperty("Missing", (object)1));
		}

		[Fact]
		public void InvokesMethodsByNameAndArguments() {
			var t = new Thing();
			Assert.Equal(5, t.InvokeMethod("Add", new object[] { 2, 3 }));
			// A wrong argument count, a wrong argument type or an unknown method each give null
			// instead of throwing.
			Assert.Null(t.InvokeMethod("Add", new object[] { 2 }));
			Assert.Null(t.InvokeMethod("Add", new object[] { 2, "3" }));
			Assert.Null(t.InvokeMethod("Missing", new object[0]));
		}

		[Fact]
		public void DescriptionsComeFromTheAttribute() {
			Assert.Equal("red fruit", Fruit.Apple.GetDescriptionStrByAttribute());
			Assert.Null(Fruit.Pear.GetDescriptionStrByAttribute());
			// An undefined enum value gives null.
			Assert.Null(((Fruit)9).GetDescriptionStrByAttribute());
			Assert.Equal("a number", new Thing().GetDescriptionStrByAttribute("Field"));
			Assert.Null(new Thing().GetDescriptionStrByAttribute("Prop"));
		}

		[Fact]
		public void TypeHelpers() {
			Assert.IsType<Thing>(typeof(Thing).CreatInstance());
			// An abstract type, and string with no parameterless constructor, both give null.
			Assert.Null(typeof(Base).CreatInstance());
			Assert.Null(typeof(string).CreatInstance<string>());
			Assert.True(typeof(Thing).IsClassAndExtend(typeof(Base)));
			// The type itself doesn't count, so only a strict subclass passes IsClassAndExtend.
			Assert.False(typeof(Thing).IsClassAndExtend(typeof(Thing)));
			// The same struct type, or an interface it implements, both pass IsStructAndExtend.
			// String fails because it is a class.
			Assert.True(typeof(int).IsStructAndExtend(typeof(int)));
			Assert.True(typeof(int).IsStructAndExtend(typeof(IComparable)));
			Assert.False(typeof(string).IsStructAndExtend(typeof(object)));
			// A null value wraps to an empty sequence, not to a sequence holding one null.
			Assert.Empty(((string)null).WarpAsOneElementEnumerable());
			Assert.Equal(new[] { "a" }, "a".WarpAsOneElementEnumerable());
		}
	}
}
