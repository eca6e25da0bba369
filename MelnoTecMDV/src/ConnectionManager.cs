/*
 * Keeps process-wide registries of DMS connections in three static dictionaries, for clouds,
 * servers and PAC archives, each mapping a SystemConnection to the config object persisted for it.
 * Entries come from "Cloud…" and "Server…" sections of an ini file beside the executable
 * (read-only), from user settings (editable), and from multicast DNS answers that add servers
 * marked as temporary. InitConnections must run first: it loads the saved connection-id maps,
 * fills the dictionaries, starts discovery and chooses the global-settings connection. Most other
 * methods index the dictionaries directly and assume they are non-null. Edits are persisted by
 * rebuilding the settings lists from the dictionaries and saving.
 */
using TorroNix.Properties;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.SME.GUI;
using Makaretu.Dns;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using MelnoTec.Common;
using System.Threading.Tasks;
using MelnoTec.DMS.PAC;
using PacFavorite = TorroNix.Properties.PacFavorite;

namespace TorroNix
{
	internal partial class ConnectionManager
	{
		/// <summary>
		/// All state is static, so an instance carries nothing.
		/// </summary>
		public ConnectionManager()
		{
		}
		/// <summary>
		/// Stellt statische DMS-Verbindungen in einer Liste zur Verfügung
		/// </summary>
		public static void InitConnections()
		{
			// The API is initialised before any of the loaders below construct connection objects.
			DMSConnection.InitializeAPI(Properties.Settings.Default.ManagerApp);
			// Missing settings become empty dictionaries, so HasConnectionId,
			// ConnectionForConnectionId and ProcessAnswer can call Any on them without null
			// checks.
			serverConnectionIds  = Properties.Settings.Default.ServerConnectionIds    ?? new StringDict();
			cloudConnectionIds   = Properties.Settings.Default.CloudConnectionIds     ?? new StringDict();
			// Clouds and servers are loaded before discovery starts, because InitServerDiscovery
			// reads servers.Count and ProcessAnswer indexes servers.
			GetCloudConnections();
			GetServers();
			GetPACS();
			InitServerDiscovery();
			// Runs last because it selects among the loaded servers and clouds.
			InitGlobalSettingsConnection();
		}
		/// <summary>
		/// A null dictionary means "not loaded yet"; GetCloudConnections, GetServers and GetPACS
		/// fill them lazily, and ResetConnections sets them back to null.
		/// </summary>
		private static Dictionary< SystemConnection, CloudConfig>   clouds           = null;
		private static Dictionary< SystemConnection, ServerConfig>  servers          = null;
		private static Dictionary< SystemConnection, PacFavorite >  pacs             = null;
		/// <summary>
		/// Pairs of server Uri and connection id. UpdateConnection records ids here for read-only
		/// ini connections, whose config objects are never saved.
		/// </summary>
		private static StringDict                                   serverConnectionIds              = null;
		/// <summary>
		/// Same as serverConnectionIds, but keyed by cloud ClientId.
		/// </summary>
		private static StringDict                                   cloudConnectionIds               = null;
		/// <summary>
		/// Guards the lazy loading of clouds and servers, and the handling of discovery answers
		/// that arrive on other threads.
		/// </summary>
		private static object                                       lockConnection       = new object();
		private static MulticastService                             discovery            = null;
		private static readonly DomainName                          discoveryDomain      = new DomainName(DiscoveryProperty.Domain);
		/// <summary>
		/// Null until first read through IsLicensedMachine; only UpdateLicenseState recomputes it.
		/// </summary>
		private static bool?                                        licenseState         = null;
		private static short?                                       licenseCount         = null;
		/// <summary>
		/// Cached URI string of the connection used for global settings, read from the roaming ini
		/// on first use.
		/// </summary>
		private static string                                       updateConnection     = null;
		/// <summary>
		/// Set to false only when the chosen global-settings connection comes from the ini in the
		/// "used" state.
		/// </summary>
		internal static bool                                        GlobalSettingsConnectionIsEditable = true;
		/// <summary>
		/// Completed by the first processed discovery message; InitServerDiscovery waits on it when
		/// no server is configured.
		/// </summary>
		private static TaskCompletionSource<bool>                   discoveryTaskWait    = new TaskCompletionSource<bool>();

