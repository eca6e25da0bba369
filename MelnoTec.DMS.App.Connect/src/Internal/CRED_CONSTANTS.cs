namespace MelnoTec.DMS.App.Connect.Internal
{
    /// <summary>
    /// Fixed ids of the server's entries.
    /// </summary>
    internal static class CRED_CONSTANTS
    {
        /// <summary>
        /// The root folder of the file system.
        /// </summary>
        public const string RootFolderId = "00000000-0000-4000-a000-000000000000";
    }
}
