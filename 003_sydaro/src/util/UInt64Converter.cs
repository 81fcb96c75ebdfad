/*
 * Json.NET converter for ulong values: numbers that fit in a long are written as JSON integers and
 * larger ones as strings. Reading accepts either form, so 9223372036854775808 is written as
 * "9223372036854775808" and read back through the parse branch.
 */
using System;
using Newtonsoft.Json;

namespace sydaro.util
{
    public class UInt64Converter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return object.Equals(objectType, typeof (UInt64));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            if (reader.Value == null)
            {
                return null;
            }
            // Json.NET reads integer literals that fit in a long as Int64, so most numbers take
            // this branch; strings and larger integers go to the parse below.
            if (reader.Value is Int64)
            {
                return (ulong) (Int64) reader.Value;
            }
            if (reader.Value is UInt64)
            {
                return reader.Value;
            }
            return UInt64.Parse(reader.Value.ToString());
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
            }
            else
            {
                ulong ul;
                if (value is UInt64)
                {
                    ul = (ulong) value;
                }
                else if (value is Int64)
                {
                    ul = (UInt64) ((Int64) value);
                }
                else
                {
                    ul = UInt64.Parse(value.ToString());
                }

                if (ul > long.MaxValue)
                {
                    writer.WriteValue(value.ToString());
                }
                else
                {
                    writer.WriteValue((Int64) ul);
                }
            }
        }
    }
}