		/// <summary>
		/// Loads on first call under the lock, then returns a snapshot array of the keys, so
		/// callers can iterate while the dictionary changes.
		/// </summary>
		public static IEnumerable< SystemConnection> GetCloudConnections()
		{
			lock(lockConnection) {
				if(clouds == null) {
					clouds                                = new Dictionary< SystemConnection, CloudConfig>();
					// The ini sits beside the executable and shares its name, e.g. C:\App\Tool.exe
					// gives C:\App\Tool.ini.
					IniConfig iniConfig                   = new IniConfig( Path.GetDirectoryName(Application.ExecutablePath) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(Application.ExecutablePath) + ".ini");

					foreach(IniConfig.ConfigSection section in iniConfig.Sections) {
						// Matches section names such as "Cloud1" or "cloudMain", ignoring case.
						if(section.Name.StartsWith("Cloud", StringComparison.CurrentCultureIgnoreCase)) {
							// A section lacking Name or ClientId is skipped silently.
							if(!string.IsNullOrEmpty(section["Name"].Value) && !string.IsNullOrEmpty(section["ClientId"].Value)) {
								LanguageSettings              lang                   = Helper.GetLanguageSettings();
								CloudConnection               newConn                = new CloudConnection(section["Name"].Value, section["ClientId"].Value, Helper.AppId, Helper.RedirectorDict, null, lang );
								SystemConnection              systemConn             = new SystemConnection( newConn );
								// Read-only connections are neither removed by RemoveConnection
								// nor have their config rewritten by UpdateConnection.
								systemConn.ReadOnly                                  = true;
								newConn.LocalLogin                                   = true;
								if(section.HasValue("AutoConnect")) {
									systemConn.AutoConnect                 = section["AutoConnect"].Value.ToBool();
								}
								if(section.HasValue("ShowNotifications")) {
									systemConn.ShowNotifications           = section["ShowNotifications"].Value.ToBool();
								}
								if(section.HasValue("DoPhoneLookup")) {
									systemConn.DoPhoneLookup               = section["DoPhoneLookup"].Value.ToBool();
								}
                                if (section.HasValue("DoPhoneLookup"))
                                {
                                    systemConn.DoPhoneLookup = section["DoPhoneLookup"].Value.ToBool();
                                }
								// The ids are separated by ";", trimmed, with empty pieces
								// dropped: "a; b;;c" gives ["a","b","c"].
								List< string>                 connectionIds          = new List< string>();
								if(section.HasValue("ConnectionIds")) {
									connectionIds                        = section["ConnectionIds"].Value.Split( new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries).Select( x => x.Trim() ).ToList();
								}

								if(section.HasValue("GlobalSettingsState"))
								{
									// Values outside 0..2 fall back to
									// IniCandidateForGlobalSettings, e.g. "5" gives that default
									// while "1" is cast to enum value 1. Text that is not a number
									// makes Convert.ToInt32 throw.
									int gs = Convert.ToInt32(section["GlobalSettingsState"].Value);

									// must be between 0 and 2
									if (gs < 0 || gs > 2)
										systemConn.GlobalSettingsState = GlobalSettingsState.IniCandidateForGlobalSettings;
									else
										systemConn.GlobalSettingsState = (GlobalSettingsState)gs;
								}
								else
								{
									systemConn.GlobalSettingsState = GlobalSettingsState.IniCandidateForGlobalSettings;
								}

								systemConn.RegisterRoot();
								clouds[systemConn]            = new CloudConfig() { ConnectionIds = connectionIds, };
							}
						}
					}
					// User-defined clouds are editable, and they keep the settings object itself
					// as config, so UpdateConnection edits it in place.
					if(Helper.CustomCloudAllowed && Settings.Default.Clouds != null) {
						foreach(CloudConfig cloud in Settings.Default.Clouds) {
							if(!string.IsNullOrEmpty(cloud.Name) && !string.IsNullOrEmpty(cloud.ClientId)) {
								LanguageSettings              lang                   = Helper.GetLanguageSettings();
								CloudConnection               newConn                = new CloudConnection(cloud.Name, cloud.ClientId, Helper.AppId, Helper.RedirectorDict, null, lang);
								SystemConnection              systemConn             = new SystemConnection( newConn );
								systemConn.AutoConnect                               = cloud.AutoConnect;
								systemConn.ShowNotifications                         = cloud.ShowNotifications;
								systemConn.DoPhoneLookup                             = cloud.DoPhoneLookup;
								systemConn.ReadOnly                                  = false;
								newConn.LocalLogin                                   = true;
								systemConn.RegisterRoot();
								clouds[systemConn]            = cloud;
							}
						}
					}
				}
				return clouds.Keys.ToArray();
			}
		}

		/// <summary>
		/// Drops the cached dictionaries and reloads settings, so the next Get* call rebuilds from
		/// ini and settings. The connection-id maps and the discovery service stay as they are.
		/// </summary>
		public static void ResetConnections()
		{
			servers                       = null;
			pacs                          = null;
			clouds                        = null;
			Properties.Settings.Default.Reload();
		}

		/// <summary>
		/// Same lazy, locked pattern as GetCloudConnections, but for server connections.
		/// </summary>
		public static IEnumerable< SystemConnection> GetServers()
		{
			lock(lockConnection) {
				if(servers == null) {
					servers                               = new Dictionary< SystemConnection, ServerConfig>();
					IniConfig iniConfig                   = new IniConfig( Path.GetDirectoryName(Application.ExecutablePath) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(Application.ExecutablePath) + ".ini");

					foreach(IniConfig.ConfigSection section in iniConfig.Sections) {
						// A server section needs a name starting with "Server", a Name, and an
						// absolute, well-formed Uri; otherwise it is skipped.
						if(section.Name.StartsWith("Server", StringComparison.CurrentCultureIgnoreCase) && !string.IsNullOrEmpty(section["Name"].Value) && !string.IsNullOrEmpty(section["Uri"].Value) && Uri.IsWellFormedUriString(section[ @"Uri" ].Value, System.UriKind.Absolute)) {
							LanguageSettings              lang                   = Helper.GetLanguageSettings();
							ServerConnection              newConn                = new ServerConnection(section["Name"].Value, section["Uri"].Value, Helper.AppId, null, lang, null);
							SystemConnection              systemConn             = new SystemConnection( newConn );
							systemConn.ReadOnly                                  = true;
							// LocalLogin is configurable from the ini only; user-defined servers
							// keep the connection's default.
							if(section.HasValue("LocalLogin")) {
								newConn.LocalLogin                     = section["LocalLogin"].Value.ToBool();
							}

							// support multiple uri's
							if(section.HasValue("UriAliases")) {
								foreach(var uri in section["UriAliases"].Value.Split( new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries ))
									if(Uri.IsWellFormedUriString(uri, System.UriKind.Absolute))
										systemConn.UriAliases.Add(uri);
							}
							if(section.HasValue("AutoConnect")) {
								systemConn.AutoConnect                 = section["AutoConnect"].Value.ToBool();
							}

							List< string>                 connectionIds          = new List< string>();
							if(section.HasValue("ConnectionIds")) {
								connectionIds                        = section["ConnectionIds"].Value.Split( new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries).Select(a => a.Trim()).ToList();
							}
                            if (section.HasValue("ShowNotifications")) {
								systemConn.ShowNotifications           = section["ShowNotifications"].Value.ToBool();
							}
                            if (section.HasValue("DoPhoneLookup")) {
								systemConn.DoPhoneLookup               = section["DoPhoneLookup"].Value.ToBool();
							}
							if (section.HasValue("GlobalSettingsState"))
							{
								int gs = Convert.ToInt32(section["GlobalSettingsState"].Value);

								// must be between 0 and 2
								if (gs < 0 || gs > 2)
									systemConn.GlobalSettingsState = GlobalSettingsState.IniCandidateForGlobalSettings;
								else
									systemConn.GlobalSettingsState = (GlobalSettingsState)gs;
							}
							else
							{
								systemConn.GlobalSettingsState = GlobalSettingsState.IniCandidateForGlobalSettings;
							}
							systemConn.RegisterRoot();
							servers[systemConn]           = new ServerConfig() { ConnectionIds = connectionIds, };
						}
					}
					// User-defined servers load only when custom servers are allowed, and they
					// keep the settings object as config.
					if(Settings.Default.Servers != null && Helper.CustomServersAllowed) {
						foreach(ServerConfig server in Settings.Default.Servers) {
							if(!string.IsNullOrEmpty(server.Name) && !string.IsNullOrEmpty(server.Uri) && Uri.IsWellFormedUriString(server.Uri, System.UriKind.Absolute)) {
								LanguageSettings              lang                   = Helper.GetLanguageSettings();
								SystemConnection              systemConn             = new SystemConnection( new ServerConnection( server.Name, server.Uri, Helper.AppId, null, lang, null ) );
								systemConn.AutoConnect                               = server.AutoConnect;
								systemConn.ShowNotifications                         = server.ShowNotifications;
								systemConn.DoPhoneLookup                             = server.DoPhoneLookup;
								systemConn.ReadOnly                                  = false;
								systemConn.RegisterRoot();
								servers[systemConn]           = server;
							}
						}
					}
				}
				return servers.Keys.ToArray();
			}
		}
		
