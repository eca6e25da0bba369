using System;
using System.Collections.Generic;

namespace MelnoTec.DMS.Connection.Types
{
    /// <summary>
    /// Represents a group in the DMS UserManagement
    /// </summary>
    public class UserManagementGroup : UserManagementEntity
    {
        /// <summary>
        /// The Guids of the child users
        /// </summary>
        public string[] ChildUsers { get; set; }
        /// <summary>
        /// The GUids of the child groups
        /// </summary>
        public string[] ChildGroups { get; set; }

        /// <summary>
        /// Copies EntityAttributes and the two child arrays; CustomIds and ParentGroups are shared
        /// with the source, and a null EntityAttributes, ChildUsers or ChildGroups throws.
        /// </summary>
        public UserManagementGroup DeepCopy()
        {
            UserManagementGroup group = new UserManagementGroup();
            group.EntityAttributes = new Dictionary<string, string>(EntityAttributes);
            group.CustomIds = CustomIds;
            group.Description = Description;
            group.Id = Id;
            group.Name = Name;
            group.ParentGroups = ParentGroups;

            // Each new array has the same length as its source, so CopyTo at index 0 fills it
            // exactly; for example 3 child users give a 3-element copy.
            group.ChildUsers = new string[ChildUsers.Length];
            group.ChildGroups = new string[ChildGroups.Length];

            ChildUsers.CopyTo(group.ChildUsers, 0);
            ChildGroups.CopyTo(group.ChildGroups, 0);

            return group;
        }
    }
}
