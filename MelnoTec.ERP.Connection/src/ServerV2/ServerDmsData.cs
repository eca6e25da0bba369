using System;
using System.Reflection;

namespace MelnoTec.ERP.Connection.ServerV2
{
    /// <summary>
    /// Entity state
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal enum EntityState
    {
        /// <summary>
        /// Unchanged entity
        /// </summary>
        Unchanged,

        /// <summary>
        /// Newly created entity
        /// </summary>
        Create,

        /// <summary>
        /// Edited entity
        /// </summary>
        Edit,

        /// <summary>
        /// Deleted entity
        /// </summary>
        Delete,

        /// <summary>
        /// locked entity
        /// </summary>
        Locked,

        /// <summary>
        /// Existing entity which needs to be archived on updato to server
        /// </summary>
        Archive,

        /// <summary>
        /// archived entity
        /// </summary>
        Archived,

        /// <summary>
        /// Entity has expired
        /// </summary>
        Expired,
        // Names the ERP plug-in uses (the same as the members above, then new ones)
        Existing = Unchanged, None = Unchanged, Unedited = Unchanged, Inserted = Create, New = Create, Changed = Edit,
        Dirty = Edit, Edited = Edit, Modified = Edit, Updated = Edit, Deleted = Delete, View = 8, Readonly = 9,
    }

    /// <summary>
    /// Entity referenece state
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal enum EntityRefenceState
    {
        /// <summary>
        /// Reference is unchanged
        /// </summary>
        Unchanged,

        /// <summary>
        /// Reference is changed. New entity id and path are available
        /// </summary>
        Set,

        /// <summary>
        /// Reference is reset. No values are available
        /// </summary>
        Unset,
        // Names the ERP plug-in uses (the same as the members above, then new ones)
        Selected = Set, Deleted = Unset, Changed = 3,
    }

    /// <summary>
    /// DMS credential flags
    /// </summary>
    [Flags]
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal enum DMSCredential : long
    {
        /// <summary>
        /// All privilegs (for temp folder)
        /// </summary>
        All = -1,

        /// <summary>
        /// Bit values match the public DMSCredential one for one.
        /// </summary>
        UserManagement = 0x1,

        ChangeServerCredentials = 0x2,

        CustomArchiveTimespan = 0x4,

        ModifyFields = 0x8,

        DropLocks = 0x10,

        Favorites = 0x20,

        Read = 0x40,

        Write = 0x80,

        Create = 0x100,

        Delete = 0x200,

        ChangePermissions = 0x400,

        Version = 0x800,

        Archive = 0x1000,

        Login = 0x2000,

        PACCheckout = 0x4000,

        /// <summary>
        /// Can see the host folder level
        /// security auditors use this
        /// </summary>
        HostView = 0x8000,

        /// <summary>
        /// Can modify folder level (by not using the select all switch)
        /// Security auditors use this
        /// </summary>
        HostModify = 0x10000,

        ReadFolder = 0x20000,

        ModifyFolder = 0x40000,

        ImpersonateUser = 0x80000,

        /// <summary>
        /// Highest named bit; the public enum ends at the same value, so add any new flag to both
        /// with the same bit.
        /// </summary>
        Destroy = 0x100000,
        // Names the ERP plug-in uses (the same as the members above, then new ones)
        UpdateFile = Write, UploadFile = Create, DeleteFile = Delete, UploadNewVersion = Version,
        CreateFolder = 2097152, DeleteFolder = 4194304, MoveFolder = 8388608, AddReference = 16777216,
        BindFile = 33554432, UnbindFile = 67108864,
    }
}