		/// <summary>
		/// Unlike the other loaders this one takes no lock and returns the live Keys collection
		/// rather than a copy. When PAC is not allowed the dictionary stays empty.
		/// </summary>
		public static IEnumerable< SystemConnection> GetPACS()
		{
			if(pacs == null) {
				pacs                          = new Dictionary<SystemConnection, PacFavorite>();
				if(Settings.Default.PacFavorites != null && Helper.PACAllowed) {
					foreach(PacFavorite pac in Settings.Default.PacFavorites) {
						SystemConnection systemConn = new SystemConnection( new PACConnection( pac.File, pac.Project, Helper.AppId ) );
						systemConn.RegisterRoot();
						pacs    [systemConn]          = pac;
					}
				}
			}
			return pacs.Keys;
		}

		/// <summary>
		/// autoDiscovery is stored as AutoDiscoveryState: 0 for an ordinary add, 1 when
		/// ProcessAnswer adds a discovered server (temporary), and 2 once UpdateConnection sees it
		/// connected. Requires clouds and servers to be loaded.
		/// </summary>
		public static SystemConnection AddServer(ServerConnection conn, int autoDiscovery = 0)
		{
			ServerConfig config                   = new ServerConfig();
			config.Name                           = conn.Name;
			config.Uri                            = conn.Uri;
			// Only the very first cloud or server gets AutoConnect, e.g. with 0 clouds and 0
			// servers it is true, with 1 server it is false.
			config.AutoConnect                    = ( clouds.Count + servers.Count == 0 ) ? true : false;
			config.ShowNotifications              = false;
			config.DoPhoneLookup                  = false;
			config.ConnectionIds                  = new List< string>() { conn.ConnectionId };
            config.AutoDiscoveryState             = autoDiscovery;

			SystemConnection systemConn           = new SystemConnection( conn );
			systemConn.AutoConnect                = config.AutoConnect;
			systemConn.ShowNotifications          = config.ShowNotifications;
			systemConn.DoPhoneLookup              = config.DoPhoneLookup;
			systemConn.RegisterRoot();
			servers                               [systemConn] = config;
			// Only entries that pass BuildServerList's filter are saved, so a temporary server
			// lives in memory but not in settings.
			Settings.Default.Servers               = BuildServerList(); // the filtered list should be stored
			Settings.Default.Save();
			return systemConn;
		}

		/// <summary>
		/// Returns the registered connection with the same ClientId, ignoring conn in that case.
		/// Otherwise it wraps conn in a new, unregistered SystemConnection and sets isNew, leaving
		/// the caller to decide on AddCloudConnection.
		/// </summary>
		public static SystemConnection GetCloudConnection(CloudConnection conn, out bool isNew)
		{
			isNew                                 = false;
			SystemConnection systemConn           = null;
			if(GetCloudConnections().Any( x => x.ClientId == conn.ClientId)) {
				systemConn                        = GetCloudConnections().FirstOrDefault( y => y.ClientId == conn.ClientId);
			} else {
				isNew                             = true;
				systemConn                        = new SystemConnection( conn );
			}
			return systemConn;
		}
		/// <summary>
		/// Fügt eine Cloud-Verbindung hinzu und speichert sie in den Einstellungen.
		/// </summary>
		public static void AddCloudConnection(SystemConnection sc, CloudConnection conn)
		{
			// sc is expected to wrap conn, as GetCloudConnection returns it; only AutoConnect is
			// copied onto sc.
			CloudConfig config                    = new CloudConfig();
			config.Name                           = conn.Name;
			config.ClientId                       = conn.ClientId;
			config.AutoConnect                    = ( clouds.Count + servers.Count == 0 ) ? true : false;
			config.ShowNotifications              = false;
			config.DoPhoneLookup                  = false;
			config.ConnectionIds                  = new List< string>() { conn.ConnectionId };

			sc.AutoConnect                = config.AutoConnect;
			sc.RegisterRoot();
			clouds                                [sc] = config;
			Settings.Default.Clouds                = BuildCloudList();
			Settings.Default.Save();
		}
		/// <summary>
		/// Opens a new session on the archive before storing it; every PAC entry is saved, without
		/// filtering.
		/// </summary>
		public static SystemConnection AddPAC(PACConnection conn)
		{
			PacFavorite config                    = new PacFavorite();
			config.Project                        = conn.Name;
			config.File                           = conn.Filename;
			config.ConnectionIds                  = new List< string>() { conn.ConnectionId };

			SystemConnection systemConn           = new SystemConnection( conn );
			systemConn.RegisterRoot();
            conn.DoNewSession();
			pacs                                  [systemConn] = config;
			Settings.Default.PacFavorites          = BuildPacList();
			Settings.Default.Save();
			return systemConn;
		}
		
