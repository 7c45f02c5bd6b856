/*
 * Converts IEnumerable<string> to and from JSON arrays. Reading hands off to whatever converter
 * the options use for string[] and turns a null result into an empty sequence. Writing emits each
 * item as a string, or a JSON null for a null sequence.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using JetBrains.Annotations;

namespace com.syrorel.json
{
    public class StringEnumerableConverter : JsonConverter<IEnumerable<string>>
    {
        // Lets Read and Write see JSON null and null values too.
        public override bool HandleNull => true;

        public override bool CanConvert(System.Type typeToConvert)
        {
            return typeToConvert == typeof(IEnumerable<string>);
        }

        [NotNull]
        public override IEnumerable<string> Read(ref global::System.Text.Json.Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options)
        {
            // The reader is advanced by the string-array converter, so array parsing follows the
            // same options as a direct string[] would.
            var converter = (JsonConverter<string[]>)options.GetConverter(typeof(string[]));
            var result = converter.Read(ref reader, typeof(string[]), options);
            // If the array converter gives null, an empty sequence is returned instead, which
            // keeps the NotNull promise on Read.
            return result ?? Enumerable.Empty<string>();
        }

        public override void Write(Utf8JsonWriter writer, IEnumerable<string> value, JsonSerializerOptions options)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            foreach (var item in value)
            {
                writer.WriteStringValue(item);
            }
            writer.WriteEndArray();
        }
    }
}
