using System.Text.Json.Serialization;

namespace MelnoTec.BAF
{
    /// <summary>
    /// Printer details sent as JSON; setters are internal so only this assembly fills them, while
    /// callers only read them.
    /// </summary>
    public class PrinterInfo
    {
        /// <summary>
        /// Name of the printer.
        /// </summary>
        [JsonPropertyName("name")]
        public string Name { get; internal set; }

        /// <summary>
        /// Indicates whether the printer is the default printer.
        /// </summary>
        [JsonPropertyName("isDefault")]
        public bool IsDefault { get; internal set; }

        /// <summary>
        /// Indicates whether the printer supports duplex printing.
        /// </summary>
        [JsonPropertyName("duplex")]
		public bool DuplexSupported { get; internal set; }

        /// <summary>
        /// Indicates whether the printer supports color printing.
        /// </summary>
        [JsonPropertyName("color")]
        public bool ColorSupported { get; internal set; }
    }
}