		/// <summary>
		/// True when conn's current ConnectionId is known from any source: the id maps (keyed by
		/// Uri or ClientId) or the ConnectionIds list of its config. Needs all three dictionaries
		/// loaded.
		/// </summary>
		public static bool HasConnectionId(SystemConnection conn)
		{
			if(serverConnectionIds.Any( x => ( x.Key == conn.Uri     ) && ( x.Value == conn.ConnectionId ) ))
				return true;
			if(cloudConnectionIds.Any ( x => ( x.Key == conn.ClientId) && ( x.Value == conn.ConnectionId ) ))
				return true;
			
			if(servers.ContainsKey(conn)      && servers[conn].ConnectionIds.Contains(conn.ConnectionId))
				return true;
			if(clouds.ContainsKey(conn)       && clouds [conn].ConnectionIds.Contains(conn.ConnectionId))
				return true; 
			if(pacs.ContainsKey(conn)         && pacs   [conn].ConnectionIds.Contains(conn.ConnectionId))
				return true;
			return false;
		}
        /// <summary>
        /// Temporary means discovered and never yet seen connected (AutoDiscoveryState 1).
        /// </summary>
        public static bool IsTemporary( SystemConnection conn) {
            if (servers.ContainsKey(conn) &&    servers[conn].AutoDiscoveryState == 1)
                return true;
            else 
                return false;
        }
        /// <summary>
        /// Cloud connections are keyed by ClientId; everything else, PAC connections included, goes
        /// through the server map keyed by Uri.
        /// </summary>
        private static void RemoveConnectionId(SystemConnection conn)
		{
			if(conn.IsCloudConnection) {
				RemoveConnectionId(cloudConnectionIds, conn.ClientId);
				Properties.Settings.Default.CloudConnectionIds       = cloudConnectionIds;
			} else {
				RemoveConnectionId(serverConnectionIds, conn.Uri);
				Properties.Settings.Default.ServerConnectionIds       = serverConnectionIds;
			}
			Properties.Settings.Default.Save();
		}
		/// <summary>
		/// Removes only the first entry with the key.
		/// </summary>
		private static void RemoveConnectionId(StringDict list, string key)
		{
			StringTuple match = list.FirstOrDefault(a => a.Key == key);
			if(match != null) {
				list.Remove(match);
			}
		}
		private static void UpdateConnectionId(SystemConnection conn)
		{
			if(conn.IsCloudConnection) {
				UpdateConnectionId(cloudConnectionIds, conn.ClientId, conn.ConnectionId);
				Properties.Settings.Default.CloudConnectionIds       = cloudConnectionIds;
			} else {
				UpdateConnectionId(serverConnectionIds, conn.Uri, conn.ConnectionId);
				Properties.Settings.Default.ServerConnectionIds       = serverConnectionIds;
			}
			Properties.Settings.Default.Save();
		}
		/// <summary>
		/// Upsert: an existing key gets the new value, otherwise a new pair is appended.
		/// </summary>
		private static void UpdateConnectionId(StringDict list, string key, string value)
		{
			if(list.Any(tuple => tuple.Key == key)) {
				list.First(tuple => tuple.Key == key).Value = value;
			} else
				list.Add(new StringTuple() {
					Key                           = key,
					Value                         = value
				} );
		}
		
		/// <summary>
		/// Writes a connection's edited properties back to its config and saves. A connection is
		/// expected to be in at most one of the three dictionaries.
		/// </summary>
		public static void UpdateConnection(SystemConnection conn)
		{
			if(servers.ContainsKey(conn) ) {

				// Read-only ini connections cannot change their config, so only their current
				// connection id is remembered in the id map before returning.
				if(conn.ReadOnly) {
					UpdateConnectionId(conn);
					return;
				}

				servers[conn].Name                   = conn.Name;
				servers[conn].Uri                    = conn.Uri;
				servers[conn].AutoConnect            = conn.AutoConnect;
                servers[conn].ShowNotifications      = conn.ShowNotifications;
                servers[conn].DoPhoneLookup          = conn.DoPhoneLookup;
				// A temporary server that has connected becomes state 2, which lets
				// BuildServerList persist it from now on.
				if (servers[conn].AutoDiscoveryState == 1 && conn.Connected)
					servers[conn].AutoDiscoveryState = 2;
                // Connection ids only accumulate: each new id is appended and none is removed
                // here.
                List< string>                 connectionIds          = servers[conn].ConnectionIds ?? new List< string>();
				if(!connectionIds.Contains(conn.ConnectionId)) {
					connectionIds.Add(conn.ConnectionId);
				}
				servers[conn].ConnectionIds  = connectionIds;
				Settings.Default.Servers = BuildServerList(); // the filtered list should be stored
				Settings.Default.Save();
			}
			if(clouds.ContainsKey(conn)) {
				if(conn.ReadOnly) {
					UpdateConnectionId(conn);
					return;
				}
				clouds[conn].Name                    = conn.Name;
				clouds[conn].AutoConnect             = conn.AutoConnect;
                clouds[conn].ShowNotifications       = conn.ShowNotifications;
                clouds[conn].DoPhoneLookup           = conn.DoPhoneLookup;
                List< string>                 connectionIds          = clouds[conn].ConnectionIds ?? new List< string>();
				if(!connectionIds.Contains(conn.ConnectionId)) {
					connectionIds.Add(conn.ConnectionId);
				}
				clouds[conn].ConnectionIds  = connectionIds;
				if(conn.IsCloudConnection) {
					clouds[conn].ClientId = conn.ClientId;
				}
				Settings.Default.Clouds = BuildCloudList(); // the filtered list should be stored
				Settings.Default.Save();
			}
			// PAC entries have no read-only check; only the project name and ids are updated.
			if(pacs.ContainsKey(conn)) {
				pacs[conn].Project                = conn.Name;
				List< string>                 connectionIds          = pacs[conn].ConnectionIds ?? new List< string>();
				if(!connectionIds.Contains(conn.ConnectionId)) {
					connectionIds.Add(conn.ConnectionId);
				}
				pacs[conn].ConnectionIds  = connectionIds;
				Settings.Default.PacFavorites      = BuildPacList();
				Settings.Default.Save();
			}

		}

