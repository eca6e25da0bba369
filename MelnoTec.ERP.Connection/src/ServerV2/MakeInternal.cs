using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Reflection;

// needed to correctly serialize JSON on Management Server side
namespace MelnoTec.ERP.Connection.ServerV2
{
    /// <summary>
    /// Filenames must still be public
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal enum ConfChangeState
    {
        /// <summary>
        /// Internal twin of the public ConfChangeState; the implicit values 0 to 3 must match it.
        /// </summary>
        Unchanged,
        Create,
        Edit,
        Delete,
        // Names the ERP plug-in uses (the same as the members above, then new ones)
        Added = Create, New = Create, Modified = Edit, Removed = Delete,
    }

    /// <summary>
    /// Filenames must still be public
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal enum CredObjectType
    {
        /// <summary>
        /// Internal twin of the public CredObjectType with the same implicit values.
        /// </summary>
        Unknown,
        User,
        Group,
        VirtualGroup,
        // Names the ERP plug-in uses (the same as the members above, then new ones)
        GROUP = Group, UserGroup = Group, Index = 4, Function = 5, LoginRoot = 6, Entity = 7, System = 8,
        LogonDefinition = 9, OperatingRole = 10, Definition = 11, Authority = 12, WindowsGroup = 13, WindowsUser = 14,
        CategoryOR = 15,
    }

    /// <summary>
    /// Filenames must still be public
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal interface IStreamRequest
    {
        /// <summary>
        /// Excluded from System.Text.Json serialization, so stream content is never part of the
        /// JSON body.
        /// </summary>
        [JsonIgnore] Stream Data { get; set; }
    }

    /// <summary>
    /// Filenames must still be public
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal interface IStreamResult
    {
        [JsonIgnore] Stream Data { get; set; }
    }
}
