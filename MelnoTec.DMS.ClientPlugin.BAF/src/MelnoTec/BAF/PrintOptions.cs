using System.Text.Json.Serialization;

namespace MelnoTec.BAF
{
    /// <summary>
    /// Settings for one print job, read from JSON with camelCase names; enums are written as
    /// strings. Unset non-nullable enums take their first value, while an unset duplex mode stays
    /// null, so only that property can mean "not specified" in the serialized form.
    /// </summary>
    public class PrintOptions
    {
        /// <summary>
        /// Name of printer to use. If not set, default printer is used.
        /// </summary>
        [JsonPropertyName("printerName")]
        public string PrinterName { get; set; }

        /// <summary>
        /// Orientation of the job. If not set, the orientation is determined automatically.
        /// </summary>
        [JsonPropertyName("orientation")]
        [JsonConverter(typeof(JsonStringEnumMemberConverter))]
        public PrintOrientation Orientation { get; set; }

        /// <summary>
        /// Mode for document scaling. If not set, the documents are scaled according to the page dimentions og original paper size.
        /// </summary>      
        [JsonPropertyName("scaleMode")]
        [JsonConverter(typeof(JsonStringEnumMemberConverter))]
        public PrintScaleMode ScaleMode { get; set; }

        /// <summary>
        /// Custom zoom factor. Only used if scale mode is set to <see cref="PrintScaleMode.Custom"/>.
        /// </summary>        
        [JsonPropertyName("scale")]
        public float Scale { get; set; } = 1.0f;

        /// <summary>
        /// Specifies how document pages are printed on both sides of the printer paper. If not set, the printer default is used.
        /// </summary>
        [JsonPropertyName("duplexMode")]
        [JsonConverter(typeof(JsonStringEnumMemberConverter))]
        public PrintDuplexMode? DuplexMode { get; set; }

        /// <summary>
        /// Specifies whether to print color or grayscale. For printers that do not support color printing, this property is ignored and images are printed in grayscale.
        /// </summary>
        [JsonPropertyName("color")]
        public bool Color { get; set; }

        /// <summary>
        /// Specifies whether the printer prints a complete copy of a document before printing any additional copies. <br/>
        /// For example, with collation turned on, if the user chooses to print two copies of a three-page document, the printer prints pages 1, 2, 3, and then 1, 2, and 3 again. <br/>
        /// With collation turned off, the printer prints two copies of page 1, followed by two copies of the second page, and so on.
        /// </summary>
        [JsonPropertyName("collate")]
        public bool Collate { get; set; }

        /// <summary>
        /// Number of copies to print.
        /// </summary>
        [JsonPropertyName("copies")]
        public ushort Copies { get; set; } = 1;

        /// <summary>
        /// Contains all pages to print (1-based).
        /// </summary>        
        [JsonPropertyName("pages")]
        public int[] Pages { get; set; }
    }
}
