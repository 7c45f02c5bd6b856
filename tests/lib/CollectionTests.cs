/*
 * Checks the observable collections and the adapter types. EventList and EventDictionary raise
 * added, removed and changed events, and ask adding and removing filters before each change. On
 * Dispose they notify and dispose whatever is tied to them. The adapters build collection,
 * comparer and grouping interfaces from plain data and delegates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.syrorel.toolkit;
using com.syrorel.util;
using com.syrorel.util.toolkit;
using Xunit;

#pragma warning disable CS0612
namespace tests.lib {
	public class CollectionTests {
		class Item : IDisposable {
			public readonly string Name; public bool Disposed;
			public Item(string name) { Name = name; }
			public void Dispose() => Disposed = true;
			public override string ToString() => Name;
		}

		/// <summary>
		/// Records + and - for each item and ! for each change event, so one string shows both the
		/// order and the batching.
		/// </summary>
		static List<string> Watch(EventList<Item> l) {
			var log = new List<string>();
			l.onAddedEvent += i => log.Add("+" + i);
			l.onRemovedEvent += i => log.Add("-" + i);
			l.onChangedEvent += () => log.Add("!");
			return log;
		}

		[Fact]
		public void EventListNotifiesAndFilters() {
			Item a = new Item("a"), b = new Item("b"), x = new Item("x"), keep = new Item("keep");
			var l = new EventList<Item>();
			var log = Watch(l);
			// x may never be added, and keep may never be removed.
			l.onAddingFliter += i => i != x;
			l.onRemovingFliterEvent += i => i != keep;
			l.Add(a);
			l.Add(x);
			l.AddRange(new[] { b, x, keep });
			l[0] = x;
			l[0] = b;
			Assert.False(l.Remove(keep));
			l.RemoveAt(0);
			l.AddWithoutFilter(x);
			l.ClearWithFliter();
			// Trace: x is dropped wherever it is filtered, and AddRange raises one change for b
			// and keep. Replacing a with b logs -a +b, RemoveAt removes the first b, and
			// ClearWithFliter removes everything but keep.
			Assert.Equal("+a ! +b +keep ! -a +b ! -b ! +x ! -b -x !", string.Join(" ", log));
			Assert.Equal(new[] { keep }, l);
		}

		[Fact]
		public void EventListDisposeTellsDisposesItemsAndStopsAdding() {
			var a = new Item("a");
			var l = new EventList<Item> { IsDisposeAllItemOnDisposing = true };
			l.Add(a);
			// Watching starts after a is added, so only the disposal's removal of a is logged.
			var log = Watch(l);
			var owned = new Item("owned");
			var (_, detach) = owned.DisposeOn(l);
			var detached = new Item("detached");
			// The returned action unties the item, so detached survives the list's disposal.
			var (_, detach2) = detached.DisposeOn(l);
			detach2();
			EventList<Item> told = null;
			l.onDisposingTEvent += x => told = x;
			l.Dispose();
			Assert.Same(l, told);
			Assert.True(a.Disposed && owned.Disposed && !detached.Disposed);
			Assert.Equal("-a !", string.Join(" ", log));
			// Once disposed, the list ignores further adds.
			l.Add(new Item("late"));
			Assert.Empty(l);
		}

		[Fact]
		public void EventDictionaryNotifiesAndFilters() {
			var d = new EventDictionary<string, Item>(new Dictionary<string, Item>());
			var log = new List<string>();
			d.onKVPAddEvent += (k, v) => log.Add("+" + k + "=" + v);
			d.onKVPRemoveEvent += (k, v) => log.Add("-" + k + "=" + v);
			d.onChangedEvent += () => log.Add("!");
			d.AddingFliter += (k, v) => k != "no";
			d.RemovingFliter += (k, v) => v.Name != "keep";
			Item a = new Item("a"), b = new Item("b"), keep = new Item("keep");
			d.Add("k", a);
			d.Add("no", a);
			d["k"] = b;
			Assert.False(d.Remove(new KeyValuePair<string, Item>("k", a)));
			// Setting null logs the old value's removal but keeps the key, as the final checks
			// show.
			d["k"] = null;
			d["p"] = keep;
			// The filter refuses to remove p, and the null assignment after it logs nothing
			// either.
			Assert.False(d.Remove("p"));
			d["p"] = null;
			Assert.Equal("+k=a ! -k=a +k=b ! -k=b ! +p=keep !", string.Join(" ", log));
			Assert.Equal(new[] { "k", "p" }, d.Keys.OrderBy(k => k));
			Assert.Null(d["k"]);
		}

		[Fact]
		public void EventDictionaryDisposeTellsAndDisposesWhatIsTiedToIt() {
			var d = new EventDictionary<int, Item>(new Dictionary<int, Item>());
			var owned = new Item("owned");
			owned.DisposeOn(d);
			d.Dispose();
			Assert.True(owned.Disposed);
		}

		[Fact]
		public void Adapters() {
			var c = new CollectionAdapter<int>(new[] { 1, 1, 2, 3 });
			c.Add(4);
			Assert.True(c.Remove(3));
			Assert.False(c.Remove(9));
			var arr = new int[5];
			c.CopyTo(arr, 1);
			// CopyTo at index 1 keeps the duplicate 1s and their order, with 4 following 2 once 3
			// has been removed.
			Assert.Equal(new[] { 0, 1, 1, 2, 4 }, arr);
			Assert.Equal(4, c.Count);
			c.Clear();
			Assert.Empty(c);

			var words = new List<string> { "b", "C", "a" };
			words.Sort(new ComparerAdapter<string>((x, y) => string.Compare(x, y, StringComparison.OrdinalIgnoreCase)));
			Assert.Equal(new[] { "a", "b", "C" }, words);
			// Case-insensitive hashing and equality fold "A" and "a" together, leaving two
			// entries.
			var set = new HashSet<string>(new[] { "A", "a", "B" }, new EqualityComparerAdapter<string>(s => s.ToLower().GetHashCode(), (x, y) => string.Equals(x, y, StringComparison.OrdinalIgnoreCase)));
			Assert.Equal(2, set.Count);

			var key = 1;
			var g = new GroupingAdapter<int, string>(() => key, new[] { "x" });
			// The key is read through the delegate on each access, so the later value 2 is seen.
			key = 2;
			Assert.Equal(2, g.Key);
			Assert.Equal(new[] { "x" }, g);
		}

		[Fact]
		public void ReadOnlyKeyValuePairArrayLooksUpByKey() {
			var a = KeyValuePairExtension.ToKeyValuePairArray(new[] { (1, "one"), (2, "two") });
			Assert.True(a.TryGetValue(2, out var v));
			Assert.Equal("two", v);
			Assert.False(a.TryGetValue(3, out v));
			Assert.Null(v);
			Assert.Equal("one", a[1]);
			// A missing key makes the indexer throw InvalidOperationException, while TryGetValue
			// returns false and null.
			Assert.Throws<InvalidOperationException>(() => a[3]);
			Assert.True(a.ContainsKey(1) && !a.ContainsKey(5));
			Assert.Equal(new[] { 1, 2 }, a.Keys);
			Assert.Equal(2, new Dictionary<int, string> { [1] = "x", [2] = "y" }.ToKeyValuePairArray().Count);
			Assert.Empty(DictionaryUtil<int, string>.Empty);
		}
	}
}
