using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MelnoTec.DMS.Connection.Types
{
    /// <summary>
    /// Represents a user in DMS
    /// </summary>
    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    public class UserManagementUser : UserManagementEntity
    {

        /// <summary>
        /// The forename of the user
        /// </summary>
        public string Forename { get; set; }

        /// <summary>
        /// The surname of the user
        /// </summary>
        public string Surname { get; set; }

        /// <summary>
        /// The displayname of the user, required for sending in dms mails, creating and modifing entries etc.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// The name of the partial policy
        /// </summary>
        public string PasswordPolicyName { get; set; }

        /// <summary>
        /// If <c>false</c> the user would blocked from the dms
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// If <c>true</c> the user have to change the password on next login
        /// </summary>
        public bool PasswordChangeForced { get; set; }

        /// <summary>
        /// If <c>true</c> the user is not allowed to change his password
        /// </summary>
        public bool PasswordChangeDenied { get; set; }

        /// <summary>
        /// Date, how long the user is valid, without setting in the special customid is configured
        /// </summary>
        public DateTime Expires { get; set; }

        /// <summary>
        /// Password will be deleted after request and saving the entry
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// If <c>true</c> the user has a password assigned
        /// </summary>
        public bool HasPassword { get; set; }

        /// <summary>
        /// If <c>true</c> the user is locked
        /// </summary>
        public bool Locked { get; set; }

        /// <summary>
        /// Only EntityAttributes gets a new dictionary; CustomIds and ParentGroups are the same
        /// arrays as in the source, and a null EntityAttributes throws ArgumentNullException.
        /// Password is copied as well.
        /// </summary>
        public UserManagementUser DeepCopy()
        {

            // The copy is built from an object initializer, so any property left out of this list
            // keeps its default value in the copy.
            return new UserManagementUser()
            {
                EntityAttributes = new Dictionary<string, string>(EntityAttributes),
                CustomIds = CustomIds,
                Description = Description,
                DisplayName = DisplayName,
                Enabled = Enabled,
                Expires = Expires,
                Forename = Forename,
                Id = Id,
                Name = Name,
                ParentGroups = ParentGroups,
                Password = Password,
                PasswordChangeDenied = PasswordChangeDenied,
                PasswordChangeForced = PasswordChangeForced,
                PasswordPolicyName = PasswordPolicyName,
                Surname = Surname,
                HasPassword = HasPassword,
                Locked = Locked
            };
        }
    }
}
