/*
 * Links the application's item types to the plugin API: it maps view modes to ItemVisibility and
 * resolves deep links to items. ResolveLink tidies the link text and checks its scheme. It then
 * builds a shorter URI without the last segment, which ConnectionManager uses to pick a
 * connection, and fetches the item named by that last segment asynchronously. If the query names a
 * version, a file item comes back wrapped in a VersionItem.
 */
using TorroNix.SystemItems;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using System;

namespace TorroNix
{

    static class PluginAPIHelpers
    {

        #region ITEMVISIBILITY
        /// <summary>
        /// Interpretiert den Item-View-Modus als Plugin-API-ItemVisibility
        /// </summary>
        public static ItemVisibility ToPlugin(this TorroNix.SystemItems.ViewMode mode)
        {
            // Any mode not listed here falls through to default(ItemVisibility), the enum's zero
            // value.
            switch (mode)
            {
                case ViewMode.TreeViewStructure:
                    return ItemVisibility.TreeStructure;

                case ViewMode.ContentViewStructure:
                    return ItemVisibility.ContentStructure;

                case ViewMode.ContentView:
                    return ItemVisibility.ContentView;

                case ViewMode.ActionStructure:
                    return ItemVisibility.ActionStructure;
            }
            return default(ItemVisibility);
        }
        #endregion

        #region DEEPLINK
        /// <summary>
        /// Überprüft die Gültigkeit eines Syntheos-Omnios-Deeplinks
        /// und gibt das Syntheos-Omnios-Item zurück
        /// die im link angegebene Version (?v3.2) wird im besonderen behandelt
        /// Eingangsformat: syntheos-omnios://host:port/root/ordner/subordner/Dokument?v3.2
        /// </summary>
        /// <param name="link">Der Link, der überprüft werden soll</param>
        /// <returns>Das beschriebene Item bzw. die angegebene Version des Items.</returns>
        /// <exception cref="Exception">Tritt auf, wenn der Link leer oder ungültig ist oder die Verbindung nicht aufgebaut werden konnte</exception>
        public static System.Threading.Tasks.Task<BaseItem> ResolveLink(string link)
        {
            if (string.IsNullOrEmpty(link)) { throw new Exception(MelnoTec.Common.tr._(@"Cannot resolve empty syntheos-omnios link!")); }

            // Drops a leading three-character D:\ prefix, compared without regard to case.
            if (link.StartsWith(@"D:\", StringComparison.CurrentCultureIgnoreCase))
            {
                link = link.Substring(3);
            }
            // 012's links (DMSLinkHelper.CreateLink) have the same parts under their own scheme: [url:]melvevo://
            if (link.StartsWith(@"url:", StringComparison.OrdinalIgnoreCase))
                link = link.Substring(4);

            Uri parsed;
            // Malformed text makes the Uri constructor throw; the error is logged and thrown again
            // with the link in the message.
            try { parsed = new Uri(link); }
            catch (Exception e) { MelnoTec.Common.Logging.WriteException(e); throw new Exception(MelnoTec.Common.tr._(@"Invalid link '{0}'", link), e); }
            if (!parsed.Scheme.Equals(@"syntheos-omnios", StringComparison.InvariantCultureIgnoreCase) && !parsed.Scheme.Equals(@"melvevo", StringComparison.InvariantCultureIgnoreCase) && !parsed.Scheme.Equals(@"compusme", StringComparison.InvariantCultureIgnoreCase)) { throw new Exception(MelnoTec.Common.tr._(@"Syntheos-Omnios-Deeplink required, got '{0}'", link)); }

            // Segments starts with the root "/", so three entries mean at least one middle segment
            // plus the item segment.
            if (parsed.Segments.Length < 3) { throw new Exception(MelnoTec.Common.tr._(@"Invalid link '{0}'", link)); }

            string[] segments = parsed.Segments;

            //hier wird versucht die Version aus der URL, aus der AUthority-Position heraus zu holen, wenn es gefunden wurde, werden die Segmenten vorhandenen Version um 1 nach unten zentriert
            bool versionMode = false;
            string fixedLink = string.Empty;
            System.Text.RegularExpressions.Regex tryGetVersion = new System.Text.RegularExpressions.Regex(@"^[0-9]*\.[0-9]*$");
            // Version mode applies only when the authority is exactly 7777 and the first segment
            // is digits with a single dot, such as "3.2".
            if (parsed.Authority.Equals(@"7777", StringComparison.CurrentCultureIgnoreCase) && tryGetVersion.IsMatch(segments[1]))
            {
                fixedLink = @"syntheos-omnios://";
                for (int i = 1; i < segments.Length - 1; i++)
                {
                    fixedLink += @"/" + segments[i].TrimEnd(@"/".ToCharArray());
                }
                versionMode = true;
            }

            if (!versionMode)
            {
                fixedLink = segments[1].TrimEnd(@"/".ToCharArray()) + @"://" + parsed.Authority;
                for (int i = 2; i < segments.Length - 1; i++)
                {
                    fixedLink += @"/" + segments[i].TrimEnd(@"/".ToCharArray());
                }
            }

            // The rebuilt link is checked again, because its scheme now comes from a path segment.
            if (!Uri.IsWellFormedUriString(fixedLink, UriKind.Absolute)) { throw new Exception(MelnoTec.Common.tr._(@"Invalid link '{0}'", link)); }

            Uri shortened = new Uri(fixedLink);

            string url;

            var conn = ConnectionManager.ConnectionForUri(shortened, out url);
            if (conn == null) { throw new Exception(MelnoTec.Common.tr._(@"Cannot open a connection.")); }
            if (!conn.Connected) { throw new Exception(MelnoTec.Common.tr._(@"Cannot change to version before being connected!")); }

            // The last segment, such as "Doc", is the item address sent to the connection.
            string itemUrl = segments[segments.Length - 1];

            string version = null;
            // Query keeps its leading "?", so "?v3.2" gives "v3.2".
            if (!string.IsNullOrEmpty(parsed.Query)) { version = parsed.Query.Substring(1); }

            var fileItemTask = conn.GetItemAsync(itemUrl);
            if (fileItemTask == null) { throw new Exception(MelnoTec.Common.tr._(@"Connected to server, but could not get all items, try again later or contact support.")); }
            // Reading x.Result throws again if the fetch failed. Exceptions raised in this
            // continuation, such as a missing version, fault the returned task and do not reach
            // the caller directly.
            return fileItemTask.ContinueWith((x) =>
            {
                var item = x.Result;
                // A version is only applied to a FileItem; any other item is returned unchanged
                // even if the link has a query.
                if (!string.IsNullOrEmpty(version) && item is FileItem)
                {
                    var info = conn.GetVersion(itemUrl, version, false);
                    if (info == null) { throw new Exception(MelnoTec.Common.tr._(@"Connected to server, but could not get version informations, try again later or contact support.")); }
                    item = new VersionItem(conn, info, item);
                }
                return item;
            });
        }


        #endregion

    }
}
