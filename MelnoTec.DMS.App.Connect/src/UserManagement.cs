using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MelnoTec.DMS.App.Connect
{
    /// <summary>
    /// What users and groups share: name, id, the groups they are in, attributes.
    /// </summary>
    [DataContract(Namespace = "http://schemas.melnotec.com/MelveVo/Connect")]
    [KnownType(typeof(UserManagementUser))]
    [KnownType(typeof(UserManagementGroup))]
    public class UserManagementEntity
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public string Id { get; set; }
        [DataMember] public string[] ParentGroups { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public Dictionary<string, string> EntityAttributes { get; set; }
        [DataMember] public UserManagementCustomId[] CustomIds { get; set; }
    }

    /// <summary>
    /// An id the entity has in another source, e.g. a directory service.
    /// </summary>
    [DataContract(Namespace = "http://schemas.melnotec.com/MelveVo/Connect")]
    public class UserManagementCustomId
    {
        [DataMember] public string Id { get; set; }
        [DataMember] public string SourceName { get; set; }
        [DataMember] public string SourceDisplayName { get; set; }
    }

    [DataContract(Namespace = "http://schemas.melnotec.com/MelveVo/Connect")]
    public class UserManagementUser : UserManagementEntity
    {
        [DataMember] public string Forename { get; set; }
        [DataMember] public string Surname { get; set; }
        [DataMember] public string DisplayName { get; set; }
        [DataMember] public string PasswordPolicyName { get; set; }
        [DataMember] public bool Enabled { get; set; }
        [DataMember] public bool PasswordChangeForced { get; set; }
        [DataMember] public bool PasswordChangeDenied { get; set; }
        [DataMember] public DateTime Expires { get; set; }
        [DataMember] public string Password { get; set; }
        [DataMember] public bool HasPassword { get; set; }
        [DataMember] public bool Locked { get; set; }
    }

    [DataContract(Namespace = "http://schemas.melnotec.com/MelveVo/Connect")]
    public class UserManagementGroup : UserManagementEntity
    {
        [DataMember] public string[] ChildUsers { get; set; }
        [DataMember] public string[] ChildGroups { get; set; }
    }

    /// <summary>
    /// The rules a password must follow and what happens after failed logins.
    /// </summary>
    [DataContract(Namespace = "http://schemas.melnotec.com/MelveVo/Connect")]
    public class UserManagementPasswordPolicy
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public uint MaxLength { get; set; }
        [DataMember] public uint MinLength { get; set; }
        [DataMember] public uint MaxLifetime { get; set; }
        [DataMember] public uint MinLifetime { get; set; }
        [DataMember] public uint CompareLastPasswords { get; set; }
        [DataMember] public uint CompareUserDataLenth { get; set; }
        [DataMember] public uint LockoutDuration { get; set; }
        [DataMember] public uint LockoutObservationWindow { get; set; }
        [DataMember] public uint MaxFailedAttemps { get; set; }
        [DataMember] public uint MinCharTypes { get; set; }
        [DataMember] public uint CompareDictionaryLength { get; set; }
    }
}
