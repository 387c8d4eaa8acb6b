/*
 * Json.NET converter that applies to string values and trims whitespace both when reading and when
 * writing JSON.
 */
using System;
using Newtonsoft.Json;

namespace VetWebApi.Attributes
{
    public class TrimmingConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(string);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A string token such as "  a " comes back as "a"; any other token, including null, is
            // returned as read.
            if (reader.TokenType == JsonToken.String && reader.Value != null)
            {
                return ((string)reader.Value).Trim();
            }
            return reader.Value;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var text = (string)value;
            // Null strings are written as JSON null instead of being trimmed.
            if (text == null)
            {
                writer.WriteNull();
            }
            else
            {
                writer.WriteValue(text.Trim());
            }
        }
    }
}
