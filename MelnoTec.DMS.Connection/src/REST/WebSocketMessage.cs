/*
 * Holds a WebSocket message as a type string and a data payload. Both are mapped to the "type" and
 * "data" JSON keys and use ServerRESTConnection's serializer options. The non-generic form keeps
 * Data as raw JSON for later typed reading, and the generic form serializes a typed payload for
 * sending.
 */
using System;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MelnoTec.DMS.Connection.REST;

[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers=true)]
internal class WebSocketMessage
{
    [JsonPropertyName("type")]
    public string Type { get; set; } = null;
        
    [JsonPropertyName("data")]
    public JsonElement Data{ get; set; }
        
    /// <summary>
    /// Turns Data back into raw JSON text and deserializes that as T. The ! only silences the null
    /// warning, so a JSON null still yields null or default.
    /// </summary>
    public T GetData<T>()
    {
        return JsonSerializer.Deserialize<T>(this.Data.GetRawText(), ServerRESTConnection.SerializerOptions)!;
    }
}

[System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers=true)]
public class WebSocketMessage<T>
{
    [JsonPropertyName("type")]
    public string Type { get; set; } = null;
        
    [JsonPropertyName("data")]
    public T Data{ get; set; }
        
    /// <summary>
    /// The segment covers the whole UTF-8 byte array of the JSON text.
    /// </summary>
    public ArraySegment<Byte> Serialize()
    {
       return new ArraySegment<byte>(System.Text.Encoding.UTF8.GetBytes(JsonSerializer.Serialize(this, ServerRESTConnection.SerializerOptions)));
    }
}
