/*
 * Turns DMS link strings into a connection plus a link handler, and builds such links from a
 * connection. It reads three forms: a melvevo/compusme URL matched by a regex, a form whose scheme
 * (after an optional leading "dms:") is file and whose authority carries a connection id and
 * flags, and a dms-scheme form that carries the server path in its segments. Each resolve path
 * first parses the link into a server URI, plus a connection id for the file form. GetConnection
 * then finds, optionally adds and connects the connection, and finally the connection's link
 * handler is looked up and paired with a server-specific argument string. The generators write
 * either the file form or the older dms form, chosen by the connection's NEW_LINK_STYLE
 * permission.
 */
using MelveVo;
using TorroNix.FileView.Models;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.Connection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;

namespace TorroNix
{
    /// <summary>
    /// Holds no instance fields; each call parses its link afresh, so the only shared state is the
    /// static MelveVoLink regex and the global connection lookups.
    /// </summary>
    internal class LinkHelper : Singleton<LinkHelper>
    {
        public LinkHelper()
        {
        }

        /// <summary>
        /// Überprüfung der Link Gültigkeit.
        /// </summary>
        /// <param name="link">DMS Link.</param>
        /// <returns>true wenn Link Korrekt ist, false wenn fehler bei der Überprüfung.</returns>
        public bool IsValidLink(string link)
        {
            // Any exception from parsing, connection lookup or resolving becomes false, for
            // example an unknown scheme thrown by IsPacLink or a missing handler thrown by
            // ResolvePacLink, so callers never see the localized error text.
            try
            {
                return CheckLink(link);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// No server is added and no connection is opened here, because lookups pass
        /// allowAddConnection false and connect false. A link to a known but disconnected
        /// connection counts as valid because nothing more can be checked; only for a connected one
        /// is the full resolve run.
        /// </summary>
        private bool CheckLink(string link)
        {
            var melveVoLink = MelveVoLink.Match(link ?? string.Empty);
            // IsPacLink runs only when the regex fails and throws for schemes other than file and
            // dms; logging is off because IsValidLink turns that throw into false.
            bool isPacLink = !melveVoLink.Success && IsPacLink(link, false);
            string serverUri;
            string connectionId = null;

            if (melveVoLink.Success)
                serverUri = MelveVoLinkServer(melveVoLink);
            else if (isPacLink)
            {
                // Only the connection id and server URI are needed for the lookup; handler, flags
                // and query are discarded.
                GetPartsFromPacLink(link, out connectionId, out serverUri, out _, out _, out _);
            }
            else
            {
                GetPartsFromHtmlLink(link, out serverUri, out _, out _);
            }

            // connectionId stays null for the melvevo and dms forms, so those are found by server
            // URI alone.
            var connection = GetConnection(connectionId, serverUri, null, false, false);
            if (connection == null)
                return false;

            if (!connection.Connected)
                return true;

            // pwin and fw are null here, which is fine because with allowAddConnection false
            // GetConnection returns before reaching the code that uses pwin.
            var result = melveVoLink.Success ? ResolveMelveVoLink(null, melveVoLink, null, false)
                : isPacLink
                ? ResolvePacLink(null, link, null, false)
                : ResolveHtmlLink(null, link, false, null);
            return result != null;
        }

        /// <summary>
        /// DMS Link Auflösen.
        /// </summary>
        /// <param name="link">Linkbezeichner.</param>
        /// <param name="allowAddConnection">Gibt an, ob eine neue Verbindung hinzugefügt werden darf.</param>
        /// <returns>Rückgabewert mit Id und Auflösung oder null.</returns>
        public ResolveLinkResult ResolveLink(IParentWindow pwin, string link, FileSystemViewModel fw, bool allowAddConnection = true, bool logException = true)
        {
            // Dispatch is by scheme: "file" goes to the connection-id form, "dms" to the
            // server-path form, 012's melvevo links to their own. Any other scheme throws before either branch runs.
            var melveVoLink = MelveVoLink.Match(link ?? string.Empty);
            // The regex is tried first, so melvevo and compusme strings never reach IsPacLink,
            // whose scheme check would throw for them.
            if (melveVoLink.Success)
            {
                return ResolveMelveVoLink(pwin, melveVoLink, fw, allowAddConnection);
            }
            else if (IsPacLink(link, logException))
            {
                return ResolvePacLink(pwin, link, fw, allowAddConnection);
            }
            else
            {
                return ResolveHtmlLink(pwin, link, allowAddConnection, fw);
            }
        }

        /// <summary>
        /// Prüft, ob der Link ein Pac-File-Link (file) oder ein DMS-Link (dms) ist; andere Schemata sind ungültig.
        /// </summary>
        private bool IsPacLink(string link, bool logException)
        {
            if (link?.StartsWith("dms:", StringComparison.CurrentCultureIgnoreCase) == true)
            {
                link = link.Substring(4);
            }
            string scheme = string.Empty;

            try
            {
                var uri = new Uri(link);
                scheme = uri.Scheme;
            }
            catch (Exception e)
            {
                if (logException) Logging.WriteException(e);

                // The parse error is kept as inner exception under a localized message naming the
                // link; the throw happens whether or not it was logged.
                throw new Exception(tr._(Loc.DmsLinkInvalid, link), e);
            }

            // dms selects the server-path form read by GetPartsFromHtmlLink, file the
            // connection-id form read by GetPartsFromPacLink.
            if (string.Equals(scheme, "dms", StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }

            if (string.Equals(scheme, "file", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }

            throw new Exception(tr._(Loc.DmsLinkInvalidSchema, link));
        }

        /// <summary>
        /// 012's link (DMSLinkHelper.CreateLink): [url:]melvevo://&lt;authority&gt;/&lt;scheme&gt;[/&lt;path&gt;]/&lt;item id&gt;.
        /// </summary>
        private static readonly Regex MelveVoLink = new Regex(@"^(?:url:)?(?:melvevo|compusme)://([^/?#]+)/([^/?#]+)(/[^?#]*)?/([^/?#]+)$", RegexOptions.IgnoreCase);

        private static string MelveVoLinkServer(Match link) => link.Groups[2].Value + "://" + link.Groups[1].Value + link.Groups[3].Value;

        /// <summary>The server's connection is found as for the other forms; the DMS link handler gets the item id.</summary>
        private ResolveLinkResult ResolveMelveVoLink(IParentWindow pwin, Match link, FileSystemViewModel fw, bool allowAddConnection)
        {
            // connect defaults to true here, so a found connection is opened and a failed connect
            // throws; a missing connection or missing show-folder handler gives null instead of an
            // exception.
            var handler = GetConnection(null, MelveVoLinkServer(link), pwin, allowAddConnection)?.FindLinkHandler(PacServerSpecificValue.ShowFolderAction, fw);
            // The item id is unescaped before being URL-encoded, so an already percent-encoded id
            // such as "a%20b" becomes "a+b" instead of being encoded twice.
            return handler == null ? null : new ResolveLinkResult(PacServerSpecificValue.IDArgument + "=" + HttpUtility.UrlEncode(Uri.UnescapeDataString(link.Groups[4].Value)), handler, default(LinkFlags));
        }

        private ResolveLinkResult ResolvePacLink(IParentWindow pwin, string link, FileSystemViewModel fw, bool allowAddConnection)
        {
            // All five parts come from one parse; GetConnection tries the server URI before the
            // connection id.
            GetPartsFromPacLink(link, out string connectionId, out string serverUri, out string linkHandler, out LinkFlags linkflags, out string serverspecific);

            var connection = GetConnection(connectionId, serverUri, pwin, allowAddConnection);
            if (connection == null)
                return null;

            var handler = connection.FindLinkHandler(linkHandler, fw);
            // Unlike the other two forms, a connection lacking the named handler is an error here
            // rather than a null result.
            if (handler == null)
                throw new Exception(tr._(Loc.ConnectionKnowsNoHandler, linkHandler));

            return new ResolveLinkResult(serverspecific, handler, linkflags);
        }

        private ResolveLinkResult ResolveHtmlLink(IParentWindow pwin, string link, bool allowAddConnection, FileSystemViewModel fw)
        {
            // fileExtOrPath is the last path segment and id the query without its "?".
            GetPartsFromHtmlLink(link, out string serverUri, out string fileExtOrPath, out string id);

            var connection = GetConnection(null, serverUri, pwin, allowAddConnection);
            if (connection == null)
                return null;

            // A last segment equal to the semaphore plugin name routes to that plugin, whose
            // argument is the whole query; any other last segment is treated as a folder path for
            // the show-folder handler.
            if (fileExtOrPath == PacServerSpecificValue.SemaphorePlugin)
            {
                var action1 = connection.FindLinkHandler(PacServerSpecificValue.SemaphorePlugin, fw);
                if (action1 != null)
                {
                    // The link is parsed again here only to read its query; the leading "dms:"
                    // removal done in GetPartsFromHtmlLink is not repeated.
                    var uri = new Uri(link);
                    string serverspecific = null;
                    if (!string.IsNullOrEmpty(uri.Query))
                    {
                        serverspecific = uri.Query.Substring(1);
                    }
                    if (string.IsNullOrEmpty(serverspecific))
                    {
                        throw new Exception(tr._(Loc.EmtpyHandleNameLink));
                    }
                    return new ResolveLinkResult(serverspecific, action1, default(LinkFlags));
                }
            }
            else
            {
                var action2 = connection.FindLinkHandler(PacServerSpecificValue.ShowFolderAction, fw);
                if (action2 != null)
                {
                    // For example, last segment "docs" with query "?42" gives FolderPath followed
                    // by "docs 42"; without a query the space and id are left out.
                    var serverspecific = PacServerSpecificValue.FolderPath + fileExtOrPath;
                    if (!string.IsNullOrEmpty(id))
                    {
                        serverspecific += " " + id;
                    }
                    return new ResolveLinkResult(serverspecific, action2, default(LinkFlags));
                }
            }
            // A missing handler on either route gives null, which CheckLink reports as invalid.
            return null;
        }

        /// <summary>
        /// Looks the connection up by server URI (which also yields a container path), then by
        /// connection id, then, if allowed, adds one interactively; finally it connects when
        /// connect is true. Errors while looking up by URI are only logged, but a failed connect
        /// throws.
        /// </summary>
        private SystemConnection GetConnection(string connectionId, string serverUri, IParentWindow pwin, bool allowAddConnection, bool connect = true)
        {
            string containerPath = string.Empty;
            SystemConnection connection = null;

            Uri uri = null;

            if (!string.IsNullOrEmpty(serverUri))
            {
                try
                {
                    uri = new Uri(serverUri);
                    // containerPath is filled here and later decides between adding a cloud
                    // connection and adding a plain server.
                    connection = ConnectionManager.ConnectionForUri(uri, out containerPath);
                }
                catch (Exception e)
                {
                    // If the Uri constructor threw, uri stays null, which later forbids adding a
                    // connection; the lookup by id below still runs.
                    Logging.WriteException(e);
                }
            }

            if (connection == null)
            {
                // Also called when connectionId is null, as for the melvevo and dms forms.
                connection = ConnectionManager.ConnectionForConnectionId(connectionId);
            }

            if (connection == null)
            {
                // Adding needs a parsed URI, so a link without a usable server URI is only looked
                // up, never added.
                if (!allowAddConnection || uri == null)
                    return null;


                // A file URI opens a local pac file from its local path, a non-empty container
                // path adds a cloud connection, and anything else adds a server by URI; the latter
                // two also send a DMS window to the new connection. It assigns the captured
                // connection variable that the check after the call reads.
                void handler() {
                    if (uri.IsFile)
                    {
                        connection = MainActions.OpenPacFromFile(pwin, uri.LocalPath);
                        return;
                    }
                    else if (!string.IsNullOrEmpty(containerPath))
                    {
                        connection = MainActions.AddCloud(pwin, containerPath);
                        if (connection != null)
                        {
                            GotoPath gp = new GotoPath();
                            gp.Server = connection;
                            Singleton<WindowManager, WindowManager>.Instance.GetOrStartDMSWindow()?.GotoPath(gp);
                        }
                    }
                    else
                    {
                        connection = MainActions.AddServer(pwin, uri);
                        if (connection != null)
                        {
                            GotoPath gp = new GotoPath();
                            gp.Server = connection;
                            Singleton<WindowManager, WindowManager>.Instance.GetOrStartDMSWindow()?.GotoPath(gp);

                        }
                    }

                };

                var action = new Action(handler);

                // pwin must be non-null on this path, since only callers passing
                // allowAddConnection true get here; the add code is run through pwin when the call
                // comes from another thread.
                if (pwin.InvokeRequired)
                    pwin.Invoke(action);
                else
                    action();

                // An added connection that did not end up connected counts as none, so the connect
                // step below only acts on connections found by lookup.
                if (connection == null || !connection.Connected)
                    return null;
            }

            // With connect false, as from CheckLink, a disconnected connection is returned as is
            // and the caller checks Connected itself.
            if (!connection.Connected & connect)
            {
                if (!connection.Connect(false, false, false))
                {
                    // The connection's own failure text is preferred; a blank one falls back to
                    // the generic localized message.
                    var message = connection.LastConnectFailedMessage;
                    if (string.IsNullOrWhiteSpace(message))
                        throw new Exception(tr._(Loc.ConnectionFailed));
                    else
                        throw new Exception(tr._(Loc.ConnectionFailedWithCause, message));
                }
            }

            return connection;
        }

        /// <summary>
        /// The authority holds the connection id and an optional numeric flags value after its last
        /// colon. The path segments before the last make up the server URI, the last segment names
        /// the link handler, and the query is the server-specific argument.
        /// </summary>
        private void GetPartsFromPacLink(string link, out string connId, out string serverUri, out string linkHandler, out LinkFlags linkflags, out string serverspecific)
        {
            linkHandler = null;
            connId = serverUri = serverspecific = null;
            linkflags = default(LinkFlags);

            if (string.IsNullOrEmpty(link))
            {
                throw new Exception(tr._(Loc.ResolveLinkEmptyLink));
            }

            if (link.StartsWith("dms:", StringComparison.CurrentCultureIgnoreCase))
            {
                link = link.Substring(4);
            }

            Uri uri;

            try
            {
                uri = new Uri(link);
            }
            catch (Exception e)
            {
                Logging.WriteException(e);

                throw new Exception(tr._(Loc.DmsLinkInvalid, link), e);
            }

            string authority = uri.Authority;
            // Aufbrechen des Hosts um die Portnummer für die Linkflags zu extrahieren.
            if (!string.IsNullOrEmpty(authority))
            {
                // Example: authority "c1:5" gives connId "c1" and flags 5, "c1:" gives connId "c1"
                // with default flags, and an authority whose only colon is its first character is
                // kept whole as the id.
                int port_index = authority.LastIndexOf(':');
                if (port_index > 0)
                {
                    connId = authority.Substring(0, port_index);
                    int port;

                    if ((port_index < (authority.Length - 1)) && int.TryParse(authority.Substring(port_index + 1), out port))
                    {
                        // The number becomes a LinkFlags value, mirroring GeneratePacFileLink,
                        // which writes (int)flags after the connection id.
                        linkflags = linkflags | (LinkFlags)port;
                    }
                }
                else
                {
                    connId = authority;
                }
            }

            var segments = uri.Segments;

            // The handler name is the raw last segment and keeps a trailing "/" if the path ends
            // in one.
            linkHandler = segments.LastOrDefault();

            if (uri.Segments.Length > 1)
            {
                string path_string = string.Empty;
                // Example: path "/https/srv/app/ShowX" has segments "/", "https/", "srv/", "app/"
                // and "ShowX"; the empty root is skipped, the first part gets ":" and later ones a
                // leading "/", giving "https:/srv/app" with handler "ShowX". A path of only "/"
                // leaves serverUri null.
                for (int i = 0; i < segments.Length - 1; ++i) // letzter Eintrag ist der link
                {
                    string trimed_part = segments[i].TrimEnd('/');
                    if (!string.IsNullOrEmpty(trimed_part))
                    {
                        if (string.IsNullOrEmpty(path_string))
                        {
                            path_string += trimed_part + ":";
                        }
                        else
                        {
                            path_string += "/" + trimed_part;
                        }
                    }
                }
                serverUri = path_string;
            }

            // The query minus its "?" is passed on undecoded as the server-specific string.
            serverspecific = uri.Query ?? string.Empty;
            if (serverspecific.StartsWith("?"))
            {
                serverspecific = serverspecific.Substring(1);
            }
        }

        /// <summary>
        /// Unlike GetPartsFromPacLink this rejects every scheme but dms and paths with fewer than
        /// three segments: the root, at least one server part and the final entry.
        /// </summary>
        private void GetPartsFromHtmlLink(string link, out string serverUri, out string fileExtOrPath, out string id)
        {
            serverUri = null;
            fileExtOrPath = null;
            id = null;

            if (string.IsNullOrEmpty(link))
            {
                throw new Exception(tr._(Loc.ResolveLinkEmptyLink));
            }

            if (link.StartsWith("dms:", StringComparison.CurrentCultureIgnoreCase))
            {
                link = link.Substring(4);
            }

            Uri uri;

            try
            {
                uri = new Uri(link);
            }
            catch (Exception e)
            {
                Logging.WriteException(e);

                throw new Exception(tr._(Loc.DmsLinkInvalid, link), e);
            }

            if (!uri.Scheme.Equals("dms", StringComparison.InvariantCultureIgnoreCase))
            {
                throw new Exception(tr._(Loc.DmsLinkInvalidSchema, link));
            }

            if (uri.Segments.Length < 3)
            {
                throw new Exception(tr._(Loc.DmsLinkInvalid, link));
            }

            var segments = uri.Segments;
            bool isHub = false;
            string resultUri = string.Empty;

            // Hub: dms://hub/cloud/semaphoreId[/path][?id]
            //       0    1     2        3 - (len-1)  last
            if (uri.Authority.Equals("hub", StringComparison.CurrentCultureIgnoreCase)
                && new Regex(@"^cloud$").IsMatch(segments[1].TrimEnd('/')))
            {
                resultUri = "cloud:/";
                for (int i = 2; i < segments.Length - 1; i++)
                {
                    resultUri += "/" + segments[i].TrimEnd('/');
                }
                isHub = true;
            }

            // SemaphorePage: dms://authority/path/serversemaphore[?id]
            if (!isHub)
            {
                resultUri = segments[1].TrimEnd('/') + "@" + uri.Authority;
                for (int i = 2; i < segments.Length - 1; i++) // letzter Eintrag ist der link
                {
                    resultUri += "/" + segments[i].TrimEnd('/');
                }
            }

            // The built string must be a well-formed absolute URI, otherwise the link is rejected
            // as invalid.
            if (!Uri.IsWellFormedUriString(resultUri, UriKind.Absolute))
            {
                throw new Exception(tr._(Loc.DmsLinkInvalid, link));
            }

            serverUri = resultUri;
            // The last segment is taken raw and may still carry a trailing "/".
            fileExtOrPath = segments.Last();
            id = null;
            if (!string.IsNullOrEmpty(uri.Query))
            {
                id = uri.Query.Substring(1);
            }
        }

        private string GeneratePacFileLink(SystemConnection connection, string linkhandler, LinkFlags flags, bool withPrefix)
        {
            string result = withPrefix ? "dms:" : string.Empty;
            result += "//";
            result += connection.ConnectionId;
            if (flags != default(LinkFlags))
            {
                result += ":" + ((int)flags).ToString();
            }
            result += "/";

            var pathparts = new List<string>();


            // Cloud connections are identified by their client id under a fixed "cloud" part
            // instead of by their URI.
            if (connection.IsCloudConnection)
            {
                pathparts.Add("cloud");
                pathparts.Add(connection.ClientId);
            }
            else
            {
                var uri = new System.Uri(connection.Uri);
                if (!string.IsNullOrEmpty(uri.Scheme))
                {
                    pathparts.Add(uri.Scheme);
                }

                if (!string.IsNullOrEmpty(uri.Authority))
                {
                    pathparts.Add(uri.Authority);
                }

                pathparts.AddRange(uri.Segments.Select(a => a.TrimEnd('/')).Where(a => !string.IsNullOrEmpty(a)));
            }

            pathparts.Add(linkhandler);
            result += string.Join("/", pathparts);

            return result;
        }

        public string GetServerUriReplacement(SystemConnection connection)
        {
            var pathparts = new List<string>();

            if (connection.IsCloudConnection)
            {
                pathparts.Add("cloud");
                pathparts.Add(connection.ClientId);
            }
            else
            {
                var uri = new System.Uri(connection.Uri);
                if (!string.IsNullOrEmpty(uri.Scheme))
                {
                    pathparts.Add(uri.Scheme);
                }

                if (!string.IsNullOrEmpty(uri.Authority))
                {
                    pathparts.Add(uri.Authority);
                }

                pathparts.AddRange(uri.Segments.Select(a => a.TrimEnd('/')).Where(a => !string.IsNullOrEmpty(a)));
            }
            return string.Join("/", pathparts);
        }

        private string GenerateHtmlFileLink(SystemConnection connection, bool withPrefix)
        {
            string result = withPrefix ? "dms:" : string.Empty;
            result += "//";
            if (connection.IsCloudConnection)
            {
                result += connection.ClientId + "/";
            }
            else
            {
                var uri = new System.Uri(connection.Uri);
                result += uri.Authority + "/" + uri.Scheme;

                if (!string.IsNullOrEmpty(uri.AbsolutePath))
                {
                    if (!uri.AbsolutePath.StartsWith("/"))
                    {
                        result += "/";
                    }

                    result += uri.AbsolutePath;
                }
            }

            return result;
        }

        /// <summary>
        /// Without NEW_LINK_STYLE the older form gets "/id" and the raw version as query. With it,
        /// the file form targets the show-folder handler and carries id, version and read-only as
        /// URL-encoded key=value pairs joined by "&amp;". The Uri round trip at the end returns the
        /// escaped AbsoluteUri and throws for a string Uri cannot parse.
        /// </summary>
        public string GenerateDMSLink(SystemConnection connection, string id, string version, LinkFlags flag, bool readOnly, bool withPrefix)
        {
            string uriString = string.Empty;

            if (!Helper.HasPermission(connection.Configuration, DMSConnection.NEW_LINK_STYLE))
            {
                uriString = GenerateHtmlFileLink(connection, withPrefix);
                uriString += "/" + id;
                if (!string.IsNullOrEmpty(version))
                {
                    uriString += "?" + version;
                }
            }
            else
            {
                uriString = GeneratePacFileLink(connection, PacServerSpecificValue.ShowFolderAction, flag, withPrefix);
                var parameter = new List<string>();

                if (!string.IsNullOrEmpty(id))
                {
                    parameter.Add($"{HttpUtility.UrlEncode(PacServerSpecificValue.IDArgument)}={HttpUtility.UrlEncode(id)}");
                }

                if (!string.IsNullOrEmpty(version))
                {
                    parameter.Add($"{HttpUtility.UrlEncode(PacServerSpecificValue.Version)}={HttpUtility.UrlEncode(version)}");
                }

                if (readOnly)
                {
                    parameter.Add($"{HttpUtility.UrlEncode(PacServerSpecificValue.OpenRO)}={HttpUtility.UrlEncode(PacServerSpecificValue.OpenROValue)}");
                }

                if (parameter.Any())
                {
                    uriString += "?" + string.Join("&", parameter);
                }
            }

            var result = new Uri(uriString);
            return result.AbsoluteUri;
        }

        /// <summary>
        /// In the older form the addon name and query are joined as "addon/query", UTF-8 encoded
        /// and written as URL-safe base64 after "?"; handleName, flag and toBase64 are not used
        /// there. In the new form only the query is base64- or URL-encoded, depending on toBase64,
        /// and appended after the handler.
        /// </summary>
        public string GeneratePluginLink(SystemConnection connection, string addonName, string handleName, LinkFlags flag, string query, bool toBase64, bool withPrefix)
        {
            string uriString = string.Empty;

            if (!Helper.HasPermission(connection.Configuration, DMSConnection.NEW_LINK_STYLE))
            {
                query = UtilityFunctions.Base64ToUrlBase64(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(addonName + "/" + query)));
                uriString = GenerateHtmlFileLink(connection, withPrefix) + "/";

                if (!query.StartsWith("?"))
                {
                    query = "?" + query;
                }
                uriString += query;
            }
            else
            {
                if (toBase64)
                {
                    query = UtilityFunctions.Base64ToUrlBase64(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(query)));
                }
                else
                {
                    // UrlEncode also encodes a leading "?", so the check below then adds a fresh
                    // one.
                    query = System.Web.HttpUtility.UrlEncode(query);
                }

                if (!query.StartsWith("?"))
                {
                    query = "?" + query;
                }

                uriString = GeneratePacFileLink(connection, handleName, flag, withPrefix);
                uriString += query;

                // The new form is returned as built, without the Uri round trip applied to the
                // older form.
                return uriString;
            }

            var result = new Uri(uriString);
            return result.AbsoluteUri;
        }
    }
}
