using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace com.syrorel.json
{
    /// <summary>
    /// Reads and writes T as its layout TLayout (a struct holding the components of T as properties).
    /// </summary>
    public class LayoutJsonConverter<T, TLayout> : JsonConverter<T>
    {
        private readonly Func<TLayout, T> FromLayout;
        private readonly Func<T, TLayout> ToLayout;

        public LayoutJsonConverter(Func<TLayout, T> fromLayout, Func<T, TLayout> toLayout)
        {
            FromLayout = fromLayout;
            ToLayout = toLayout;
        }

        public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            return FromLayout(JsonSerializer.Deserialize<TLayout>(ref reader, options));
        }

        public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
        {
            JsonSerializer.Serialize(writer, ToLayout(value), options);
        }
    }
}
