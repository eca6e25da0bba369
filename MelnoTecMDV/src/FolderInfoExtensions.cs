using MelnoTec.DMS;
using MelnoTec.DMS.Connection.Types;
using Newtonsoft.Json;

namespace TorroNix
{
    /// <summary>
    /// Settings the client keeps in a folder's configuration (FolderInfo.Configuration): the pattern that
    /// fills fields from a new file's name and the folder's column layout (JSON).
    /// </summary>
    internal static class FolderInfoExtensions
    {
        private const string FilenameRegexKey = "FilenameRegex";
        private const string ColumnStatesKey = "ColumnStates";

        public static string GetFilenameRegex(this FolderInfo info) => Get(info, FilenameRegexKey);

        /// <summary>Null or empty removes the pattern.</summary>
        public static void SetFilenameRegex(this FolderInfo info, string regex) => Set(info, FilenameRegexKey, regex);

        /// <summary>The folder's column layout, or null when it has none (or it can't be read).</summary>
        public static ColumnStates GetColumnStates(this FolderInfo info)
        {
            var json = Get(info, ColumnStatesKey);
            try
            {
                return string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<ColumnStates>(json);
            }
            catch (JsonException ex)
            {
                MelnoTec.Common.Logging.WriteException(ex);
                return null;
            }
        }

        /// <summary>Null removes the layout.</summary>
        public static void SetColumnState(this FolderInfo info, ColumnStates states) => Set(info, ColumnStatesKey, states == null ? null : JsonConvert.SerializeObject(states));

        private static string Get(FolderInfo info, string key) => info?.Configuration != null && info.Configuration.TryGetValue(key, out var value) ? value : null;

        private static void Set(FolderInfo info, string key, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                info.Configuration?.Remove(key);
                return;
            }
            if (info.Configuration == null)
                info.Configuration = new System.Collections.Generic.Dictionary<string, string>();
            info.Configuration[key] = value;
        }
    }
}
