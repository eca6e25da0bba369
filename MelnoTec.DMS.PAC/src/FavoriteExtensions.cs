using System.Collections.Generic;
using System.Linq;
using MelnoTec.DMS.PAC;

/// <summary>
/// Entries without ';' or starting with ';' are dropped; the split is at the first ';', so the
/// owner may itself contain ';'.
/// </summary>
internal static class FavoriteExtensions
{
    public static PacFavorite[] ToFavoriteArray(this HashSet<string> hashSetFavoriteIds)
    {
        return hashSetFavoriteIds
            .Where(f => f.IndexOf(';') > 0)
            .Select(f => new PacFavorite { Id = f.Substring(0, f.IndexOf(';')), Owner = f.Substring(f.IndexOf(';') + 1) })
            .ToArray();
    }
}
