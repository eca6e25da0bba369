using System;
using System.Reflection;

namespace MelnoTec.DMS.Connection.Types
{
    /// <summary>
    /// Defines the basic informations for a file system entry
    /// </summary>
    public class FileSystemEntry
    {
        /// <summary>
        /// The unique guid of the file system entry
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The lock is kept in a backing field; the get and set below read and write it without any
        /// other effect.
        /// </summary>
        [Obfuscation(Exclude = true)]
        private LockInfo m_lock;

        /// <summary>
        /// The name of the file system entry
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The guid of the parent file system entry
        /// </summary>
        public string Parent { get; set; }

        /// <summary>
        /// If the file is a shorten , this value contains the id of the original file
        /// </summary>
        public string LinkTo { get; set; }

        /// <summary>
        /// Specifies the type of the file system entry
        /// </summary>
        public FileSystemEntryType Type { get; set; }

        /// <summary>
        /// The timestamp of the last changes on the file system entry
        /// </summary>
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// The <see cref="LockInfo"/> of the file system entry if the file system entry was locked
        /// </summary>
        public LockInfo Lock
        {
            get
            {
                return m_lock;
            }
            set
            {
                m_lock = value;
            }
        }

        /// <summary>
        /// The number of over all parent folders of the file system entry
        /// </summary>
        public uint NumContainers { get; set; }

        /// <summary>
        /// The number of over all child file system entries within the file system entry
        /// </summary>
        public uint NumChildren { get; set; }
    }
}
