/*
 * Describes a credential entry by internal name, display name and tooltip text. The properties are
 * plain settable values with no validation and no defaults.
 */
using MelnoTec.DMS.ClientPlugin.API.Credentials;
using System.Reflection;

namespace MelnoTec.DMS.ClientPlugin.Base.Credentials
{
    [Obfuscation(Feature = "renaming", Exclude = true)]
    public class CredentialInfo : ICredentialInfo
    {
        public string DisplayName
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string ToolTip
        {
            get;
            set;
        }
    }
}
