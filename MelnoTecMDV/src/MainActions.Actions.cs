using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.Connection;
using TorroNix.Models;
using TorroNix.SystemItems;
using TorroNix.Views;

namespace TorroNix
{
    internal static partial class MainActions
    {
        #region Connections

        /// <summary>
        /// Adds a server: with an address, under the address's host as name; without one, the user
        /// names it in a dialog. Gives the new connection (connected when the login worked) or null.
        /// </summary>
        public static SystemConnection AddServer(IParentWindow pwin, Uri serverUri = null)
        {
            if (serverUri != null)
            {
                var name = serverUri.Host;
                for (int i = 2; !ConnectionManager.ValidServerName(name); i++)
                    name = serverUri.Host + " (" + i + ")";
                var conn = AddServer(pwin, name, serverUri.ToString());
                conn?.Connect(pwin, false, false, false);
                return conn;
            }
            var dlg = new NewServerDialog(new NewServerModel(() => pwin));
            return pwin.HostDialog(dlg) == true ? dlg.Connection : null;
        }

        /// <summary>Adds a server of the name at the address (a bare host is reached over https).</summary>
        public static SystemConnection AddServer(IParentWindow pwin, string name, string host)
        {
            if (!ConnectionManager.ValidServerName(name))
            {
                Message.ErrorBox(pwin, tr._("A server named '{0}' exists already.", name));
                return null;
            }
            string uri = host?.Trim();
            if (string.IsNullOrEmpty(uri))
                return null;
            if (!ConnectionManager.ValidServerUri(uri))
                uri = "https://" + uri;
            if (!ConnectionManager.ValidServerUri(uri))
            {
                Message.ErrorBox(pwin, tr._("'{0}' is not a valid server address.", host));
                return null;
            }
            return ConnectionManager.AddServer(new ServerConnection(name, uri, Helper.AppId, null, Helper.GetLanguageSettings(), null));
        }

        /// <summary>Adds a cloud connection: the user gives the client id (preset from a link's container path) and logs in.</summary>
        public static SystemConnection AddCloud(IParentWindow pwin, string containerPath = null)
        {
            var model = new CloudCredentialModel(() => pwin);
            if (!string.IsNullOrEmpty(containerPath))
                model.ClientId = containerPath.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
            var dlg = new CloudCredentialDialog(model);
            return pwin.HostDialog(dlg) == true ? dlg.Connection : null;
        }

        /// <summary>
        /// Logs in to the cloud of the client id with the user's name and password; a cloud not known
        /// yet is kept once the login worked. Null when the login failed.
        /// </summary>
        public static SystemConnection AddCloud(IParentWindow pwin, string clientId, string userName, string password)
        {
            var cloud = new CloudConnection(clientId, clientId, Helper.AppId, Helper.RedirectorDict, null, Helper.GetLanguageSettings());
            var conn = ConnectionManager.GetCloudConnection(cloud, out bool isNew);
            if (conn.Connected)
                return conn;
            bool byAutoConnect = false;
            bool? result;
            try
            {
                result = new LoginHelper(conn.ContentConnection, LoginHandling.GetSimpleLoginHandler(pwin, conn.ContentConnection, userName, password)).PerformLogin(ref byAutoConnect);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                Message.ErrorBox(pwin, tr._("Error while adding cloud.\nError message:\n{0}", ex.Unwrap().Message));
                result = false;
            }
            if (result != true)
            {
                if (isNew)
                    conn.Dispose();
                return null;
            }
            if (isNew)
                ConnectionManager.AddCloudConnection(conn, cloud);
            ConnectionManager.UpdateConnection(conn);
            return conn;
        }

        /// <summary>Closes the connection's session after asking the user; false when it stays connected.</summary>
        public static bool DisconnectConnection(IParentWindow pwin, SystemConnection connection)
        {
            if (connection == null || !connection.Connected)
                return true;
            return connection.UIDisconnect(pwin, tr._("Disconnect"), tr._("Disconnect from '{0}'?", connection.Name), false);
        }

        #endregion

        #region PAC files

        private const string PacFilter = "MelveVo archive (*.dmsx)|*.dmsx|All files (*.*)|*.*";

        /// <summary>Creates a new archive file where the user chooses and opens it.</summary>
        public static SystemConnection CreatePacFile(IParentWindow pwin)
        {
            string file;
            using (var dialog = new SaveFileDialog { Filter = PacFilter, DefaultExt = "dmsx", AddExtension = true, OverwritePrompt = true })
            {
                if (dialog.ShowDialog(pwin) != DialogResult.OK)
                    return null;
                file = dialog.FileName;
            }
            using (var pac = new PACConnection(Helper.AppId))
            {
                pac.Name = Path.GetFileNameWithoutExtension(file);
                pac.PacFile.SaveTo(Singleton<DummyProgressStatus>.Instance, file);
            }
            return OpenPacFromFile(pwin, file);
        }

        /// <summary>Opens an archive file the user chooses.</summary>
        public static SystemConnection OpenPacFile(IParentWindow pwin)
        {
            using (var dialog = new OpenFileDialog { Filter = PacFilter, CheckFileExists = true })
            {
                if (dialog.ShowDialog(pwin) != DialogResult.OK)
                    return null;
                return OpenPacFromFile(pwin, dialog.FileName);
            }
        }

