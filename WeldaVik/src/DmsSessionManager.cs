/*
 * Keeps one shared DMS session and the ERP and BAF connections built on it, plus caches of saved
 * searches, meta fields, import definitions, ERP root properties and DMS folder listings. Login
 * has to succeed first: it keeps the open session when every setting matches, and otherwise logs
 * out, connects again and starts empty folder caches. GetErpConnection and GetBafConnection call
 * Login themselves, then build their connection from the session id and bearer token in the DMS
 * plugin settings. ResolveFolderId walks a relative path one segment at a time through the folder
 * cache, reading or creating folders on the server, and the other folder helpers read and refresh
 * that same cache.
 */
using System;
using System.Collections.Generic;
using MelnoTec.BAF.Connection;
using MelnoTec.BAF.Connection.ServerREST;
using MelnoTec.Common;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.DMS.PAC;
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Connection.ServerREST;
using System.Windows;
using System.Linq;
using System.IO;

internal sealed class DmsSessionManager : Singleton<DmsSessionManager>
{
    /// <summary>
    /// Set only after a successful Login and cleared by Logout; most other members use it without a
    /// null check, so Login must have succeeded first.
    /// </summary>
    private DMSConnection dmsConnection = null;
    private ERPConnection erpConnection = null;
    private BAFConnection bafConnection = null;

    /// <summary>
    /// Holds the Server argument of the last successful Login, not the URI setting, which is kept
    /// in dmsConfigUri.
    /// </summary>
    private String dmsConnectionUrl = null;
    private String dmsUsername = null;
    private String dmsPassword = null;
    private String dmsConfigUri = null;
    /// <summary>
    /// A copy of the plugin settings from the last successful Login, compared with SettingsEqual to
    /// decide whether a new Login can keep the open session.
    /// </summary>
    private IDictionary<string, string> pluginConfig = null;

    /// <summary>
    /// Maps a path key to a snapshot whose source path is the DMS folder id, with lazily loaded
    /// child folder and file lists.
    /// </summary>
    Dictionary<string, EntriesSnapshot> folderCache = null;
    Dictionary<string, FolderInfo> folderInfoCache = null;

    private ERPRootProperties rootProperties;
    /// <summary>
    /// Starts true so the first EnsureRootProperties call loads the properties; it is set again
    /// when a new ERP connection is built, on logout and on a RootPropertiesChanged notification.
    /// </summary>
    private bool rootPropertiesDirty = true;
    private ImportDefinition[] importDefinitions;
    private FileSystemEntry[] allSavedSearches;

    private Dictionary<string, string> savedSearchFolderNameToId;
    private MetaField[] metaFields;

    public DmsSessionManager()
    {
    }

