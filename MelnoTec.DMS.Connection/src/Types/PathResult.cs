namespace MelnoTec.DMS.Connection.Types
{
    /// <summary>
    /// Represents the resolved path of a file system entry
    /// </summary>
    public class PathResult
    {
        /// <summary>
        /// The display path of the entry
        /// </summary>
        public string DisplayPath;

        /// <summary>
        /// The GuidPath of the entry
        /// </summary>
        public string GuidPath;

        /// <summary>
        /// The guid of the entry
        /// </summary>
        public string Id;
    }
}
