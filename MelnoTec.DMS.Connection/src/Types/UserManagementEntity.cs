using System.Collections.Generic;

namespace MelnoTec.DMS.Connection.Types
{
    /// <summary>
    /// Represents a base class for user or groups
    /// </summary>
    public class UserManagementEntity
    {
        /// <summary>
        /// The unique login name of the user or the groupname
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The guid of the user on server
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Guids of the related UserGroups
        /// </summary>
        public string[] ParentGroups { get; set; }

        /// <summary>
        /// (not implemented yet) The description of the user
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Additional data on user
        /// </summary>
        public Dictionary<string, string> EntityAttributes { get; set; }

        /// <summary>
        /// Possible outdated (not checked yet) print out of all the users windowsnames
        /// </summary>
        public UserManagementCustomId[] CustomIds { get; set; }
    }

    /// <summary>
    /// Represents the details of an allowed customids
    /// </summary>
    public class UserManagementCustomId
    {
        /// <summary>
        /// The value of the current customid
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The generic name of the datasource
        /// </summary>
        public string SourceName { get; set; }

        /// <summary>
        /// The displayname of the datasource (defined in config)
        /// </summary>
        public string SourceDisplayName { get; set; }
    }
}
