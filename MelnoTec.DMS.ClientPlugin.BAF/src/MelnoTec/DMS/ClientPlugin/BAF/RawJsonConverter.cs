/*
 * JSON converter that keeps a string property as raw JSON text: reading captures the next value,
 * whether object, array or literal, as its source text, and writing parses the string and emits it
 * as JSON rather than as a quoted string.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.ClientPlugin.BAF;

public class RawJsonConverter
    : JsonConverter<string>
{
    public RawJsonConverter()
    { }

    public override string Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        using var doc = JsonDocument.ParseValue(ref reader);
        return doc?.RootElement.GetRawText();
    }

    public override void Write(Utf8JsonWriter writer, string value, JsonSerializerOptions options)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        // Trailing commas are accepted, so text like "[1,2,]" parses and is written without the
        // extra comma.
        using var doc = JsonDocument.Parse(value, 
            new JsonDocumentOptions { AllowTrailingCommas = true });
        doc.RootElement.WriteTo(writer);
    }
}
