using MelnoTec.DMS.App.Connect;
using MelnoTec.Common;
using System;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.Base
{
    public static class DMSLinkHelper
    {
        public static string CreateLink(this MelveVoConnection connection, string id)
        {
            if (connection == null)
                throw new ArgumentNullException(nameof(connection));
            if (id == null)
                throw new ArgumentNullException(nameof(id));

            string link = "url:melvevo://";
            var dmsUri = connection.URI;
            link += dmsUri.Authority + '/' + dmsUri.Scheme;
            if (!string.IsNullOrEmpty(dmsUri.AbsolutePath))
            {
                // Adds a slash only when the path lacks one, so exactly one separator sits between
                // scheme and path.
                if (!dmsUri.AbsolutePath.StartsWith("/"))
                {
                    link += "/";
                }
                link += dmsUri.AbsolutePath;
            }
            // new Uri throws UriFormatException if the assembled text is not a valid URI. The
            // result is returned in its AbsoluteUri form.
            return new Uri(link + "/" + id).AbsoluteUri;
        }

        public static bool IsValidLink(this MelveVoConnection connection, string link)
        {
            if (
                String.IsNullOrEmpty
                (link)
                ) return false;

            // link ist eine DMS-Referenz 
            if (!(
                link.StartsWith("url:melvevo://")
                || link.StartsWith("melvevo://")
                || link.StartsWith("url:compusme://")
                || link.StartsWith("compusme://")
                ))
                return false;
            // The prefix test alone is not enough. The link counts as valid only if SplitLink
            // parses it without throwing.
            try
            {
                string item, version;
                connection.SplitLink(link, out item, out version);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static FolderInfo GetFolderFromLink(this MelveVoConnection connection, string link)
        {
            try
            {
                string item, version;
                connection.SplitLink(link, out item, out version);
                // Only the item part is used and the version is ignored. Returns the first match,
                // or null if there is none.
                return connection.GetFolders(new[] { item }).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
            return null;
        }

        public static FileDataInfo GetFileFromLink(this MelveVoConnection connection, string link)
        {
            if (String.IsNullOrEmpty(link))
                return null;
            try
            {
                string item, version;
                connection.SplitLink(link, out item, out version);
                // Any exception from parsing or lookup is logged, and the method then returns
                // null.
                return connection.GetFiles(new[] { item }).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
            return null;
        }

        public static void SplitLink(this MelveVoConnection connection, string link, out string item, out string version)
        {
            // C# binds this call to an instance SplitLink of the connection when one with a
            // matching signature exists, because instance methods take precedence over extension
            // methods.
            connection.SplitLink(link, out item, out version);
        }
    }
}