		/// <summary>
		/// Gives every server and cloud connection freshly read language settings; PAC connections
		/// are left unchanged.
		/// </summary>
		internal static void UpdateLanguageSettings() {
			foreach( var key in servers.Keys) {
				if(key.ContentConnection is ServerConnection sc) {
					sc.LanguageSettings      = Helper.GetLanguageSettings();
				}
			}
			foreach( var key in clouds.Keys) {
				if(key.ContentConnection is CloudConnection cc) {
					cc.LanguageSettings      = Helper.GetLanguageSettings();
				}
			}
		}

		private static PacFavoriteList BuildPacList()
		{
			PacFavoriteList list                  = new PacFavoriteList();

			list.AddRange( from x in pacs 
			               select x.Value );
			return list;
		}
		/// <summary>
		/// Only connections in UserCandidateForGlobalSettings state that are not temporary
		/// (AutoDiscoveryState 1) are saved.
		/// </summary>
		private static ServerList BuildServerList()
		{
			ServerList list                       = new ServerList();

			list.AddRange( from x in servers where x.Key.GlobalSettingsState == GlobalSettingsState.UserCandidateForGlobalSettings && !(x.Value.AutoDiscoveryState == 1)
			               select x.Value );
			return list;
		}
		/// <summary>
		/// Only clouds in UserCandidateForGlobalSettings state are saved.
		/// </summary>
		private static CloudList BuildCloudList()
		{
			CloudList list                        = new CloudList();

			list.AddRange( from x in clouds where x.Key.GlobalSettingsState == GlobalSettingsState.UserCandidateForGlobalSettings
			               select x.Value );
			return list;
		}

		/// <summary>
		/// Removes the connection from whichever dictionary holds it, updates the saved lists,
		/// forgets its id mapping, saves and disposes it.
		/// </summary>
		public static void RemoveConnection(SystemConnection conn, bool automaticRemove = false)
		{
			if(clouds.ContainsKey(conn)) {
				// A read-only connection returns before anything is removed, saved or disposed.
				if(conn.ReadOnly) {
					return;
				}
				clouds.Remove( conn );
				Settings.Default.Clouds                = BuildCloudList();
			}
			if(servers.ContainsKey(conn)) {
				if(conn.ReadOnly) {
					return;
				}

				var server = servers[conn];
				servers.Remove( conn );
				Settings.Default.Servers               = BuildServerList();

				// When a user removes a discovered server, its ids go to IgnoredServerIds so that
				// ProcessAnswer will not add it back. Automatic removal after a zero-TTL answer
				// skips this, so the server can reappear.
				if ((automaticRemove == false) && (server.AutoDiscoveryState != 0)) {
					foreach(var id in server.ConnectionIds)
						if (!string.IsNullOrEmpty(id))
							Settings.Default.IgnoredServerIds.Add(id);
				}


			}
			if(pacs.ContainsKey(conn)) {
				pacs.Remove( conn );
				Settings.Default.PacFavorites          = BuildPacList();
			}
			RemoveConnectionId(conn);
			Settings.Default.Save();
			conn.Dispose();
		}

		public static bool ValidServerUri(string uri)
		{
			if (!Uri.IsWellFormedUriString(uri, UriKind.Absolute))
				return false;
			Uri check = new Uri(uri);
			if(check.IsFile)
				return false;
			if(check.IsUnc)  // Windows UNC-Pfade
				return false;
			var scheme = check.Scheme.ToLower();
			if(scheme == "http" || scheme == "https" || scheme == "net.tcp" || scheme == "net.pipe")
				return true;
			return false;
		}
		/// <summary>
		/// Names must be non-empty and unique among servers, ignoring case; cloud names are not
		/// checked.
		/// </summary>
		public static bool ValidServerName(string name)
		{
			if(string.IsNullOrEmpty(name))
				return false;
			if(servers.Keys.All(x => x.Name.ToLower() != name.ToLower()))
				return true;

			return false;
		}


