/*
 * Describes scan settings exchanged as JSON with camelCase names. They hold the return type,
 * single-document mode, and the OCR and version-creation flags, each paired with a flag for
 * whether it may be changed. They also hold custom document titles, name pattern elements and a
 * list of scan data definitions.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Scan = MelnoTec.DMS.ClientPlugin.BAF.Scan;

internal sealed class ScanSettingsModel
{
    [JsonPropertyName("returnType")]
    public Scan.ReturnType ReturnType { get; set; }
    

    [JsonPropertyName("singleDocument")]
    public bool SingleDocument { get; set; }
    

    [JsonPropertyName("allowOCR")]
    public bool AllowOcr { get; set; }
    

    [JsonPropertyName("allowCreateVersion")]
    public bool AllowCreateVersion { get; set; }
    

    [JsonPropertyName("allowChangeOCR")]
    public bool AllowChangeOcr { get; set; }
    

    [JsonPropertyName("allowChangeCreateVersion")]
    public bool AllowChangeCreateVersion { get; set; }
    

    [JsonPropertyName("allowCustomDocumentTitles")]
    public bool AllowCustomDocumentTitles { get; set; }
   

    /// <summary>
    /// Serialized as a JSON object whose property names are the dictionary keys.
    /// </summary>
    [JsonPropertyName("namePatternElements")]
    public Dictionary<string, string> NamePatternElements { get; set; }
    

    [JsonPropertyName("definitions")]
    public List<ScanDataDefinitionModel> Definitions { get; set; }
}
