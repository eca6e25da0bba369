namespace TorroNix
{
    /// <summary>
    /// Where to go in a file view: the connection, the ids of the folders down to the target in the
    /// tree (StructurePath) and the ids to select in the content list (ContentPath: an item, then a
    /// version of it).
    /// </summary>
    internal class GotoPath
    {
        public SystemConnection Server { get; set; }
        public string[] StructurePath { get; set; }
        public string[] ContentPath { get; set; }
        /// <summary>Keep the tree as it is shown when the target is already in it.</summary>
        public bool TryKeepTree { get; set; }
    }
}
