using System.Linq;
using MelnoTec.DMS.Connection.Types;

namespace TorroNix.PropertiesManagement.Models
{
    /// <summary>
    /// Compares the attached files (group data) of several files or versions: equal keys, the same group.
    /// </summary>
    internal static class GroupDataExtensions
    {
        /// <summary>
        /// The members (attachment id, version, flags, removed or not) in id order, so two groups with the same
        /// members give the same key whatever their order; no group data gives an empty key.
        /// </summary>
        public static string GetKey(this GroupData[] groupData)
            => groupData == null ? string.Empty : string.Join("|", groupData
                .OrderBy(a => a.SubfileId)
                .Select(a => $"{a.SubfileId}:{a.SubfileVersion}:{(int)a.Flags}:{a.Deleted.HasValue}"));
    }
}
