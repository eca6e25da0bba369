/*
 * JSON envelope for websocket messages: a "type" string plus a "data" payload. It is read with a
 * raw payload and written with a typed one.
 */
using MelnoTec.BAF.Connection;
using System;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MelnoTec.BAF.Connection.ServerREST
{
    
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class WebSocketMessage
    {
        [JsonPropertyName("type")]
        public string Type { get; set; }

        [JsonPropertyName("data")]
        public JsonElement Data { get; set; }

        /// <summary>
        /// Re-parses the raw JSON of Data into T using the connection's shared serializer options.
        /// GetRawText throws on a default JsonElement, so Data must have been filled by
        /// deserialization.
        /// </summary>
        public T GetData<T>() => JsonSerializer.Deserialize<T>(Data.GetRawText(), BAFServerRESTConnection.SerializerOptions);
    }

    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class WebSocketMessage<T>
    {
        [JsonPropertyName("type")]
        public string Type { get; set; }

        [JsonPropertyName("data")]
        public T Data { get; set; }
        /// <summary>
        /// Serializes the whole envelope to JSON, then to UTF-8 bytes, as a segment covering the
        /// full array.
        /// </summary>
        public ArraySegment<byte> Serialize() => new ArraySegment<byte>(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(this, BAFServerRESTConnection.SerializerOptions)));
    }
}