		/// <summary>
		/// Searches in a fixed order: cloud id map, cloud configs, server id map (resolved through
		/// ConnectionForUri), server configs, then PACs. The first hit wins, and null is returned
		/// for an empty or unknown id.
		/// </summary>
		public static SystemConnection ConnectionForConnectionId(string connectionId)
		{
			if(!string.IsNullOrEmpty(connectionId)) {
				if(cloudConnectionIds.Any(x => x.Value == connectionId)) {
					var clientId                  = cloudConnectionIds.First( x => x.Value == connectionId).Key;
					var result                    = clouds.Keys.FirstOrDefault( cmp => cmp.ClientId == clientId );
					if(result != null)
						return result;
				}
				if(clouds.Any( x => x.Value.ConnectionIds.Contains(connectionId) ))
					return clouds.First( x => x.Value.ConnectionIds.Contains(connectionId) ).Key;
				if(serverConnectionIds.Any(x => x.Value == connectionId)) {
					var uri                       = serverConnectionIds.First( x => x.Value == connectionId).Key;
					var result                    = ConnectionForUri( new Uri(uri), out var tmp );
					if(result != null)
						return result;
				}
				if(servers.Any( x => x.Value.ConnectionIds.Contains(connectionId) ))
					return servers.First( x => x.Value.ConnectionIds.Contains(connectionId) ).Key;	
				if(pacs.Any( x => x.Value.ConnectionIds.Contains(connectionId) ))
					return pacs   .First( x => x.Value.ConnectionIds.Contains(connectionId) ).Key;		
			}
			return null;
		}
		/// <summary>
		/// Resolves a URI by kind: file URIs to PAC archives, the "cloud" scheme to clouds by
		/// ClientId, and anything else to servers.
		/// </summary>
		public static SystemConnection ConnectionForUri(Uri uri, out string clientID)
		{
			clientID                              = null;
			// PAC entries may store a local path, an absolute URI or a raw string, so each of the
			// three forms is tried in turn. When PAC is not allowed, an exception is thrown.
			if(uri.IsFile) {
				if(!Helper.PACAllowed) {
					throw new Exception( tr._("Erlaubnis PAC-Archive öffnen zu dürfen") );
				}
				if(pacs == null) {
					InitConnections();
				}
				return pacs.Keys.FirstOrDefault( cmp => cmp.Uri.Equals(uri.LocalPath, StringComparison.CurrentCultureIgnoreCase) ) ??
				       pacs.Keys.FirstOrDefault( cmp => cmp.Uri.Equals(uri.AbsoluteUri, StringComparison.CurrentCultureIgnoreCase) ) ??
				       pacs.Keys.FirstOrDefault( cmp => cmp.Uri.Equals(uri.ToString(), StringComparison.CurrentCultureIgnoreCase) );
			}
			if(uri.Scheme.ToLower().Equals("cloud")) {
				if(clouds == null) {
					InitConnections();
				}
				var cloud                         = clouds.Keys.FirstOrDefault( cmp => cmp.ClientId.Equals(uri.Authority) );
				clientID                          = uri.Authority;
				return cloud;
			}
			// If nothing matches, FirstOrDefault yields a default pair whose Key is null.
			if(servers == null) {
				InitConnections();
			}
			return servers.FirstOrDefault( cmp => IsSameUri(uri, cmp) ).Key;
		}
		/// <summary>
		/// Compares as Uri objects rather than strings, first against the primary Uri and then
		/// against each alias.
		/// </summary>
		private static bool IsSameUri( Uri uri, KeyValuePair<SystemConnection, ServerConfig> cmp ) {
			if( uri.Equals( new Uri( cmp.Key.Uri ) )) {
				return true;
			} else {
				return cmp.Key.UriAliases.Any( a => new Uri( a ).Equals( uri ) );
			}
		}


		/// <summary>
		/// Searches servers first, then clouds, then PACs.
		/// </summary>
		public static SystemConnection ConnectionForId(string id)
		{
			SystemConnection systemConn           = servers.Keys.FirstOrDefault( cmp => cmp.Id == id);
			if(systemConn == null) {
				systemConn                        = clouds.Keys.FirstOrDefault( cmp => cmp.Id == id);
			}
			if(systemConn == null) {
				systemConn                        = pacs.Keys.FirstOrDefault( cmp => cmp.Id == id);
			}
			return systemConn;
		}

		/// <summary>
		/// Computed once on first read; later changes in connection state show only after
		/// UpdateLicenseState is called again.
		/// </summary>
		public static bool IsLicensedMachine {
			get {
				if (licenseState == null)
					UpdateLicenseState();

				return licenseState.Value;
			}
		}

		/// <summary>
		/// The machine counts as licensed only when it was activated (Helper.LicensedMachine: the
		/// stored machine id matches this machine) and a connected server grants a client licence;
		/// the licence count is the lowest any connected server reports. Nothing here activates a
		/// machine, so without an activation it stays not licensed.
		/// </summary>
		internal static void UpdateLicenseState() {
			short? count = null;
			// Null dictionaries count as empty, and the keys are copied before iterating. With
			// counts of null, 25 and 10 the result is 10.
			foreach (var conn in (servers?.Keys ?? Enumerable.Empty<SystemConnection>()).Concat(clouds?.Keys ?? Enumerable.Empty<SystemConnection>()).ToArray())
				count = Min(count, GetLicenseCount(conn));
			licenseCount = count;
			licenseState = Helper.LicensedMachine && HasLicensedConnection();
		}

		/// <summary>
		/// A null operand means "no value", not "smallest": Min(null, 5) is 5, Min(5, 3) is 3, and
		/// Min(null, null) stays null.
		/// </summary>
		private static T? Min<T>(T? first, T? second) where T : struct, IComparable {
			if (first.HasValue && second.HasValue) return first.Value.CompareTo(second.Value) <= 0 ? first.Value : second.Value;
			return first ?? second;
		}

		/// <summary>
		/// True when any server or cloud passes IsLicensedConnection; PAC connections are not
		/// considered.
		/// </summary>
		public static bool HasLicensedConnection() {
			return (servers?.Any(x => IsLicensedConnection(x.Key)) ?? false) ||
				   (clouds?.Any(x => IsLicensedConnection(x.Key)) ?? false);
		}

		public static bool IsLicensedConnection(SystemConnection conn) {
			// A null or disconnected connection counts as not licensed. Otherwise it needs a
			// configuration that lacks the "DMSSYSCLI" permission.
			if (!conn?.Connected ?? true) return false;

			return conn.Configuration != null && !Helper.HasPermission(conn.Configuration, "DMSSYSCLI");
		}

		/// <summary>
		/// Returns null when the connection is disconnected, the "DMSSYSLIC" entry is missing, or
		/// its value is not a short: "25" gives 25, while "abc" or "40000" give null.
		/// </summary>
		private static short? GetLicenseCount(SystemConnection conn) {
			if (!conn?.Connected ?? true) {
				return null;
			}

			string s = null;
			if (!conn?.Configuration?.Configuration?.TryGetValue("DMSSYSLIC", out s) ?? true) {
				return null;
			}

			if (!short.TryParse(s, out var max)) {
				return null;
			}

			return max;
		}

