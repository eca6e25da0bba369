/*
 * Carries a barcode reading setup as System.Text.Json maps it: each property binds to the
 * camelCase key named in its attribute, and a key absent from the JSON leaves the property at its
 * initial value. ERPViewAction.BarcodeConfig holds one of these, so it arrives nested inside a
 * view action rather than on its own.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json.Serialization;

#nullable enable

namespace MelnoTec.ERP.Connection.ServerV2
{
    using System = global::System;

    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class ERPBarcodeConfig
    {

        /// <summary>
        /// BarcodeTypes starts as null through default!, so an omitted "barcodeTypes" key yields
        /// null rather than an empty array, and readers must check before iterating.
        /// </summary>
        [JsonPropertyNameAttribute("barcodeTypes")]
        public string[] BarcodeTypes { get; set; } = default!;

        /// <summary>
        /// The four direction flags are separate booleans, and nothing in this class makes them
        /// exclusive, so any combination, including all false, can arrive.
        /// </summary>
        [JsonPropertyNameAttribute("leftToRight")]
        public bool LeftToRight { get; set; } = default!;
        
        [JsonPropertyNameAttribute("rightToLeft")]
        public bool RightToLeft { get; set; } = default!;
        
        [JsonPropertyNameAttribute("topToBottom")]
        public bool TopToBottom { get; set; } = default!;
        
        [JsonPropertyNameAttribute("bottomToTop")]
        public bool BottomToTop { get; set; } = default!;
        
        [JsonPropertyNameAttribute("skewTolerance")]
        public int SkewTolerance { get; set; } = default!;
        
        /// <summary>
        /// MinLength and MaxLength become 0 when their keys are missing, and the class enforces no
        /// relation between them.
        /// </summary>
        [JsonPropertyNameAttribute("maxLength")]
        public int MaxLength { get; set; } = default!;
        
        [JsonPropertyNameAttribute("minLength")]
        public int MinLength { get; set; } = default!;
        
        /// <summary>
        /// The four area bounds are plain ints that default to 0 when absent, so a config without
        /// them has all four edges at 0.
        /// </summary>
        [JsonPropertyNameAttribute("areaTop")]
        public int AreaTop { get; set; } = default!;
        
        [JsonPropertyNameAttribute("areaLeft")]
        public int AreaLeft { get; set; } = default!;
        
        [JsonPropertyNameAttribute("areaBottom")]
        public int AreaBottom { get; set; } = default!;
        
        [JsonPropertyNameAttribute("areaRight")]
        public int AreaRight { get; set; } = default!;
        
    }
}
