using MelnoTec.DMS.Connection.Types;

namespace TorroNix.SystemItems
{
    /// <summary>
    /// One subfile of a file group (document set): its group data and the file it names.
    /// </summary>
    internal class FileGroupItem
    {
        private FileItem m_FileItem;
        private bool m_Looked;

        public FileGroupItem(FileGroupList list, GroupData data)
        {
            List = list;
            Data = data;
        }

        public FileGroupList List { get; }

        public GroupData Data { get; }

        public string Id => Data.SubfileId;

        public string SubfileVersion => Data.SubfileVersion;

        /// <summary>The subfile (null when the connection does not know it).</summary>
        public FileItem FileItem
        {
            get
            {
                if (!m_Looked)
                {
                    m_FileItem = List.Connection.GetItem(Data.SubfileId) as FileItem;
                    m_Looked = true;
                }
                return m_FileItem;
            }
        }

        /// <summary>The subfile's name (its last known name when it is gone).</summary>
        public string FileName => FileItem?.Name ?? Data.LastName;
    }
}
