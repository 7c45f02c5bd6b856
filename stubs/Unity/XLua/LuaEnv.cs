// Stand-in for xLua's LuaEnv, LuaCallCSharpAttribute and GenFlag: Lua runs on MoonSharp; C# types are reached by
// reflection as CS.<namespace>.<Type>, print goes to Debug.Log, require loads the TextAsset "<name>.lua" from Resources.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter.Interop.BasicDescriptors;
using MoonSharp.Interpreter.Interop.RegistrationPolicies;
using MoonSharp.Interpreter.Loaders;
using UnityEngine;

namespace XLua
{
    public enum GenFlag { No = 0 }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface | AttributeTargets.Enum | AttributeTargets.Delegate)]
    public class LuaCallCSharpAttribute : Attribute
    {
        public LuaCallCSharpAttribute(GenFlag flag = GenFlag.No) { }
    }

    public class LuaEnv : IDisposable
    {
        static bool extensionsRegistered;
        Script script;

        public LuaEnv()
        {
            RegisterExtensions();
            script = new Script(CoreModules.Preset_Complete);
            script.Options.DebugPrint = s => Debug.Log(s);
            script.Options.ScriptLoader = new ResourcesLoader();
            script.Globals["CS"] = Namespace("");
        }

        public object[] DoString(string chunk, string chunkName = "chunk")
        {
            var result = script.DoString(chunk, null, chunkName);
            if (result.Type == DataType.Void) return null;
            return result.Type == DataType.Tuple ? result.Tuple.Select(v => v.ToObject()).ToArray() : new[] { result.ToObject() };
        }

        /// <summary>xLua frees the C# objects Lua no longer holds here; MoonSharp's objects are the CLR's, so the GC does it.</summary>
        public void Tick() { }

        public void Dispose() => script = null;

        /// <summary>Makes the extension methods of every [LuaCallCSharp] static class members of the types they extend.</summary>
        static void RegisterExtensions()
        {
            lock (typeof(LuaEnv))
            {
                if (extensionsRegistered) return;
                extensionsRegistered = true;
                var names = new HashSet<string>();
                foreach (var type in AllTypes())
                    if (type.IsAbstract && type.IsSealed && type.IsDefined(typeof(LuaCallCSharpAttribute), false))
                    {
                        UserData.RegisterExtensionType(type);
                        foreach (var m in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
                            if (m.IsDefined(typeof(System.Runtime.CompilerServices.ExtensionAttribute), false)) names.Add(m.Name);
                    }
                UserData.RegistrationPolicy = new ExtensionsPolicy(names);
            }
        }

        /// <summary>Registers any type on first use and gives its descriptor the extension methods up front
        /// (MoonSharp itself looks them up only once per descriptor, so a second name would go unfound).</summary>
        sealed class ExtensionsPolicy : IRegistrationPolicy
        {
            readonly IRegistrationPolicy automatic = InteropRegistrationPolicy.Automatic;
            readonly HashSet<string> names;
            public ExtensionsPolicy(HashSet<string> names) => this.names = names;
            public bool AllowTypeAutoRegistration(Type type) => automatic.AllowTypeAutoRegistration(type);

            public IUserDataDescriptor HandleRegistration(IUserDataDescriptor newDescriptor, IUserDataDescriptor oldDescriptor)
            {
                var descriptor = automatic.HandleRegistration(newDescriptor, oldDescriptor);
                if (!(descriptor is DispatchingUserDataDescriptor dispatching) || descriptor == oldDescriptor) return descriptor;
                // CS.Some.Type(args) constructs, as in xLua.
                var constructor = dispatching.FindMember("__new");
                if (constructor != null)
                    dispatching.AddMetaMember("__call", new ObjectCallbackMemberDescriptor("__call", (_, context, args) =>
                        context.GetScript().Call(constructor.GetValue(context.GetScript(), null), args.GetArray(1)).ToObject()));
                foreach (var name in names)
                {
                    var methods = UserData.GetExtensionMethodsByNameAndType(name, dispatching.Type);
                    if (methods.Count == 0 || dispatching.HasMember(name)) continue;
                    dispatching.AddMember(name, new OverloadedMethodMemberDescriptor(name, dispatching.Type, methods));
                }
                return descriptor;
            }
        }

        static IEnumerable<Type> AllTypes() => AppDomain.CurrentDomain.GetAssemblies().SelectMany(a =>
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        });

        /// <summary>A table whose missing keys resolve, once, to the type or sub-namespace of that name (nil if none).</summary>
        DynValue Namespace(string prefix)
        {
            var table = new Table(script) { MetaTable = new Table(script) };
            table.MetaTable["__index"] = DynValue.NewCallback((context, args) =>
            {
                var key = args[1].String;
                var name = prefix.Length == 0 ? key : prefix + "." + key;
                var types = AllTypes().ToList();
                var type = types.FirstOrDefault(t => t.FullName == name);
                var value = type != null ? UserData.CreateStatic(type)
                    : types.Any(t => t.Namespace != null && (t.Namespace == name || t.Namespace.StartsWith(name + "."))) ? Namespace(name)
                    : DynValue.Nil;
                if (!value.IsNil()) args[0].Table.Set(key, value);
                return value;
            });
            return DynValue.NewTable(table);
        }

        sealed class ResourcesLoader : ScriptLoaderBase
        {
            public ResourcesLoader() => ModulePaths = new[] { "?" };
            public override bool ScriptFileExists(string name) => Resources.Load<TextAsset>(name + ".lua") != null;
            public override object LoadFile(string file, Table globalContext) => Resources.Load<TextAsset>(file + ".lua").text;
        }
    }
}
