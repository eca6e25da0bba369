using System;

namespace TorroNix
{
    /// <summary>
    /// The class under which the DATEV settings and connection read hidden strings. Neither it nor the
    /// resource behind it was shipped, and its members carry no id to look up: reading one stops there.
    /// </summary>
    internal static class Vk64
    {
        internal static string ju => throw Missing(nameof(ju));
        internal static string jv => throw Missing(nameof(jv));
        internal static string jw => throw Missing(nameof(jw));
        internal static string jx => throw Missing(nameof(jx));
        internal static string jy => throw Missing(nameof(jy));
        internal static string jz => throw Missing(nameof(jz));
        internal static string ky => throw Missing(nameof(ky));
        internal static string lc => throw Missing(nameof(lc));
        internal static string ld => throw Missing(nameof(ld));
        internal static string ne => throw Missing(nameof(ne));
        internal static string ng => throw Missing(nameof(ng));
        internal static string nh => throw Missing(nameof(nh));
        internal static string ni => throw Missing(nameof(ni));
        internal static string nj => throw Missing(nameof(nj));
        internal static string nl => throw Missing(nameof(nl));
        internal static string nm => throw Missing(nameof(nm));
        internal static string nn => throw Missing(nameof(nn));
        internal static string nr => throw Missing(nameof(nr));

        private static Exception Missing(string name) => new NotSupportedException("Hidden string Vk64." + name + " was not shipped.");
    }
}
