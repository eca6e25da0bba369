/*
 * Reads and builds the string dictionaries that describe an update. ParseToUpdateInformation turns
 * the JSON response into a dictionary, and IsValidUpdateInformation and IsValidSignature check
 * which keys it holds. SetUpdateInformationDefaults overwrites the known keys with placeholders,
 * and the remaining accessors pick display texts and links with fixed fallbacks. Lookups test key
 * presence only, so an empty value still counts as present.
 */
using MelnoTec.Common;
using System.Collections.Generic;
using System.Linq;

namespace TorroNix
{
    internal static class UpdateInformationExtensions
    {
        /// <summary>
        /// Overwrites each known key in place and returns the same instance; keys outside this set
        /// stay as received. A null argument yields a new dictionary holding only these entries.
        /// </summary>
        public static Dictionary<string, string> SetUpdateInformationDefaults(this Dictionary<string, string> dict)
        {
            if (dict == null)
            {
                dict = new Dictionary<string, string>();
            }

            dict["acknowledgment-link"] = "";
            dict["Name"] = string.Empty;
            dict["portable-dl"] = "";
            dict["msi"] = "";
            dict["information-title"] = "";
            dict["information-text-updateinstaller"] = "n/a";
            dict["information-text-portable"] = "n/a";
            dict["information-link-name"] = "n/a";
            dict["updateinstaller-params"] = "";
            dict["DisplayUntil"] = string.Empty;

            return dict;
        }

        /// <summary>
        /// Requires the keys Name, portable-dl and msi; their values may be empty, and a null
        /// dictionary gives false.
        /// </summary>
        public static bool IsValidUpdateInformation(this Dictionary<string, string> dict)
            => dict?.ContainsKey("Name") == true && dict.ContainsKey("portable-dl") && dict.ContainsKey("msi");

        /// <summary>
        /// Only the presence of the key is tested; its value is never checked.
        /// </summary>
        public static bool IsValidSignature(this Dictionary<string, string> dict)
            => dict?.ContainsKey("signature") ?? false;

        public static string Title(this Dictionary<string, string> dict) => dict == null ? string.Empty : dict.TryGetValue("information-title", out string title) ? title : tr._("Information on new update available!");
        /// <summary>
        /// Prefers acknowledgment-link over portable-dl even when the preferred value is empty;
        /// with neither key, or a null dictionary, it returns an empty string.
        /// </summary>
        public static string LinkName(this Dictionary<string, string> dict)
        {
            if (dict != null)
            {
                if (dict.TryGetValue("acknowledgment-link", out var link))
                {
                    return link;
                }
                else if (dict.TryGetValue("portable-dl", out var link2))
                {
                    return link2;
                }
            }

            return string.Empty;
        }
        /// <summary>
        /// Prefers information-link-name over Name, so after SetUpdateInformationDefaults this
        /// yields "n/a".
        /// </summary>
        public static string VersionName(this Dictionary<string, string> dict)
        {
            if (dict != null)
            {
                if (dict.TryGetValue("information-link-name", out var updater_name))
                {
                    return updater_name;
                }
                else if (dict.TryGetValue("Name", out var name))
                {
                    return name;
                }
            }

            return string.Empty;
        }
        /// <summary>
        /// The translated fallback text is used only when information-text-updateinstaller is
        /// missing; {0} receives VersionName.
        /// </summary>
        public static string InfoMessageInstaller(this Dictionary<string, string> dict) => dict == null ? string.Empty : dict.TryGetValue("information-text-updateinstaller", out string info) ? info : tr._("Updateversion 'v{0}' is available!\nAfter confirming this window, it will be downloaded and placed in a specific unique DocuWare update cache location!\n\n-> You must exit all running DocuWare applications for the update installation to be successful!", dict.VersionName());
        /// <summary>
        /// {0} receives VersionName and {2} receives LinkName; the fallback applies only when
        /// information-text-portable is missing.
        /// </summary>
        public static string InfoMessagePortable(this Dictionary<string, string> dict) => dict == null ? string.Empty : dict.TryGetValue("information-text-portable", out string info) ? info : tr._("Updateversion 'v{0}' is available!\nAfter confirming this window, you will be forwarded to the following link and the download can be started:\n\n{2}", dict.VersionName(), dict.TryGetValue("portable-dl", out var dl) ? dl : string.Empty, dict.LinkName());
        public static string UpdateInstallerParameters(this Dictionary<string, string> dict) => dict == null || !dict.TryGetValue("updateinstaller-params", out var param) ? string.Empty : param;

        /// <summary>
        /// A null or empty string yields an empty dictionary. In layered mode each outer key keeps
        /// the first value enumerated from its inner object, or null if that object is empty; for
        /// example, {"Name":{"v":"x"}} becomes Name = x.
        /// </summary>
        public static Dictionary<string, string> ParseToUpdateInformation(this string s, bool useLayeredStructure = false)
        {
            Dictionary<string, string> info = new();

            if (string.IsNullOrEmpty(s))
            {
                return info;
            }

            System.Web.Script.Serialization.JavaScriptSerializer ser = new();

            if (useLayeredStructure)
            {
                info = ser.Deserialize<Dictionary<string, Dictionary<string, string>>>(s).ToDictionary((a) => a.Key, (a) => a.Value.Values.FirstOrDefault());
            }
            else
            {
                info = ser.Deserialize<Dictionary<string, string>>(s);
            }

            return info;
        }
    }
}
