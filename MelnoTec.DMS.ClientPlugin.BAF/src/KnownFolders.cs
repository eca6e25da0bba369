internal sealed partial class KnownFolders
{
    /// <summary>
    /// The folders whose known-folder ids GetFolderPath looks up.
    /// </summary>
    public enum SpecialFolderKind
    {
        Downloads,
        Documents,
        Desktop,
        Pictures,
        Music,
        Videos
    }
}