    #region Verbindungen
    /// <summary>
    /// Returns true with the existing session when the server, user, password, URI and plugin
    /// settings all match the last successful login; any difference closes every connection first.
    /// </summary>
    internal bool Login(IConfig config, string Server, string Database, bool connectERP)
    {

        string dmsUsername = config.GetStringSetting(ConfigProps.User);
        string dmsPassword = config.GetStringSetting(ConfigProps.Password);
        string dmsConnectionUrl = config.GetStringSetting(ConfigProps.URI);

        // The C4A_ERP key is seeded with its default, so a configured entry with that key
        // overrides it.
        var pluginConfig = new Dictionary<string, string>();
        pluginConfig[ConfigProps.PluginConfigKey_C4A_ERP] = ConfigProps.PluginConfigDefaultValue_ERP;
        foreach (var pluginImporterConfig in config.GetListSetting(ConfigProps.PluginConfig, ConfigProps.PluginConfigEntry))
        {
            var key = pluginImporterConfig.GetStringSetting(ConfigProps.PluginConfigKey);
            var value = pluginImporterConfig.GetStringSetting(ConfigProps.User);
            // Entries with an empty key or value are skipped; a repeated key keeps the last value.
            if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
                pluginConfig[key] = value;
        }

        if (this.dmsConnection != null)
        {
            if (string.Compare(Server, this.dmsConnectionUrl) == 0 && string.Compare(dmsUsername, this.dmsUsername) == 0 && string.Compare(dmsPassword, this.dmsPassword) == 0 && string.Compare(dmsConnectionUrl, this.dmsConfigUri) == 0 && SettingsEqual(pluginConfig, this.pluginConfig))
                return true;

            Logout();
        }

        // A failed connect or login below leaves all fields as Logout cleared them, so the next
        // call starts from scratch.
        DMSConnection connection = DMSConnectionFactory.GetConnection(dmsConnectionUrl, Database, Server, pluginConfig);
        // Falls es sich um ein PAC handelt, sicherstellen das das PAC existiert
        if (connection is PACConnection)
        {
            if (!connectERP)
            {
                Logging.WriteError("PAC nicht unterstützt für diese Funktion.");

                return false;
            }

            var uri = new Uri(connection.Uri);
            string filepath = uri.LocalPath;
            // A PAC file that is missing is created empty and encrypted with the configured public
            // RSA key before the login attempt opens it.
            if (!System.IO.File.Exists(filepath))
            {                    
                var pac = PACFile.NewPac(Singleton<DummyProgressStatus,DummyProgressStatus>.Instance, config.GetStringSetting(ConfigProps.PAC.PublicRSAKey), encrypt: true);
                pac.SaveTo(Singleton<DummyProgressStatus, DummyProgressStatus>.Instance, filepath);
                pac.Dispose();
            }
        }

        try
        {
            var loginPerformer = new LoginHelper(connection, new ConsoleLoginHandler(config, Program.IsRunInBackground(), connection.Name));
            // PerformLogin returns a nullable result; null counts as failure, like false.
            if (!(loginPerformer.PerformLogin(false, !config.HasSetting(ConfigProps.PAC.PublicRSAKey)) ?? false))
            {
                Logging.WriteError("Anmeldung am DMS {0} fehlgeschlagen.", dmsUsername);

                return false;
            }
        }
        catch(Exception ex)
        {
            Logging.WriteException(ex);

            return false;
        }

        // The fields are stored only now, after the login succeeded, so a failed attempt never
        // matches in the reuse check above.
        this.dmsConnection = connection;
        this.dmsConnectionUrl = Server;
        this.dmsUsername = dmsUsername;
        this.dmsPassword = dmsPassword;
        this.dmsConfigUri = dmsConnectionUrl;
        if (pluginConfig != null)
            this.pluginConfig = new Dictionary<string, string>(pluginConfig);
        // New empty caches for each new session, so folder ids of an earlier DMS never leak into
        // this one.
        this.folderCache = new Dictionary<string, EntriesSnapshot>();
        this.folderInfoCache = new Dictionary<string, FolderInfo>();

        return true;
    }

    /// <summary>
    /// Returns the cached ERP connection once created; null when the login fails or the session id or
    /// token is missing from the DMS plugin settings.
    /// </summary>
    internal ERPConnection GetErpConnection(IConfig config, string Server, string Database)
    {
        if (!Login(config, Server, Database, false))
            return null;

        // Login runs first, so a changed configuration has already logged out and cleared this
        // field before the cache check.
        if (this.erpConnection != null)
        {
            return this.erpConnection;
        }

        // The session id is the same value GetBafConnection uses.
        var erpGUID = GetDmsConnection().PluginConfig?.FirstOrDefault(on => on.Key == ConfigProps.PluginConfigKey_SessionId)?.Value;
        if (string.IsNullOrEmpty(erpGUID))
            return null;

        // Die DMS-Adresse verwenden
        string DmsURL = ((ServerConnection)GetDmsConnection()).ConnectionUri;

        ERPConnection.InitializeAPI("WeldaVik");

        var erpRestToken = GetDmsConnection().PluginConfig?.FirstOrDefault(on => on.Key == ConfigProps.PluginConfigKey_BearerToken)?.Value;
        if (string.IsNullOrEmpty(erpRestToken))
            return null;

        var connectionInfo = new ServerConnectionInfo();
        connectionInfo.SetUserName(GetDmsConnection().UserName);
        // The ERP password is taken from the PAC public RSA key setting, not from the user
        // password.
        connectionInfo.SetPassword(config.GetStringSetting(ConfigProps.PAC.PublicRSAKey));
        connectionInfo.SetSessionId(erpGUID);
        connectionInfo.SetAddCredentials(false);
        connectionInfo.SetConnectionUri(DmsURL);
        connectionInfo.SetToken(erpRestToken);
        this.erpConnection = new ERPServerRESTConnection(connectionInfo);
        // Es wird zwingend ein InitializeSession benötigt siehe Methodenkommentar.
        erpConnection.InitializeSession();
        // The handler only marks the root properties dirty; the weak subscription does not keep
        // this manager alive through the connection.
        WeakEventManager<ERPConnection, NotificationEventArgs>.AddHandler(erpConnection, nameof(erpConnection.Notifications), erpConnection_Notifications);
        this.rootPropertiesDirty = true;

        return this.erpConnection;
    }

