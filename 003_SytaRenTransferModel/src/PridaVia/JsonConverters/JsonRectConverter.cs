/*
 * Turns a JSON array of numbers into a JsonRect whose values hold those numbers as floats. The
 * converter only reads, so Newtonsoft.Json serializes JsonRect without it.
 */
using SytaRen.TransferModel.Basic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace PridaVia.JsonConverters
{
    public class JsonRectConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException("Unnecessary because CanWrite is false. The type will skip the converter.");
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Loading the whole token moves the reader past the value, whatever its shape, before
            // the type is checked.
            JToken token = JToken.Load(reader);
            JsonRect rect = new JsonRect();
            if (token.Type == JTokenType.Array)
            {
                rect.values = token.ToObject<float[]>();
            }
            else
            {
                // Objects, strings, plain numbers and a JSON null all end here as a JsonException.
                throw new JsonException("Unexpected token type for JsonRect: " + token.Type.ToString());
            }
            return rect;
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(JsonRect);
        }
    }
}