		/// <summary>
		/// Chooses the global-settings connection at startup from the value stored in the roaming
		/// ini and the candidates ranked by GetConnectionsForGlobalSettings.
		/// </summary>
		private static void InitGlobalSettingsConnection() {
			SystemConnection candidate = null;
			bool write = false;
			// check if we already write to a connection
			if (InitializeUpdateConnection() == null) {
				// With nothing stored yet, the top-ranked candidate is taken and written to the
				// ini.
				candidate = GetConnectionsForGlobalSettings().FirstOrDefault();
				write     = true;
			} else {
				// An ini connection in the "used" state overrides the stored value without writing
				// it back.
				var firstConnection = GetConnectionsForGlobalSettings().FirstOrDefault();
				if (firstConnection != null && firstConnection.GlobalSettingsState == GlobalSettingsState.IniUsedForGlobalSettings) {
					candidate = firstConnection;
					write     = false;
				}
				else if (string.Compare(updateConnection, Resources.Default_UpdateConnectionValue) != 0) {
					// A stored value other than the default placeholder is matched to a
					// connection. If none matches, or the match is only a user candidate, the top
					// candidate replaces it and is written.
					firstConnection = (from conn in GetCloudConnections().Union(GetServers()) where IsGlobalSettingsConnection(conn) select conn).FirstOrDefault();
					if (firstConnection == null || firstConnection.GlobalSettingsState == GlobalSettingsState.UserCandidateForGlobalSettings) {
						SetGlobalSettingsConnection(GetConnectionsForGlobalSettings().FirstOrDefault(), true);
					}
				}
			}
			// If the stored value equals the placeholder and no ini connection is in the "used"
			// state, candidate stays null and nothing changes.
			if (candidate != null) {
				if (candidate.GlobalSettingsState == GlobalSettingsState.IniUsedForGlobalSettings) {
					GlobalSettingsConnectionIsEditable = false;
				}
				SetGlobalSettingsConnection(candidate, write);
			}
		}

		/// <summary>
		/// Raised after every SetGlobalSettingsConnection, with null sender and null arguments.
		/// </summary>
		public static event EventHandler GlobalSettingsConnectionChanged;

		/// <summary>
		/// Matches by comparing the connection's URI string with the stored update connection.
		/// </summary>
		internal static bool IsGlobalSettingsConnection(SystemConnection connection) {
			if (connection == null) return false;

			return string.Compare(GetUriFromConnection(connection), InitializeUpdateConnection()) == 0;
		}

		/// <summary>
		/// Requires a loaded configuration that has the "DMSSYSCONF" permission but not
		/// NO_PUSH_SETTINGS.
		/// </summary>
		internal static bool GlobalSettingsIsAvailable(SystemConnection connection) {
			return connection != null && connection.Configuration != null && Helper.HasPermission(connection.Configuration, "DMSSYSCONF") && !Helper.HasPermission(connection.Configuration, DMSConnection.NO_PUSH_SETTINGS);
		}

		/// <summary>
		/// Caches the URI before the optional ini write, so IsGlobalSettingsConnection sees it at
		/// once; a null connection stores the default placeholder.
		/// </summary>
		internal static void SetGlobalSettingsConnection(SystemConnection connection, bool writeToIni) {
			updateConnection = GetUriFromConnection(connection);
			if (writeToIni) {
				IniConfig ini = new IniConfig(new IniSettingsProviderEx().GetSettingsPath(loadFromRoaming: true, rootPath: true));
				ini.Sections["PersistSettings"]["UpdateConnection"].Value = updateConnection;
				ini.Save();
			}
			GlobalSettingsConnectionChanged?.Invoke(null, null);
		}

		/// <summary>
		/// Reads the ini only while the cache is null; if the ini holds no value the cache stays
		/// null and the ini is read again on the next call.
		/// </summary>
		private static string InitializeUpdateConnection() {
			if (updateConnection == null) {
				updateConnection = new IniConfig(new IniSettingsProviderEx().GetSettingsPath(loadFromRoaming: true, rootPath: true)).Sections["PersistSettings"]["UpdateConnection"].Value;
			}
			return updateConnection;
		}

		private static string GetUriFromConnection(SystemConnection connection) {
			if (connection == null) return Resources.Default_UpdateConnectionValue;
			return connection.ConnectionUri.ToString();
		}

		/// <summary>
		/// Ranks candidates: ini-used servers, ini-used clouds, ini-candidate servers,
		/// ini-candidate clouds, user-candidate servers, user-candidate clouds. Other states are
		/// excluded, so FirstOrDefault gives the highest rank.
		/// </summary>
		private static IList<SystemConnection> GetConnectionsForGlobalSettings() {
			var candidates = new List<SystemConnection>();
			candidates.AddRange(GetServers().Where(a => a.GlobalSettingsState == GlobalSettingsState.IniUsedForGlobalSettings));
			candidates.AddRange(GetCloudConnections().Where(a => a.GlobalSettingsState == GlobalSettingsState.IniUsedForGlobalSettings));
			candidates.AddRange(GetServers().Where(a => a.GlobalSettingsState == GlobalSettingsState.IniCandidateForGlobalSettings));
			candidates.AddRange(GetCloudConnections().Where(a => a.GlobalSettingsState == GlobalSettingsState.IniCandidateForGlobalSettings));
			candidates.AddRange(GetServers().Where(a => a.GlobalSettingsState == GlobalSettingsState.UserCandidateForGlobalSettings));
			candidates.AddRange(GetCloudConnections().Where(a => a.GlobalSettingsState == GlobalSettingsState.UserCandidateForGlobalSettings));
			return candidates;
		}