    /// <summary>
    /// Same pattern as GetErpConnection: Login, then a cached connection or a new one built from
    /// the session id and the bearer-token value of the DMS plugin settings; null when either value
    /// is missing.
    /// </summary>
    internal BAFConnection GetBafConnection(IConfig config, string Server, string Database)
    {
        if (!Login(config, Server, Database, false))
            return null;

        if (this.bafConnection != null)
        {
            return this.bafConnection;
        }

        var bafGUID = GetDmsConnection().PluginConfig?.FirstOrDefault(it => it.Key == ConfigProps.PluginConfigKey_SessionId)?.Value;
        if (string.IsNullOrEmpty(bafGUID))
            return null;

        // Die DMS-Adresse verwenden
        string DmsURL = ((ServerConnection)GetDmsConnection()).ConnectionUri;
        string bafUser = GetDmsConnection().PluginConfig?.FirstOrDefault(it => it.Key == ConfigProps.PluginConfigKey_BearerToken)?.Value;
        if (string.IsNullOrEmpty(bafUser))
            return null;

        this.bafConnection = new BAFServerRESTConnection(DmsURL, bafGUID, bafUser);
        // Blocks until the session is initialised, so callers get a ready connection.
        bafConnection.InitializeSession().Wait();

        return this.bafConnection;
    }

    /// <summary>
    /// Clears the stored credentials first so the next Login cannot match them, then disposes BAF,
    /// then ERP, then the DMS connection.
    /// </summary>
    internal void Logout()
    {
        this.dmsConnectionUrl = null;
        this.dmsUsername = null;
        this.dmsPassword = null;
        this.dmsConfigUri = null;
        this.pluginConfig = null;
        this.allSavedSearches = null;
        this.metaFields = null;
        this.savedSearchFolderNameToId = null;
        this.folderCache = null;
        this.folderInfoCache = null;
        this.importDefinitions = null;

        if (this.bafConnection != null)
        {
            this.bafConnection.Dispose();
            this.bafConnection = null;
        }

        if (this.erpConnection != null)
        {
            WeakEventManager<ERPConnection, NotificationEventArgs>.RemoveHandler(erpConnection, nameof(erpConnection.Notifications), erpConnection_Notifications);
            // The ERP connection is told it is disconnected before disposal, and the notification
            // handler is removed so no late notification reaches this manager.
            erpConnection.ConnectionDisconnected();
            erpConnection.Dispose();
            erpConnection = null;
            this.rootPropertiesDirty = true;
        }

        if (this.dmsConnection != null)
        {
            this.dmsConnection.Dispose();
            this.dmsConnection = null;
        }
    }
    #endregion
    #region Properties
    /// <summary>
    /// DMS-Connection
    /// </summary>
    internal DMSConnection GetDmsConnection()
    {
        return this.dmsConnection;
    }

    /// <summary>
    /// ERP-Connection
    /// </summary>
    internal ERPConnection GetCurrentErpConnection()
    {
        return this.erpConnection;
    }

    /// <summary>
    /// BAFConnection
    /// </summary>
    internal BAFConnection GetCurrentBafConnection()
    {
        return this.bafConnection;
    }

    internal ERPViewAction[] GetViewActions()
    {
        // Both getters return an empty array instead of null when there is no ERP connection or no
        // loaded properties.
        return this.EnsureRootProperties()?.RootActions?.ToArray() ?? new ERPViewAction[0];
    }

    internal TableWithImportConfig[] GetImportConfigurations()
    {
        return this.EnsureRootProperties()?.ImportConfiguration ?? new TableWithImportConfig[0];
    }

