using System;

namespace MelnoTec.DMS.Connection.Types
{
    /// <summary>
    /// Defines information about the locks set to a file system entry
    /// </summary>
    public class LockInfo
    {
        /// <summary>Lock ids of the server's own lock holders: a local (file system) user and the import.</summary>
        public const string LocalUser = "local_user", ImportUser = "import_user";

        /// <summary>
        /// The user name of the user, which holds the lock
        /// </summary>
        public string LockedBy { get; set; }

        /// <summary>
        /// The id of the lock. Can be used for Force unlock
        /// </summary>
        public string LockId { get; set; }

        /// <summary>
        /// The Flags which defines the type of the lock
        /// </summary>
        public LockFlags Flags { get; set; }

        /// <summary>
        /// The expiration date and time of the lock, if the lock expires
        /// </summary>
        public DateTime? Expires { get; set; }

        /// <summary>
        /// The time of the locking
        /// </summary>
        public DateTime LockTimestamp { get; set; }

        /// <summary>
        ///  The lockgroup which defines the lock owner
        /// </summary>
        public string LockGroup { get; set; }
    }
}