		/// <summary>
		/// Starts multicast DNS discovery once, and only when custom servers are allowed.
		/// </summary>
		private static void InitServerDiscovery() {
			if (discovery != null)	return;
			if (!Helper.CustomServersAllowed) return;
			// The query is sent on start and again for each network interface found later, so
			// servers on late interfaces are also reached.
			discovery = new MulticastService();
			discovery.NetworkInterfaceDiscovered += ( a, b) => {
				discovery.SendQuery(discoveryDomain, DnsClass.IN, DnsType.ANY);
			};
			discovery.AnswerReceived             += ( a, b) => ProcessAnswers(b.Message);
			discovery.Start();
			discovery.SendQuery(discoveryDomain, DnsClass.IN, DnsType.ANY);

            // With no servers configured, the caller blocks up to 2 seconds so that the first
            // answers can add temporary servers. Wait returns false on timeout rather than
            // throwing.
            if (servers.Count == 0)
                discoveryTaskWait.Task.Wait(2000);
		}

		/// <summary>
		/// Handles TXT records from both answers and additional records that lie under the
		/// discovery domain.
		/// </summary>
		private static void ProcessAnswers(Makaretu.Dns.Message message) {
			HashSet< string> names                = new HashSet< string>();

			foreach(TXTRecord txtRecord in message.AdditionalRecords.Concat(message.Answers).OfType< TXTRecord>()) {
				if(txtRecord.Name.IsSubdomainOf(discoveryDomain)) {
					// Each "key=value" string is split at its first '='; an entry without '='
					// becomes a key with an empty value, e.g. "port=8080" gives port "8080" and
					// "ssl" gives ssl "". A repeated key makes ToDictionary throw.
					var keyValue                  = txtRecord.Strings.ToDictionary( a => a.IndexOf( '=') < 0 ? a : a.Substring( 0, a.IndexOf( '=') ), a => a.IndexOf( '=') < 0 ? "" : a.Substring( a.IndexOf( '=') + 1 ) );
					string name                   = null;
					int    port                   = 0;
					string uri                    = string.Empty;
					bool   ssl                    = false;
					// Name, Type and a numeric Port are required. The Type value (append) becomes
					// the server's display name in ProcessAnswer.
					if(keyValue.TryGetValue(DiscoveryProperty.Name, out name) && keyValue.TryGetValue(DiscoveryProperty.Type, out var append) && keyValue.ContainsKey(DiscoveryProperty.Port) && int.TryParse( keyValue[DiscoveryProperty.Port], out port) ) {
						if( keyValue.ContainsKey(DiscoveryProperty.Ssl )) {
							ssl = keyValue[DiscoveryProperty.Ssl ].ToBool();
						}
						if( keyValue.ContainsKey(DiscoveryProperty.UriPath)) {
							uri = keyValue[DiscoveryProperty.UriPath];
						}
						// Each name is handled once per message, even when it appears in several
						// records.
						if(!names.Contains(name)) {
							names.Add(name);
							// A zero TTL withdraws the announcement, so the server is handed to
							// ZeroTTLDetected instead.
							if(txtRecord.TTL == TimeSpan.Zero) {
								ZeroTTLDetected(name);
							}
							else {
								string diagUri = ssl ? "https://" : "http://";
								diagUri += string.Join( ".", txtRecord.Name.Labels.Take( txtRecord.Name.Labels.Count - discoveryDomain.Labels.Count ));
								diagUri += $":{port.ToString()}";
								if(!string.IsNullOrEmpty(uri)) {
									if(!uri.StartsWith("/")) {
										diagUri += "/";
									}
									diagUri     += uri;
								}
								ProcessAnswer(name, append, diagUri);
							}
						}
					}
				}
			}
			// Releases a waiting InitServerDiscovery even when no record matched.
			discoveryTaskWait.TrySetResult(true);
		}

		/// <summary>
		/// Runs under the lock, because discovery callbacks arrive alongside other users of
		/// servers.
		/// </summary>
		private static void ProcessAnswer(string name, string append, string diagUri) {
			lock(lockConnection) {

				// Servers the user removed earlier are ignored.
				if(Settings.Default.IgnoredServerIds.Contains(name)) {
					return;
				}
				// Names already recorded as the connection id of a read-only server are skipped.
				foreach(StringTuple sName in serverConnectionIds) {
					if(sName.Value == name) {
						return;
					}
				}
				// An existing server matches either by id or by URI.
				if(servers.Any(x => x.Value.ConnectionIds.Contains(name) || x.Value.Uri == diagUri)) {
					var sc                        = servers.First( x => x.Value.ConnectionIds.Contains(name) || x.Value.Uri == diagUri).Key;
					var config                    = servers[sc];
					// Servers added manually (state 0) are never changed by discovery.
					if(config.AutoDiscoveryState == 0) { // forget all
						return;
					}
					// A changed announcement renames the server, and moves its URI only while it
					// is not connected. The config is not saved here.
					if(config.Name != append || config.Uri != diagUri) {
						var serverConn            = sc.ContentConnection as ServerConnection;
						if(!sc.Connected) {
							serverConn.SetUri(diagUri);
						}
						sc.Name               = append;
					}
				} else {
					// Unknown servers are added as temporary (AutoDiscoveryState 1), so they are
					// not saved until they connect.
					LanguageSettings              lang                   = Helper.GetLanguageSettings();
					var newConn                   = new ServerConnection(append, diagUri, Helper.AppId, null, lang, name);
					AddServer(newConn, 1); // 1 == temporarily
				}
			}
		}
		/// <summary>
		/// Removes a withdrawn server only if it is still temporary, passing automaticRemove so its
		/// id is not added to the ignore list.
		/// </summary>
		private static void ZeroTTLDetected(string name) {
			lock(lockConnection) {

				if(serverConnectionIds.Any(sName => sName.Value == name)) {
					return;
				}
                if (servers.Any(x => x.Value.ConnectionIds.Contains(name)))
                {
                    var sc = servers.First(x => x.Value.ConnectionIds.Contains(name)).Key;
                    if (servers[sc].AutoDiscoveryState != 1) { // forget all but temporary
                        return;
                    }
                    RemoveConnection(sc, true);
                }
            }
		}
	}
}
