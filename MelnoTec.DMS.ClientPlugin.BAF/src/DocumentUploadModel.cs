/*
 * Carries one document upload as JSON with camelCase names: the file name and id, the raw content,
 * and flags for OCR and for version creation.
 */
using System.Text.Json.Serialization;

internal sealed class DocumentUploadModel
{
    [JsonPropertyName("fileName")]
    public string FileName { get; set; }


    [JsonPropertyName("fileId")]
    public string FileId { get; set; }


    /// <summary>
    /// System.Text.Json writes byte arrays as Base64 strings.
    /// </summary>
    [JsonPropertyName("byteData")]
    public byte[] ByteData { get; set; }


    [JsonPropertyName("doOCR")]
    public bool DoOcr { get; set; }


    [JsonPropertyName("createVersion")]
    public bool CreateVersion { get; set; }
}
