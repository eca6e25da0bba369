/*
 * Read-only credential description: a Name plus the DisplayName and ToolTip text shown for it.
 */
using System.Reflection;
namespace MelnoTec.DMS.ClientPlugin.API.Credentials
{
    [Obfuscation(Feature = "renaming", Exclude = true)]
    public interface ICredentialInfo
    {
        string Name { get; }

        string DisplayName { get; }

        string ToolTip { get; }
    }
}
