namespace MelnoTec.DMS.ClientPlugin.Preview;

public struct FileInformation
{
    /// <summary>
    /// File name
    /// </summary>
    public string Filename { get; set; }

    /// <summary>
    /// File length in bytes (Null - don't have info)
    /// </summary>
    public long? Length { get; set; }
}
