using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using log4net;
using log4net.ObjectRenderer;

namespace com.syrorel.log4unity
{
    /// <summary>
    /// Renders logged objects readably: tuples as (a, b), structs without their own ToString as
    /// Type{field=value, ...}, the rest as log4net's DefaultRenderer does (collections, ToString).
    /// Elements and fields are rendered through the map again.
    /// </summary>
    public class SyrorelDefaultRenderer : IObjectRenderer
    {
        private static readonly DefaultRenderer Base = new DefaultRenderer();

        /// <summary>
        /// Registers the renderer for object on the repository's RendererMap, so it renders every type without
        /// its own renderer.
        /// </summary>
        public static void Install()
        {
            LogManager.GetRepository().RendererMap.Put(typeof(object), new SyrorelDefaultRenderer());
        }

        public void RenderObject(RendererMap rendererMap, object obj, TextWriter writer)
        {
            if (obj is ITuple tuple)
            {
                writer.Write('(');
                for (var i = 0; i < tuple.Length; i++)
                {
                    if (i > 0) writer.Write(", ");
                    rendererMap.FindAndRender(tuple[i], writer);
                }
                writer.Write(')');
                return;
            }

            var type = obj?.GetType();
            if (type == null || !type.IsValueType || type.IsPrimitive || type.IsEnum || obj is IEnumerable ||
                type.GetMethod(nameof(ToString), Type.EmptyTypes)?.DeclaringType != typeof(ValueType))
            {
                Base.RenderObject(rendererMap, obj, writer);
                return;
            }

            writer.Write(type.Name);
            writer.Write('{');
            var first = true;
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                if (!first) writer.Write(", ");
                first = false;
                writer.Write(field.Name);
                writer.Write('=');
                rendererMap.FindAndRender(field.GetValue(obj), writer);
            }
            writer.Write('}');
        }
    }
}
