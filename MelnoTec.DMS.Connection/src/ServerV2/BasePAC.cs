/*
 * Defines the kinds of credential objects and a set of permission flags stored in a long. Each
 * value of Credential is a single bit, so permissions can be combined and tested with bitwise
 * operators. All is the one value that is not a single bit.
 */
using CredObjectType = MelnoTec.DMS.Connection.ServerV2.CredObjectType;
using Credential = MelnoTec.DMS.Connection.ServerV2.Credential;

namespace MelnoTec.DMS.Connection.ServerV2
{
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers=true)]
    internal enum CredObjectType
    {
        Unknown = 0,
        User = 1,
        Group = 2,
        VirtualGroup = 3,
        Custom = 4
    }


    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers=true)]
    [System.Flags]
    internal enum Credential :long
    {
        /// <summary>
        /// -1 has every bit of the long set, so it contains each flag below and any bit not yet
        /// named.
        /// </summary>
        All = -1,
        UserManagement = 1,
        ChangeServerCredentials = 2, 
        CustomArchiveTimespan =4,
        ModifyFields = 8,
        DropLocks = 16,
        Favorites = 32, 
        Read = 64, 
        Write = 128, 
        Create = 256, 
        Delete = 512, 
        ChangePermissions = 1024,
        Version = 2048, 
        Archive = 4096,
        Login = 8192,
        PACCheckout = 16384,
        /// <summary>
        /// The products continue the powers of two. 32 * 1024 = 32768 = 2^15 follows PACCheckout at
        /// 16384 = 2^14, and ChangeDMSParameters ends at 2^21.
        /// </summary>
        HostView = 32 * 1024,
        HostModify = 64 * 1024,
        ReadFolder = 128 * 1024,
        ModifyFolder = 256 * 1024,
        ImpersonateUser = 512 * 1024,
        Destroy = 1024 * 1024,
        ChangeDMSParameters = 2 * 1024 * 1024,
    }
}