        /// <summary>The archive file's connection (added when not known yet), connected.</summary>
        public static SystemConnection OpenPacFromFile(IParentWindow pwin, string path)
        {
            var full = Path.GetFullPath(path);
            var conn = ConnectionManager.GetPACS().FirstOrDefault(a => string.Equals((a.ContentConnection as PACConnection)?.Filename, full, StringComparison.OrdinalIgnoreCase))
                ?? ConnectionManager.AddPAC(new PACConnection(full, Path.GetFileNameWithoutExtension(full), Helper.AppId));
            if (!conn.Connected)
                conn.Connect(pwin, false, false, false);
            return conn;
        }

        /// <summary>The link that opens an archive file (file:// link).</summary>
        public static string FilenameToPACLink(string filename) => new Uri(Path.GetFullPath(filename)).AbsoluteUri;

        #endregion

        #region Links

        /// <summary>The item's DMS link (with the "dms:" prefix when asked); a version's link names its version.</summary>
        public static string ToMelveVoURL(BaseItem item, bool withPrefix)
        {
            if (item == null)
                return null;
            var action = item as IActionItem;
            string version = action?.IsVersion == true ? action.Version?.ToString() : null;
            string id = action?.FileId ?? item.Id;
            return LinkHelper.Instance.GenerateDMSLink(item.Connection, id, version, LinkFlags.None, false, withPrefix);
        }

        /// <summary>
        /// The items' links as text, one per line (html: as anchors; forOutlook: in angle brackets, which
        /// Outlook keeps clickable; withNames: the item's name before its link).
        /// </summary>
        public static string CreateLinks(IEnumerable<BaseItem> items, bool html, bool forOutlook, bool withNames)
        {
            var lines = new List<string>();
            foreach (var item in items ?? Enumerable.Empty<BaseItem>())
            {
                var link = ToMelveVoURL(item, true);
                if (link == null)
                    continue;
                if (html)
                    lines.Add($"<a href=\"{link}\">{System.Net.WebUtility.HtmlEncode(withNames ? item.Name : link)}</a><br/>");
                else
                    lines.Add((withNames ? item.Name + ": " : string.Empty) + (forOutlook ? "<" + link + ">" : link));
            }
            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>Puts the items' links on the clipboard (text, and HTML with the names as anchors).</summary>
        public static void CopyLinks(IEnumerable<BaseItem> items)
        {
            var list = items?.ToList() ?? new List<BaseItem>();
            var data = new System.Windows.DataObject();
            data.SetText(CreateLinks(list, false, false, list.Count > 1));
            data.SetData(System.Windows.DataFormats.Html, HtmlClipboardFormat(CreateLinks(list, true, false, true)));
            SafeClipboard.SetDataObject(data);
        }

        /// <summary>The clipboard's HTML format: the header with the offsets, then the fragment.</summary>
        private static string HtmlClipboardFormat(string fragment)
        {
            const string header = "Version:0.9\r\nStartHTML:{0:D10}\r\nEndHTML:{1:D10}\r\nStartFragment:{2:D10}\r\nEndFragment:{3:D10}\r\n";
            const string start = "<html><body><!--StartFragment-->", end = "<!--EndFragment--></body></html>";
            int headerLength = string.Format(header, 0, 0, 0, 0).Length;
            int startHtml = headerLength, startFragment = startHtml + System.Text.Encoding.UTF8.GetByteCount(start);
            int endFragment = startFragment + System.Text.Encoding.UTF8.GetByteCount(fragment), endHtml = endFragment + System.Text.Encoding.UTF8.GetByteCount(end);
            return string.Format(header, startHtml, endHtml, startFragment, endFragment) + start + fragment + end;
        }

        #endregion

        #region Help, about, log files

        /// <summary>Opens the help (the program folder's MelveVo Help.chm).</summary>
        public static void ActionOpenDocumentation(IParentWindow pwin)
        {
            var file = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath) ?? string.Empty, "MelveVo Help.chm");
            if (!File.Exists(file))
                Program.ExtractDocumentation();
            Process.Start(file);
        }

        public static void VisitWebsite(IParentWindow pwin, string url)
        {
            try
            {
                Process.Start(url);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                Message.ErrorBox(pwin, tr._("The website {0} could not be opened: {1}", url, ex.Unwrap().Message));
            }
        }

        public static void GotoWebPresence(IParentWindow pwin, ToolbarActionHelper.WebPresence presence)
        {
            if (presence?.Url != null)
                VisitWebsite(pwin, presence.Url);
        }

        public static void ShowAboutBox(IParentWindow pwin)
        {
            pwin.HostDialog(new AboutBox { DataContext = new AboutBoxModel() });
        }

        /// <summary>Lets the user choose log files and mails them.</summary>
        public static void SendLogFiles(IParentWindow pwin)
        {
            var directory = Helper.LogDirectory;
            if (string.IsNullOrEmpty(directory) || !Directory.Exists(directory))
            {
                Message.ErrorBox(pwin, tr._("There are no log files."));
                return;
            }
            pwin.HostDialog(new SendLogfilesDialog { DataContext = new SendLogfilesModel(pwin, directory) });
        }

        #endregion
    }
}