    /// <summary>
    /// Loads root properties only while dirty and connected; otherwise it returns the last loaded
    /// value, which may be null.
    /// </summary>
    private ERPRootProperties EnsureRootProperties()
    {
        if (rootPropertiesDirty && this.erpConnection != null)
        {
            this.rootProperties = erpConnection?.GetRootProperties();
            this.rootPropertiesDirty = false;
        }

        return this.rootProperties;
    }

    private void erpConnection_Notifications(object sender, NotificationEventArgs e)
    {
        // A notification batch marks the properties dirty only when at least one entry is
        // RootPropertiesChanged; a null argument or list changes nothing.
        if (e?.Notifications?.Any(it => it.Type == MelnoTec.ERP.Connection.NotificationType.RootPropertiesChanged) ?? false)
            this.rootPropertiesDirty = true;
    }

    /// <summary>
    /// Needs a BAF connection from GetBafConnection; a failed read is logged and leaves the cache
    /// null, so the next call tries again.
    /// </summary>
    internal ImportDefinition[] GetImportDefinitions()
    {
        if (this.importDefinitions == null)
        {
            try
            {
                this.importDefinitions = BAFConnection.CallSync(this.bafConnection.GetImports);
            }
            catch (Exception ex)
            {
                Logging.WriteError("Fehler beim Lesen der Importdefinitionen:", ex);
            }
        }

        return this.importDefinitions;
    }

    /// <summary>
    /// Reads the saved searches at the root once and builds a case-insensitive name-to-id map. Two
    /// names differing only in case make Add throw: the error is logged, the entry array stays set
    /// and the map holds only the names before the clash.
    /// </summary>
    internal FileSystemEntry[] GetRootEntries()
    {
        if (this.allSavedSearches == null)
        {
            try
            {
                this.allSavedSearches = this.dmsConnection.GetChildEntries(null, FileSystemEntryType.SavedSearch).Entries ?? new FileSystemEntry[0];
                this.savedSearchFolderNameToId = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var ss in this.allSavedSearches)
                {
                    this.savedSearchFolderNameToId.Add(ss.Name, ss.Id);
                }
            }
            catch (Exception ex)
            {
                Logging.WriteError("Fehler beim Lesen der Suchauftragsordner:", ex);
            }
        }

