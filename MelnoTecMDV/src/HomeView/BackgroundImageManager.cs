/*
 * Keeps per-connection menu backgrounds and highlight colours in the application settings, keyed
 * by connection URI string. Initialize drops stale entries and hooks connection events. A new
 * session or server configuration change then calls UpdateConnectionHighlight and
 * UpdateConnectionImage, which compare the server's "connection:color" and "connection:bgimage"
 * values with what is stored. A changed image hash is downloaded on the dispatcher into the config
 * folder. Settings edits are made under m_lockObj, and BackgroundChanged and HighlightChanged are
 * raised on the thread pool with a null sender.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using MelnoTec.Common;
using MelnoTec.DMS;
using TorroNix.Properties;
using System.Windows.Media;

namespace TorroNix.HomeView
{
    /// <summary>
    /// One downloaded image file in the config folder. It is shared by every connection URI in
    /// Uris, and Hash records the image hash that file was fetched for.
    /// </summary>
    [Serializable]
    public class BackgroundConfig
    {
        public List<string> Uris { get; set; } = new List<string>();
        public string Hash { get; set; }
        public string FileName { get; set; }
    }

    [Serializable]
    public class BackgroundConfigList : List<BackgroundConfig> { };

    /// <summary>
    /// Color holds an ARGB integer, but GetConnectionHighlight reads back only its low 24 bits.
    /// </summary>
    [Serializable]
    public class HighlightConfig
    {
        public string Uri { get; set; }
        public int Color { get; set; }
    }

    [Serializable]
    public class HighlightConfigList : List<HighlightConfig> { };

    class BackgroundImageManager
    {
        public const string ConnectionHighlightConfigName = "cfg_connection_highlight";

        /// <summary>
        /// Guards reads and writes of the two settings lists in the update, lookup and removal
        /// methods.
        /// </summary>
        static object m_lockObj = new object();
        /// <summary>
        /// Fallback image: a bare file name, or the absolute path of the custom MenuBackground once
        /// Initialize accepts it.
        /// </summary>
        static string m_systemImage = "default_background.png";

        /// <summary>
        /// Raised through ThreadPool.QueueUserWorkItem, so handlers run off the caller's thread and
        /// need to marshal before touching UI.
        /// </summary>
        static public event EventHandler<DataEventArgs<SystemConnection>> BackgroundChanged;
        static public event EventHandler<DataEventArgs<SystemConnection>> HighlightChanged;

        /// <summary>
        /// Runs without taking m_lockObj. It throws when a configured custom background is missing,
        /// before any stored data is pruned or any event is hooked.
        /// </summary>
        static public void Initialize()
        {
            if(!string.IsNullOrEmpty(Helper.MenuBackground))
            {
                var custom = Helper.MenuBackground;
                // A relative MenuBackground is resolved against the executable's directory.
                if(!Path.IsPathRooted(custom))
                    custom = UtilityFunctions.PathFileCombine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), custom);

                if(!File.Exists(custom))
                    throw new Exception(tr._("MenuBackground.DoesntExist", Helper.MenuBackground));

                m_systemImage = custom;
            }

            var doSave = false;
            if(Settings.Default.MenuBackgroundData != null)
            {
                // Iterates a ToArray snapshot so entries can be removed from the live list inside
                // the loop.
                foreach(var bnk in Settings.Default.MenuBackgroundData.ToArray())
                {
                    // An entry with no file name, or whose file is gone from the config folder, is
                    // dropped outright without its URIs being checked.
                    if(string.IsNullOrWhiteSpace(bnk.FileName) || !File.Exists(UtilityFunctions.PathFileCombine(Globals.ConfigFilePath, bnk.FileName)))
                    {
                        Settings.Default.MenuBackgroundData.Remove(bnk);
                        doSave = true;
                        continue;
                    }

                    foreach(var uri in bnk.Uris.ToArray())
                    {
                        string documentPath;

                        try
                        {
                            // A URI that maps to a known connection is kept. A bad URI string or a
                            // failed lookup throws into the empty catch and falls through to
                            // removal, the same as an unknown one.
                            if(ConnectionManager.ConnectionForUri(new Uri(uri), out documentPath) != null)
                                continue;
                        }
                        catch
                        {
                        }

                        doSave = true;
                        bnk.Uris.Remove(uri);
                    }

                    // Once no URI uses the image, its file is queued in Program.TempFiles and the
                    // entry is removed.
                    if(bnk.Uris.Count == 0)
                    {
                        doSave = true;
                        Program.TempFiles.Add(UtilityFunctions.PathFileCombine(Globals.ConfigFilePath, bnk.FileName));
                        Settings.Default.MenuBackgroundData.Remove(bnk);
                    }
                }
            }

            if(Settings.Default.ConnectionHighlightData != null)
            {
                foreach(var bnk in Settings.Default.ConnectionHighlightData.ToArray())
                {
                    try
                    {
                        if(ConnectionManager.ConnectionForUri(new Uri(bnk.Uri), out var _) != null)
                            continue;
                    }
                    catch
                    {
                    }

                    doSave = true;
                    Settings.Default.ConnectionHighlightData.Remove(bnk);
                }
            }

            // Settings are written only if something was pruned.
            if(doSave)
                Settings.Default.Save();

            SystemConnection.RootItemAdded += SystemConnectionRootItemAdded;
            SystemConnection.RootItemRemoved += SystemConnectionRootItemRemoved;

            // Only cloud and server connections existing at this point are hooked here; later ones
            // come through SystemConnectionRootItemAdded.
            foreach(var conn in ConnectionManager.GetCloudConnections().Concat(ConnectionManager.GetServers()))
            {
                conn.NewSession += ConnectionNewSession;
                conn.ServerConfigurationChanged += ConnectionServerConfigurationChanged;
            }
        }

        static void ConnectionServerConfigurationChanged(object sender, EventArgs e)
        {
            UpdateConnectionHighlight(sender as SystemConnection);
            UpdateConnectionImage(sender as SystemConnection);
        }

        static void ConnectionNewSession(object sender, EventArgs e)
        {
            UpdateConnectionHighlight(sender as SystemConnection);
            UpdateConnectionImage(sender as SystemConnection);
        }

        /// <summary>
        /// Unhooks the removed connection and deletes its URI from both lists. An image entry left
        /// with no URIs has its file queued for removal.
        /// </summary>
        static void SystemConnectionRootItemRemoved(object sender, DataEventArgs<SystemItems.BaseItem> e)
        {
            var conn = e.Data.Connection;
            conn.NewSession -= ConnectionNewSession;
            conn.ServerConfigurationChanged -= ConnectionServerConfigurationChanged;

            lock(m_lockObj)
            {
                bool doSave = false;

                if(Settings.Default.MenuBackgroundData != null)
                {
                    foreach(var bnk in Settings.Default.MenuBackgroundData.ToArray())
                    {
                        if((bnk.Uris?.Any(v => v == conn.ConnectionUri.ToString())).GetValueOrDefault())
                        {
                            doSave = true;
                            bnk.Uris.Remove(conn.ConnectionUri.ToString());
                            if(bnk.Uris.Count == 0)
                            {
                                Program.TempFiles.Add(UtilityFunctions.PathFileCombine(Globals.ConfigFilePath, bnk.FileName));
                                Settings.Default.MenuBackgroundData.Remove(bnk);
                            }
                        }
                    }
                }

                if(Settings.Default.ConnectionHighlightData != null)
                {
                    foreach(var bnk in Settings.Default.ConnectionHighlightData.ToArray())
                    {
                        if(bnk.Uri == conn.ConnectionUri.ToString())
                        {
                            doSave = true;
                            Settings.Default.ConnectionHighlightData.Remove(bnk);
                        }
                    }
                }

                if(doSave)
                    Settings.Default.Save();
            }
        }

        /// <summary>
        /// Hooks only NewSession, and only for cloud or server connections.
        /// </summary>
        static void SystemConnectionRootItemAdded(object sender, DataEventArgs<SystemItems.BaseItem> e)
        {
            if(e.Data.Connection.IsCloudConnection || e.Data.Connection.IsServerConnection)
                e.Data.Connection.NewSession += ConnectionNewSession;
        }

        /// <summary>
        /// Returns the full path of the first entry listing this connection's URI, or null when
        /// there is none; DefaultBackgroundImage falls back to BackgroundImage on null.
        /// </summary>
        static public string GetConnectionImage(SystemConnection conn)
        {
            lock(m_lockObj)
            {
                if(Settings.Default.MenuBackgroundData != null)
                {
                    foreach(var bnk in Settings.Default.MenuBackgroundData)
                    {
                        if((bnk.Uris?.Any(v => v == conn.ConnectionUri.ToString())).GetValueOrDefault())
                            return UtilityFunctions.PathFileCombine(Globals.ConfigFilePath, bnk.FileName);
                    }
                }
            }

            return null;
        }

        static public System.Windows.Media.Color? GetConnectionHighlight(SystemConnection conn)
        {
            lock(m_lockObj)
            {
                if(Settings.Default.ConnectionHighlightData != null)
                {
                    var highlight = Settings.Default.ConnectionHighlightData.FirstOrDefault(a => a.Uri == conn.ConnectionUri.ToString());
                    if(highlight != null)
                        return System.Windows.Media.Color.FromArgb(255, (byte)((highlight.Color >> 16) & 255), (byte)((highlight.Color >> 8) & 255), (byte)(highlight.Color & 255));
                }
            }

            return null;
        }

        /// <summary>
        /// Does nothing while disconnected. Otherwise it reconciles the stored entry with the
        /// server's colour value and always raises HighlightChanged, even when nothing was saved.
        /// </summary>
        static public void UpdateConnectionHighlight(SystemConnection conn)
        {
            if(!conn.Connected)
                return;

            lock(m_lockObj)
            {
                if(!conn.ContentConnection.Configuration.Configuration.TryGetValue("connection:color", out var hash))
                    hash = null;
                // A blank value counts as no colour, which removes any stored highlight below.
                if(string.IsNullOrWhiteSpace(hash))
                    hash = null;

                int? color = null;
                try
                {
                    // Uses HTML colour syntax through ColorTranslator; a value that fails to parse
                    // is swallowed and also treated as no colour.
                    if(!string.IsNullOrWhiteSpace(hash))
                        color = System.Drawing.ColorTranslator.FromHtml(hash).ToArgb();
                }
                catch
                {
                }

                bool doSave = false;

                // Three cases: remove the entry when the colour is gone, overwrite it when the
                // value differs, or add a new entry when none existed, creating the list if it is
                // null.
                var old = Settings.Default.ConnectionHighlightData?.FirstOrDefault(a => a.Uri == conn.ConnectionUri.ToString());
                if(old != null)
                {
                    if(!color.HasValue)
                    {
                        doSave = true;
                        Settings.Default.ConnectionHighlightData.Remove(old);
                    }
                    else if(color.Value != old.Color)
                    {
                        old.Color = color.Value;
                        doSave = true;
                    }
                }
                else if(color.HasValue)
                {
                    old = new HighlightConfig();
                    old.Uri = conn.ConnectionUri.ToString();
                    old.Color = color.Value;

                    if(Settings.Default.ConnectionHighlightData == null)
                        Settings.Default.ConnectionHighlightData = new HighlightConfigList();

                    Settings.Default.ConnectionHighlightData.Add(old);
                    doSave = true;
                }

                if(doSave)
                    Settings.Default.Save();

                ThreadPool.QueueUserWorkItem(a => HighlightChanged?.Invoke(null, new DataEventArgs<SystemConnection>(conn)));
            }
        }

        /// <summary>
        /// Does nothing while disconnected. It detaches this URI from any entry whose hash differs
        /// from the server's "connection:bgimage". If an entry already matches, it stops with no
        /// event; otherwise it raises BackgroundChanged or schedules a download.
        /// </summary>
        static public void UpdateConnectionImage(SystemConnection conn)
        {
            if(!conn.Connected)
                return;

            lock(m_lockObj)
            {
                if(!conn.ContentConnection.Configuration.Configuration.TryGetValue("connection:bgimage", out var hash))
                    hash = null;

                bool doSave = false;

                if(Settings.Default.MenuBackgroundData != null)
                {
                    bool same = false;
                    foreach(var bnk in Settings.Default.MenuBackgroundData.ToArray())
                    {
                        if((bnk.Uris?.Any(v => v == conn.ConnectionUri.ToString())).GetValueOrDefault())
                        {
                            // A hash mismatch includes the server no longer publishing a hash
                            // (null), which detaches the stale image.
                            if(bnk.Hash != hash)
                            {
                                doSave = true;
                                bnk.Uris.Remove(conn.ConnectionUri.ToString());
                                if(bnk.Uris.Count == 0)
                                {
                                    Program.TempFiles.Add(UtilityFunctions.PathFileCombine(Globals.ConfigFilePath, bnk.FileName));
                                    Settings.Default.MenuBackgroundData.Remove(bnk);
                                }
                            }
                            else
                            {
                                same = true;
                            }
                        }
                    }

                    if(doSave)
                        Settings.Default.Save();

                    // An entry already holds the current hash, so nothing is downloaded and no
                    // event is raised.
                    if(same)
                        return;
                }

                // No image on the server: the event fires only if a stale entry was actually
                // detached above.
                if(string.IsNullOrWhiteSpace(hash))
                {
                    if(doSave)
                        ThreadPool.QueueUserWorkItem(a => BackgroundChanged?.Invoke(null, new DataEventArgs<SystemConnection>(conn)));
                    return;
                }

                // The download is queued asynchronously, so the lock is released before
                // UpdateBackgroundImage runs.
                MainActions.Dispatcher.BeginInvoke(new System.Action(() =>
                { 
                    UpdateBackgroundImage(conn, hash);
                }));
            }
        }

        /// <summary>
        /// Downloads outside m_lockObj and re-takes it only to record the result. A failed download
        /// leaves the settings untouched.
        /// </summary>
        static void UpdateBackgroundImage(SystemConnection conn, string hash)
        {

            // Stores the hash after SaveUserFilename, and that value is also written into the new
            // entry's Hash.
            hash = UtilityFunctions.SaveUserFilename(hash);

            var filename = "menubackground_" + hash + ".png";
            int i = 1;
            // Picks a file name not yet in the config folder: if menubackground_h.png exists it
            // tries menubackground_h_2.png, then _3, and so on.
            while(File.Exists(UtilityFunctions.PathFileCombine(Globals.ConfigFilePath, filename)))
            {
                i++;
                filename = "menubackground_" + hash + "_" + i.ToString() + ".png";
            }


            // Checked again here because this runs later on the dispatcher, and the connection may
            // have dropped by then.
            if(!conn.Connected)
                return;

            try
            {
                var stream = File.OpenWrite(UtilityFunctions.PathFileCombine(Globals.ConfigFilePath, filename));

                try
                {
                    // The hash string is decoded from hex into the bytes that identify the file on
                    // the server.
                    conn.ContentConnection.DownloadToStream(Singleton<DummyProgressStatus>.Instance, "/download/dmsgui/", null, stream, UtilityFunctions.FromHexString(hash), false);
                }
                finally
                {
                    stream.Dispose();
                }
            }
            catch(Exception ex)
            {
                // Removes the partly written file; a failure to delete it is ignored, and the
                // exception is logged.
                try
                {
                    File.Delete(UtilityFunctions.PathFileCombine(Globals.ConfigFilePath, filename));
                }
                catch
                {
                }

                Logging.WriteException(ex);
                return;
            }

            lock(m_lockObj)
            {
                if(Settings.Default.MenuBackgroundData == null)
                    Settings.Default.MenuBackgroundData = new BackgroundConfigList();

                // Detaches this URI from every existing entry before adding the new one, so each
                // URI ends up in a single entry.
                foreach(var bnk in Settings.Default.MenuBackgroundData.ToArray())
                {
                    if((bnk.Uris?.Any(v => v == conn.ConnectionUri.ToString())).GetValueOrDefault())
                    {
                        bnk.Uris.Remove(conn.ConnectionUri.ToString());
                        if(bnk.Uris.Count == 0)
                        {
                            Program.TempFiles.Add(UtilityFunctions.PathFileCombine(Globals.ConfigFilePath, bnk.FileName));
                            Settings.Default.MenuBackgroundData.Remove(bnk);
                        }
                    }
                }

                var config = new BackgroundConfig();
                config.FileName = filename;
                config.Hash = hash;
                config.Uris.Add(conn.ConnectionUri.ToString());
                Settings.Default.MenuBackgroundData.Add(config);

                Settings.Default.Save();
            }

            ThreadPool.QueueUserWorkItem(a => BackgroundChanged?.Invoke(null, new DataEventArgs<SystemConnection>(conn)));
        }

        static public string DefaultBackgroundImage
        {
            get
            {
                // Uses the image of the first cloud or server connection that
                // IsGlobalSettingsConnection accepts, and otherwise the system image.
                var conn = ConnectionManager.GetCloudConnections().Concat(ConnectionManager.GetServers()).FirstOrDefault(a => ConnectionManager.IsGlobalSettingsConnection(a));
                if(conn != null)
                    return GetConnectionImage(conn) ?? BackgroundImage;
                return BackgroundImage;
            }
        }

        static public string BackgroundImage
        {
            get { return m_systemImage; }
        }
    }
}
