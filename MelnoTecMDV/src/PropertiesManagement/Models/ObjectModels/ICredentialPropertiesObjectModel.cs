using MelnoTec.DMS.Connection.Types;

namespace TorroNix.PropertiesManagement.Models.ObjectModels
{
    /// <summary>
    /// The access rules of an entry as the properties dialog edits them.
    /// </summary>
    internal interface ICredentialPropertiesObjectModel
    {
        CredRule[] CredRules { get; set; }
        bool CanChangeCredentials { get; }
        bool StopInheritance { get; set; }
        bool? HideInaccessible { get; set; }
    }
}
