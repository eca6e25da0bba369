/*
 * A JSON converter that writes a TimeSpan as its default string form, for example 1 day 2 hours as
 * "1.02:00:00", and reads it back with TimeSpan.Parse. Non-string tokens fall back to the
 * serializer's built-in TimeSpan handling.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS
{
    public class TimeSpanToStringConverter : JsonConverter<TimeSpan>
    {
        public override TimeSpan Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.String)
            {
                return TimeSpan.Parse(reader.GetString());
            }
            //default
            return JsonSerializer.Deserialize<TimeSpan>(ref reader);
        }

        public override void Write(Utf8JsonWriter writer, TimeSpan value, JsonSerializerOptions options)
        {
            writer.WriteStringValue(value.ToString());
        }
    }
}
