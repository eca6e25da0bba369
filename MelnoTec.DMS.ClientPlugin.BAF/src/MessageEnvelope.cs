using System.Text.Json.Serialization;

/// <summary>
/// The parameters of the DevTools event Console.messageAdded: one message the page wrote to its
/// console.
/// </summary>
internal sealed class MessageEnvelope
{
    [JsonPropertyName("message")]
    public ConsoleMessage Message { get; set; }

    internal sealed class ConsoleMessage
    {
        [JsonPropertyName("source")]
        public string Source { get; set; }

        [JsonPropertyName("level")]
        public string Level { get; set; }

        [JsonPropertyName("text")]
        public string Text { get; set; }

        [JsonPropertyName("url")]
        public string Url { get; set; }

        [JsonPropertyName("line")]
        public int Line { get; set; }

        [JsonPropertyName("column")]
        public int Column { get; set; }

        /// <summary>
        /// The message is logged as its text.
        /// </summary>
        public static implicit operator string(ConsoleMessage message) => message?.Text;
    }
}
