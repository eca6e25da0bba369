/*
 * Principals that credential rules point to: each has an Id, a CredentialObjectType, names, a
 * login and its source, and can be compared so that collections of them can be sorted.
 */
using System;

namespace MelnoTec.DMS.ClientPlugin.API.Credentials
{
    /// <summary>
    /// Several names share one value (SpecialGroup and Bundle are both 3), so Enum.ToString may
    /// return any of them; compare values, not names.
    /// </summary>
    public enum CredentialObjectType
    {
        Unknown = 0,
        User = 1,
        Group = 2,
        VirtualGroup = 3,
        Custom = 4,
        UsernamePasswordCredentials = 5,
        Certificate = 6,
        SpecialGroup = VirtualGroup,
        Task = Custom,
        // Names the ERP plug-in (026) uses (the same as the members above, then new ones)
        Undefined = Unknown, UserGroup = Group, MgmtVirtualGroup = VirtualGroup, File = 7, LogonDefinition = 8,
        OperatingRole = 9, ERPDefinition = 10, Authority = 11, Role = 12,
        // Names the desktop client (017) uses
        Account = User, Organization = Group, Bundle = VirtualGroup, Domain = 13, Token = 14,
    }

    public interface ICredentialObject : IComparable<ICredentialObject>, IComparable
    {
        string Id { get; }

        CredentialObjectType Type { get; }

        string Name { get; }

        string DisplayName { get; set; }

        string Description { get; }

        string Login { get; }

        string SourceName { get; }

        string SourceDisplayName { get; }

        bool IsEverybody { get; }
    }
}
