using System;
using System.Text;
using System.Text.RegularExpressions;
using MelnoTec.DMS.ClientPlugin.API;
using Newtonsoft.Json;
using MelnoTec.Common;

namespace TorroNix
{
    class ActionLink
    {
        /// <summary>
        /// Kern-Owner-Text der in ClientAPI hardcoded existiert
        /// </summary>
        public const string CoreOwner = "MelveVo";

        /// <summary>
        /// Aelterer Kern-Owner-Text.
        /// </summary>
        public const string CoreOwnerLegacy = "RenlarelSME";

        /// <summary>
        /// Erstellt eine neue Link-URL anhand der vorgegebenen Daten
        /// </summary>
        /// <param name="connection">Verbindung zu DMS bzw. ThinClient</param>
        /// <param name="data">Action-JSON-Link als Byte-Daten</param>
        /// <param name="owner">Kern-Besitzer-Text(verwendet intern zwei owner "RenlarelSME" und "MelveVo" um verschiedene Aktionen aufzurufen)</param>
        /// <returns>die erstellte Action-Link-URL als string</returns>
        public static string CreateLink(SystemConnection connection, byte[] data,string owner=CoreOwner)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            // An empty payload is rejected with the same exception type as a null one.
            if (data == null || data.Length == 0)
            {
                throw new ArgumentNullException(nameof(data));
            }

            string uurl = "dmsaction://";

            if (connection.IsCloudConnection)
            {
                // Read back by SplitLink as the connection's address cloud://<ClientId> (ConnectionUri).
                uurl += connection.ClientId + "/cloud";
            }
            else
            {
                Uri uri = new Uri(connection.ContentConnection.Uri);
                uurl += uri.Authority +"/" + uri.Scheme;
                if (!string.IsNullOrEmpty(uri.AbsolutePath))
                {
                    if (!uri.AbsolutePath.StartsWith("/"))
                        uurl += "/";
                    uurl += uri.AbsolutePath;
                }
            }


            // Base64ToUrlBase64 makes the payload fit into the URL's query, where SplitLink reads it
            // back with UrlBase64ToBase64.
            uurl += "/" + owner +"?"+ UtilityFunctions.Base64ToUrlBase64(Convert.ToBase64String(data));
            // Passing the string through Uri yields its escaped absolute form.
            return new Uri(uurl).AbsoluteUri;
        }

        public static bool IsValidLink(string link)
        {
            if (string.IsNullOrEmpty(link))
                return false;

            try
            {
                Uri host;
                byte[] data;
                string owner;
                SplitLink(link, out host, out owner, out data);
                return true;
            }
            catch (Exception)
            {
                // Any failure inside SplitLink, including an undecodable query, counts as an
                // invalid link.
                return false;
            }
        }

        public static void SplitLink(string link, out Uri host, out string owner, out byte[] data)
        {
            if (string.IsNullOrEmpty(link))
            {
                throw new ArgumentException("'link' property is missing.", "link");
            }

            if (!Uri.IsWellFormedUriString(link, UriKind.RelativeOrAbsolute))
            {
                throw new ArgumentException("Expected valid(absolute) link-url.", "link");
            }

            // The well-formed check above also lets relative strings through; this constructor
            // throws for them because it needs an absolute URI.
            Uri uri = new Uri(link);

            if (!uri.Scheme.Equals("dmsaction", StringComparison.InvariantCultureIgnoreCase))
            {
                throw new Exception("Invalid ActionLink: '" + link + "'. Expected scheme: 'dmsaction'");
            }

            // Segments include the leading "/", so at least two path segments must follow the
            // authority: one for the scheme or client id and one for the owner.
            if (uri.Segments.Length < 3)
            {
                throw new Exception("Invalid ActionLink: '" + link + "'. Expected relative URI: [/<ClientId>]/<Scheme>/<Host>/<Owner>");
            }

            var segments = uri.Segments;
            bool isCloud = false;
            string sHost = string.Empty;

            // A link counts as cloud only with this authority and a first segment of exactly 14
            // upper-case letters or digits. The server address is then a fixed https base with
            // every segment except the owner appended.
            if (uri.Authority.Equals("cdms.cloud",StringComparison.CurrentCultureIgnoreCase) && 
                new Regex("^[A-Z0-9]{14}$").IsMatch(segments[1].TrimEnd(new char[] { '/' })))
            {
                //MelveVo Cloud URL
                //Beispiel: dmsaction://<cloud-host>/<ClientId>/<owner>
                sHost = "https://melvevo.cloud";
                for (int i = 1; i < segments.Length - 1; i++)
                {
                    sHost += ("/" + segments[i].TrimEnd(new char[] { '/' }));
                }
                isCloud = true;
            }

            if (!isCloud)
            {
                //MelveVo On-Premise-Connection
                //Beispiel: dmsaction://<host>:<port>/https/<owner>
                sHost += (segments[1].TrimEnd(new char[] { '/' }) + "://" + uri.Authority);
                for (int i = 2; i < segments.Length - 1; i++)
                {
                    sHost += ("/" + segments[i].TrimEnd(new char[] { '/' }));
                }
            }

            if (!Uri.IsWellFormedUriString(sHost, UriKind.Absolute))
            {
                throw new Exception("Invalid ActionLink: '" + link + "'. Expected relative URI to DMS-Server: [/<ClientId>]/<Scheme>/<Host>/<Owner>");
            }
            host = new Uri(sHost);
            // The last segment is the owner, taken without trimming.
            owner = segments[segments.Length - 1];

            if (string.IsNullOrEmpty(uri.Query))
            {
                throw new Exception("Invalid ActionLink: '" + link + "'. Expected relative URI: [/<ClientId>]/<Scheme>/<Host>/<Owner>");
            }
            // The leading "?" is cut off and the URL-safe Base64 is turned back into bytes;
            // invalid Base64 throws FormatException.
            data = Convert.FromBase64String(UtilityFunctions.UrlBase64ToBase64(uri.Query.Substring(1)));
        }

        /// <summary>
        /// Ermittelt die lokale ClientPlugin-Action anhand der uebergebenen Daten
        /// </summary>
        /// <param name="conn">Verbindung zu DMS-Server(oder ThinClient)</param>
        /// <param name="data">Link-JSON-Daten als Byte-Array</param>
        /// <returns>Die lokale ClientPlugin-Action im JSon-OBjekt</returns>
        public static IExtAction ResolveLocalAction(SystemConnection conn, byte[] data)
        {
            // A payload that deserializes to null, or that has an unknown action name, reaches the
            // exception below, whose message shows "<missing>" when there is no name.
            DMSActionLink actionLink = JsonConvert.DeserializeObject<DMSActionLink>(Encoding.UTF8.GetString(data));

            if (actionLink?.Action == FolderSaveAction.Action)
            {
                return new FolderSaveAction(conn, actionLink);
            }
            throw new Exception(tr._("ActionLink '{0}' is not supported.", actionLink?.Action ?? "<missing>"));
        }
    }
}