        return this.allSavedSearches;
    }

    /// <summary>
    /// Null until GetRootEntries has loaded the saved searches.
    /// </summary>
    internal IDictionary<string, string> GetEntryIdsByName()
    {
        return this.savedSearchFolderNameToId;
    }

    internal MetaField[] GetMetaFields()
    {
        if (this.metaFields == null)
        {
            // Fetches field data for the ids of all root saved searches in one call and caches it
            // until Logout.
            this.metaFields = this.dmsConnection.GetFieldData(this.GetRootEntries().Select(it => it.Id).ToArray());
        }

        return this.metaFields;
    }
    #endregion
    #region Helfer

    /// <summary>
    /// Vergleich zweier Dictionaries anhand von Schlüsseln und Werten
    /// </summary>
    internal static bool SettingsEqual(Dictionary<string, string> d1, IDictionary<string, string> d2)
    {
        if (d1 == null)
            return d2 == null;

        if (d2 == null)
            return false;

        if (d1.Count != d2.Count)
            return false;

        foreach (var kvp in d1)
        {
            if (!d2.ContainsKey(kvp.Key))
                return false;

            if (string.Compare(kvp.Value, d2[kvp.Key]) != 0)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Erstellt einen vollen Pfad ausgehend von dir und stellt sicher das solche Ordner existieren. In dieser Funktion wird nur ein Cache benutzt um
    /// die resultierende Pfads-ID zu erhalten
    /// </summary>
    /// <param name="createFolder">Falls true wird ein nicht vorhandener Ordner angelegt</param>
    /// <param name="path">Voller Pfad der erstellt werden soll. Pfadangabe erfolgt immer relativ zum Root-Ordner. Die Angabe des Root-Ordner-Namens entfällt also in dieser Funktion</param>
    /// <param name="doThrow">Falls true, wird ein Fehler protokolliert falls das Verzeichnis nicht vorhanden ist</param>
    internal string ResolveFolderId(bool createFolder, string path, bool doThrow)
    {
        // Splits the path from its end, e.g. "A\B\C" gives "C", then "B", then "A", and stops when
        // the directory part is empty; empty file names from trailing separators are skipped.
        var pathList = new List<string>();

        while (!string.IsNullOrEmpty(path))
        {
            try
            {
                var fileName = Path.GetFileName(path);
                if (!string.IsNullOrEmpty(fileName))
                    pathList.Add(fileName);

                path = Path.GetDirectoryName(path);
            }
            catch (Exception ex)
            {
                Logging.WriteError("Ungültiger Pfad-Wert!\r\nPfad: " + path + "\r\n", ex);

                return null;
            }
        }
        // Reversed to root-first order, [A, B, C], and turned into a key made of the root marker
        // followed by each segment, each preceded by that marker.
        pathList.Reverse();
        var pathListKey = GetPathListKey(pathList.ToArray());

        // A full cache hit returns the cached folder id but throws when its child listing was
        // denied or could not be read.
        if (folderCache.ContainsKey(pathListKey))
        {
            var result = folderCache[pathListKey];
            if (result.GetCreatedEntries().PermissionDenied || result.GetCreatedEntries().Entries == null)
                throw new Exception(String.Format(Resources.noAccessOrDoesNotExist, pathListKey));
            return result.GetSourcePath();
        }

        string resultFolderId = Resources.DMSRootFolderId;
        var pathListIndex = 0;
        // Looks for the longest cached prefix, from Count-1 segments down to 1; for [A, B, C] it
        // tries [A, B], then [A]. If [A, B] is cached, the walk below resumes at index 2 with that
        // folder id; with no hit it starts at the root id.
        for (int i = pathList.Count - 1; i >= 1; i--)
        {
            pathListKey = GetPathListKey(pathList.Take(i).ToArray());
            if (folderCache.ContainsKey(pathListKey))
            {
                resultFolderId = folderCache[pathListKey].GetSourcePath();
                pathListIndex = i;
                break;
            }
        }
        
        // The root is cached under the root marker alone, which is also the key of an empty
        // segment list, so a later empty path is answered by the full-hit branch above.
        if(!folderCache.ContainsKey(Resources.DMSRootFolder))
        {                
            var rootEntry = new EntriesSnapshot();
            rootEntry.SetSourcePath(Resources.DMSRootFolderId);
            this.folderCache.Add(Resources.DMSRootFolder, rootEntry);
            RefreshCacheEntry(Resources.DMSRootFolderId, true, false);
        }

        var pathFolderInfo = GetPathListKey(pathList.Take(pathListIndex).ToArray());
        // Each remaining segment is resolved under the previous folder id and cached under the
        // growing path; the first segment that cannot be found or created ends the walk with null.
        for (int i = pathListIndex; i < pathList.Count; i++)
        {
            pathFolderInfo = ImportExtensions.TrimTrailingSeparators(UtilityFunctions.PathJoin(pathFolderInfo, pathList[i]));
            resultFolderId = InternalEnsureFolder(resultFolderId, pathList[i], createFolder, pathFolderInfo, doThrow);
            if (resultFolderId == null)
                return null;
        }


        return resultFolderId;
    }

    private string GetPathListKey(string[] pathList)
    {
        // A null list yields just the root marker, as an empty array does.
        return Resources.DMSRootFolder + (pathList != null ? string.Join(Resources.DMSRootFolder, pathList) : string.Empty);
    }

    /// <summary>
    /// Stellt sicher das der Ordner unterhalb des übergeordneten Ordners existiert. Der Cache wird aufgebaut falls das benötigt wird.
    /// </summary>
    /// <param name="parentId">Id des übergeordneten DMS-Ordners</param>
    /// <param name="folderName">Name des gesuchten Ordners</param>
    /// <param name="createFolder">Falls true wird ein nicht vorhandener Ordner angelegt</param>
    /// <param name="pathList">Voller Pfad des Ordners, zugleich Schlüssel im Cache</param>
    /// <param name="doThrow">Falls true, wird ein Fehler protokolliert falls das Verzeichnis nicht vorhanden ist</param>
    private string InternalEnsureFolder(string parentId, string folderName, bool createFolder, string pathList, bool doThrow)
    {
        // Subfolders come from the cached snapshot when the parent is cached, otherwise from the
        // server; a denied or unreadable listing throws instead of returning null.
        string resultFolderId = folderName;
        var parentFolder = GetEntries(parentId);
        if (parentFolder.PermissionDenied || parentFolder.Entries == null)
            throw new Exception(String.Format(Resources.noAccessOrDoesNotExist, pathList));

        // Es kommt auch vor das der CI kleingeschrieben ist wir müssen daher einen CI-Vergleich durchführen
        if (parentFolder.Entries.Any(it => it.Name.ToLower() == resultFolderId.ToLower()))
        {
            // A match is cached under the full path and its own subfolder list is loaded at once,
            // so the next segment can be resolved from the cache.
            string folderId = parentFolder.Entries.First(it => it.Name.ToLower() == resultFolderId.ToLower()).Id;
            var folderEntry = new EntriesSnapshot();
            folderEntry.SetSourcePath(folderId);
            this.folderCache.Add(pathList, folderEntry);
            RefreshCacheEntry(folderId, true, false);

            return folderId;
        }
        else
        {
            if (createFolder)
            {
                // A folder is created only when the parent lists a credential carrying the
                // CanCreateFolder flag; otherwise an error is logged and null returned.
                if (HasCredential(Credential.CanCreateFolder, parentFolder.Credentials))
                    return CreateFolder(parentId, folderName, pathList);
                else
                {
                    Logging.WriteError(Resources.noAccessOrDoesNotExist2, new[] { pathList });
                    return null;
                }
            }
            else
            {
                // doThrow only controls logging here; a missing folder always returns null.
                if (doThrow)
                    Logging.WriteError(Resources.pathNotPresent, new[] { pathList });

                return null;
            }
        }
    }

    private string CreateFolder(string parentId, string folderName, string pathList)
    {
        string resultFolderId = folderName;

        try
        {
            // Refuses with a logged error and null when the parent already holds a file entry of
            // the same name, compared case-insensitively.
            if (this.dmsConnection.GetChildEntries(parentId, FileSystemEntryType.File).Entries.Any(it => it.Name.ToLower() == resultFolderId.ToLower()))
            {
                Logging.WriteError(Resources.folderAlreadyExists, new[] { pathList });
                return null;
            }

            resultFolderId = this.dmsConnection.CreateFolder(parentId, new FolderInfo { Name = resultFolderId, Configuration = new Dictionary<string, string>() });
            Logging.WriteInfo(Resources.successfullyCreatedFolder, new[] { pathList });

            // Die Caches aktualisieren
            var folderEntry = new EntriesSnapshot();
            folderEntry.SetSourcePath(resultFolderId);
            // The new folder is cached and its subfolders loaded, and the parent's subfolder list
            // is reloaded so later lookups see the new folder.
            this.folderCache.Add(pathList, folderEntry);
            RefreshCacheEntry(resultFolderId, true, false);
            RefreshCacheEntry(parentId, true, false);

            return resultFolderId;
        }
        catch (Exception ex)
        {
            // Any failure while checking, creating or caching is logged and returns null, so
            // ResolveFolderId stops there.
            Logging.WriteError(Resources.directoryNotCreated + pathList + "\".", ex);

            return null;
        }
    }

    private bool HasCredential(Credential credential, Credential[] receveidCredentials)
    {
        // Credentials are flags: an entry matches when it shares any bit with the requested one. A
        // null array means no credentials.
        return receveidCredentials != null && receveidCredentials.Any(it => (it & credential) != 0);
    }

    /// <summary>
    /// Aktualisiert die Caches anhand der angegebenen ID
    /// </summary>
    /// <param name="folderId">Id des DMS-Ordners zum aktualisieren der Caches</param>
    /// <param name="refreshFolders">Bool der angibt ob der Folder-Cache aktualisiert werden soll (true) oder nicht (false)</param>
    /// <param name="refreshFiles">Bool der angibt ob der Files-Cache aktualisiert werden soll (true) oder nicht (false)</param>
    internal void RefreshCacheEntry(string folderId, bool refreshFolders, bool refreshFiles)
    {
        // Only the first cache entry holding this folder id is refreshed; an id that is not cached
        // is ignored. File lists are reloaded only when refreshFiles is true.
        foreach (var kvp in this.folderCache)
        {
            if (kvp.Value.GetSourcePath() == folderId)
            {
                if (refreshFolders)
                    kvp.Value.SetCreatedEntries(this.dmsConnection.GetChildEntries(folderId, FileSystemEntryType.Folder));

                if (!refreshFiles)
                    break;

                kvp.Value.SetUpdatedEntries(this.dmsConnection.GetChildEntries(folderId, FileSystemEntryType.File));

                break;
            }
        }
    }

    /// <summary>
    /// Liefert die Ordner eines DMS-Ordners. Ist der Ordner im Cache vorhanden, wird der Cache benutzt
    /// </summary>
    /// <param name="folderId">Id des DMS-Ordners eine Bestimmung der Unterordner</param>
    internal EntriesResult GetEntries(string folderId)
    {
        // A cached folder returns its stored subfolder list; an uncached one is queried live and
        // the result is not cached.
        foreach (var kvp in this.folderCache)
        {
            if (kvp.Value.GetSourcePath() == folderId)
            {
                return kvp.Value.GetCreatedEntries();
            }
        }

        return this.dmsConnection.GetChildEntries(folderId, FileSystemEntryType.Folder);
    }

    /// <summary>
    /// Liefert die Dateien eines DMS-Ordners. Der Cache dabei entweder befüllt falls er vorher noch nicht vorhanden war oder aber er wird benutzt (falls vorhanden)
    /// </summary>
    /// <param name="folderId">Id des DMS-Ordners eine Bestimmung der Dateien</param>
    internal EntriesResult GetFileEntries(string folderId)
    {
        foreach (var kvp in this.folderCache)
        {
            if (kvp.Value.GetSourcePath() == folderId)
            {
                // The file list is fetched on first use and then reused until RefreshCacheEntry
                // reloads it with refreshFiles set.
                if (kvp.Value.GetUpdatedEntries() == null)
                    kvp.Value.SetUpdatedEntries(this.dmsConnection.GetChildEntries(folderId, FileSystemEntryType.File));
                return kvp.Value.GetUpdatedEntries();
            }
        }

        return this.dmsConnection.GetChildEntries(folderId, FileSystemEntryType.File);
    }

    /// <summary>
    /// Liefert FolderInfo eines DMS-Ordners. Der Cache dabei entweder befüllt falls er vorher noch nicht vorhanden war oder aber er wird benutzt (falls vorhanden)
    /// </summary>
    /// <param name="folderId">Id des DMS-Ordners für Abfrage der FolderInfo</param>
    internal FolderInfo GetFolderInfo(string folderId)
    {
        FolderInfo result;
        // The folder info is fetched once per id and reused until the next Login or Logout
        // replaces the cache.
        if (!folderInfoCache.TryGetValue(folderId, out result))
        {
            result = this.dmsConnection.GetFolder(folderId);
            folderInfoCache.Add(folderId, result);
        }
        return result;
    }

    /// <summary>
    /// Setzt die FolderInfo im Cache und speichert sie im DMS
    /// </summary>
    /// <param name="folder">FolderInfo des DMS-Ordners</param>
    internal void SaveFolderInfo(FolderInfo folder)
    {
        // The cache is updated before the server write, so it holds the new value even if
        // ModifyFolder throws.
        if (folderInfoCache.ContainsKey(folder.Id))
            folderInfoCache[folder.Id] = folder;
        else
            folderInfoCache.Add(folder.Id, folder);

        // The lock on the folder id is held only for the ModifyFolder call and released when the
        // using block ends.
        using (this.dmsConnection.AcquireLock(new string[] { folder.Id }, false, false))
        {
            this.dmsConnection.ModifyFolder(folder);
        }
    }

    static public string ResolveServerName(IConfig config)
    {
        // A non-empty DefaultLanguage setting is returned as it stands; only when it is empty does
        // the program's instance id serve instead.
        var lang = config.GetStringSetting(ConfigProps.DefaultLanguage, string.Empty);
        if(!string.IsNullOrEmpty(lang))
            return lang;

        return Program.GetInstanceId();
    }

    static public IConfig GetImportSection(IConfig config)
    {
        // Throws when the DMS section is absent or has no User setting; otherwise returns that
        // section.
        if (!config.HasSection(ConfigProps.DMS))
            throw new Exception(Resources.dmsConfigNotFound);

        var dmsConfigSection = config.GetSection(ConfigProps.DMS);
        if (!dmsConfigSection.HasSetting(ConfigProps.User))
            throw new Exception(Resources.pluginConfigNotFound);

        return dmsConfigSection;
    }
    #endregion
}
