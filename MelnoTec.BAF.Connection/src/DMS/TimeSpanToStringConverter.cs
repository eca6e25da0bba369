/*
 * Converts TimeSpan to JSON as a string via ToString, e.g. 1 h 30 min becomes "01:30:00". Reading
 * parses string tokens with TimeSpan.Parse and passes any other token to the default deserializer.
 */
using System;
using System.Text.Json.Serialization;
using System.Text.Json;

namespace MelnoTec.DMS
{
    public class TimeSpanToStringConverter : JsonConverter<TimeSpan>
    {
        public override TimeSpan Read(
            ref Utf8JsonReader reader,
            Type typeToConvert,
            JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.String)
            {
                return TimeSpan.Parse(reader.GetString());
            }
            return JsonSerializer.Deserialize<TimeSpan>(ref reader);
        }

        public override void Write(
            Utf8JsonWriter writer,
            TimeSpan value,
            JsonSerializerOptions options)
        {
            writer.WriteStringValue(value.ToString());
        }
    }
}
