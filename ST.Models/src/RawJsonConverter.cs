using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ST.Models
{
    /// <summary>
    /// Keeps a JSON value as its JSON text in a string property: reading gives the value's text
    /// (compact), a JSON null gives null; writing puts the text back unquoted, as JSON.
    /// </summary>
    public class RawJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(string);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            return token.Type == JTokenType.Null ? null : token.ToString(Formatting.None);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
                writer.WriteNull();
            else
                writer.WriteRawValue((string)value);
        }
    }
}
