using System;
using System.IO;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.ERP.Connection;
using static MelnoTec.Common.UtilityFunctions;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Provides utility functions for building a MelveVo link
    /// </summary>
    internal static class DMSHelper
    {
        /// <summary>
        /// Get the name from a link string
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="link"></param>
        /// <returns></returns>
        public static string GetLinkName(MelveVoConnection conn, string link)
        {
            // Only the name part is used; the link part is still validated and converted by
            // GetLinkParts, so this call can reach the DMS connection.
            GetLinkParts(conn, link, out string name, out string _);
            return name;
        }

        /// <summary>
        /// Get the link from a name/link string
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="link"></param>
        /// <returns></returns>
        public static string GetLinkLink(this MelveVoConnection conn, string link)
        {
            // Returns null for plain network-path entries and for strings without '|', because
            // GetLinkParts only fills the link for the "name|link" form.
            GetLinkParts(conn, link, out string _, out string dmslink);
            return dmslink;
        }


        /// <summary>
        /// Creates a valid link if the specified link points to a valid DMS-URI.
        /// </summary>
        /// <remarks>
        /// This function ensures that files/folders from other databases will be handled correctly
        /// by creating a valid link if needed.
        /// </remarks>
        /// <param name="conn">the connection object</param>
        /// <param name="link">the link to check</param>
        /// <returns>a string that contains a link to the specified DMS data item</returns>
        public static string ToValidLink(this MelveVoConnection conn, string link)
        {
            // Rejects null, empty and unrecognised strings first, so callers can treat a null
            // result as "not a DMS link".
            if (!conn.IsValidDMSLink(link)) return null;

            // A bare GUID passes IsValidDMSLink but is not a full link here, so it is turned into
            // a link for this connection.
            if (!DMSLinkHelper.IsValidLink(conn, link))
                // File from other database detected, create a link
                return DMSLinkHelper.CreateLink(conn, link);

            return link;
        }


        /// <summary>
        /// Gets the name and the link from a link field string
        /// </summary>
        /// <remarks>This function assumes that the char '|' is illegal in names.</remarks>
        /// <param name="conn">the MelveVo connection object</param>
        /// <param name="link"></param>
        /// <param name="name"></param>
        /// <param name="dmsLink"></param>
        public static void GetLinkParts(MelveVoConnection conn, string link, out string name, out string dmsLink)
        {
            name = null;
            dmsLink = null;

            if (link == null) return;

            // Network-path entries have the form \\id|filename, as built by CreateDMSLink with
            // isNew; splitting on '|' gives "\\id", "filename".
            if (link.StartsWith(@"\\"))
            {
                // Network path
                name = link.Split('|')[1];
            }
            else if (link.Contains('|'))
            {
                // The link is the last '|' segment and everything before it is the name, so
                // "a|b|c" gives name "a|b" and link "c".
                string[] nameparts = link.Split('|');

                name = string.Join("|", nameparts.Take(nameparts.Length - 1));
                dmsLink = nameparts.Last();

                // An invalid link part becomes null here, while the name is still returned.
                dmsLink = ToValidLink(conn, dmsLink);
            }
        }

        /// <summary>
        /// Returns a value indicating whether the specified string is a valid DMS link.
        /// </summary>
        /// <remarks>This function is useful for making sure that a string is actually a DMS link.</remarks>
        /// <param name="connection">the connection object</param>
        /// <param name="link">the link to check</param>
        /// <returns>a value indicating whether the specified string is a valid DMS link</returns>
        public static bool IsValidDMSLink(this MelveVoConnection connection, string link)
        {
            // Null and empty strings are rejected before any parsing or connection call.
            if (string.IsNullOrEmpty(link)) return false;

            // Using Guid.TryParse() instead of comparing to Guid.Empty since the latter does not work reliably ...
            if (Guid.TryParse(link, out Guid uuid)) return true;

            // Non-GUID strings are checked against the connection's own link format.
            return DMSLinkHelper.IsValidLink(connection, link);
        }

        /// <summary>
        /// Gets a <see cref="FolderInfo"/> object from a DMS link string
        /// </summary>
        /// <param name="connection">a connection object</param>
        /// <param name="link">the link to unpack</param>
        /// <returns>the <see cref="FolderInfo"/> object if successful, <c>null</c> otherwise</returns>
        public static FolderInfo GetFolderFromDMSLink(this MelveVoConnection connection, string link)
        {
            // Normalising first lets plain ids and links from other databases resolve the same
            // way; a null result means the input is not a DMS link.
            link = ToValidLink(connection, link);
            return link == null ? null : DMSLinkHelper.GetFolderFromLink(connection, link);
        }

        /// <summary>
        /// Gets a <see cref="FileDataInfo"/> object from a DMS link string
        /// </summary>
        /// <param name="connection">a connection object</param>
        /// <param name="link">the link to unpack</param>
        /// <returns>the FileInfo object if successful, <c>null</c> otherwise</returns>
        public static FileDataInfo GetFileFromDMSLink(this MelveVoConnection connection, string link)
        {
            link = ToValidLink(connection, link);
            return link == null ? null : DMSLinkHelper.GetFileFromLink(connection, link);
        }

        /// <summary>
        /// Splits a string with the format MelveVo/(Item Id)/(Version) into its item and version parts
        /// </summary>
        /// <param name="connection">a connection object</param>
        /// <param name="link">the link to split</param>
        /// <param name="item">the item part of the link, i.e. the UUID of the item</param>
        /// <param name="version">the version part of the link, i.e. the version code or the value <code>CurrentVersion</code></param>
        public static void SplitDMSLink(this MelveVoConnection connection, string link, out string item,
            out string version)
        {
            // Splitting runs on the normalised link, so a bare GUID is turned into a full link
            // before SplitLink sees it.
            link = ToValidLink(connection, link);

            // Both out values must be assigned on every path; null for both signals an unusable
            // link.
            if (link == null)
            {
                item = null;
                version = null;
                return;
            }

            connection.SplitLink(link, out item, out version);
        }

        /// <summary>
        /// Converts a DMS link into a valid id-link for DMS. It also works for plain ids.
        /// </summary>
        /// <param name="connection">a connection object</param>
        /// <param name="file">the link string</param>
        /// <param name="erpConn">ERP connection that is used</param>
        public static string LinkToId(this MelveVoConnection connection, string file, ERPConnection erpConn)
        {
            // Only strings already in link form are split; plain ids and anything unrecognised
            // fall through and are returned unchanged.
            if (DMSLinkHelper.IsValidLink(connection, file))
            {
                connection.SplitDMSLink(file, out string item, out string _);
                // An empty item part keeps the original string rather than returning an empty id.
                if (!string.IsNullOrEmpty(item))
                    return item;
            }

            return file;

        }

        /// <summary>
        /// Create a DMS link with the specified filename
        /// </summary>
        public static string CreateDMSLink(this MelveVoConnection connection, string id, string filename, bool isNew = false)
        {
            // New entries use the network-path form "\\id|filename", where the id is the parent
            // folder, since the file does not exist yet.
            if(isNew)
            {
                return @"\\" + id + "|" + filename;
            }
            // Existing files use "filename|id", which GetLinkParts splits back into name and link.
            return filename + "|" + id;
        }

        /// <summary>
        /// takes a DevExpress DocumentPath and strips the RootDir
        /// </summary>
        /// <param name="rootDir"></param>
        /// <param name="guidPath"></param>
        /// <param name="fullPath"></param>
        /// <returns></returns>
        public static string RemoveBaseDir(string rootDir, string[] guidPath, string fullPath)
        {
            // guidPath holds path segments; rootDir must be one of them for the prefix to be
            // stripped.
            if (!string.IsNullOrEmpty(rootDir) && guidPath.Contains(rootDir))
            {
                int index = Array.IndexOf(guidPath, rootDir);

                if (index >= 0)
                {
                    // Both separators are accepted and empty segments dropped, so segment
                    // positions in fullPath line up with guidPath.
                    var pathParts = fullPath.Split(new[] {"\\", "/"}, StringSplitOptions.RemoveEmptyEntries);
                    // Example: guidPath {"a","root","b"}, rootDir "root" gives index 1, and
                    // "x/y/doc.txt" becomes "doc.txt". If nothing follows the root, fullPath is
                    // returned unchanged.
                    if (pathParts.Length > index + 1)
                    {
                        var docPath = new string[pathParts.Length - (index + 1)];
                        Array.Copy(pathParts, index+1, docPath, 0, docPath.Length);

                        // The result uses the platform separator whatever separators fullPath had.
                        return string.Join(Path.DirectorySeparatorChar.ToString(), docPath);
                    }
                }
            }
            return fullPath;
        }
    }
}
