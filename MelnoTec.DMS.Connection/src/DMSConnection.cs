using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;
using System.Text.RegularExpressions;
using MelnoTec.Common;
using MelnoTec.DMS.Connection.Types;
using System.Threading.Tasks;
using System.Reflection;

namespace MelnoTec.DMS.Connection
{
    /// <summary>
    /// Base class for all operations on a specific server using the DMSConnection library. ALl DMSConnection classes are derived from this class.
    /// </summary>
    public abstract class DMSConnection : IDisposable
    {
        private string m_apiKey;

        /// <summary>
        /// These strings are capability keys. The names stand for the feature, while the string
        /// values are what is compared.
        /// </summary>
        public static readonly string SUPPORTS_LINKS = "link_support";
        public static readonly string NO_TABLE_METAFIELD = "no_table_metafield";
        public static readonly string NO_PUSH_SETTINGS = "no_push_settings";
        public static readonly string NO_MENU_BACKGROUND = "no_menu_background";
        public static readonly string NO_QUERY_SELECTED_CONFIGPARTS = "no_query_selected_configparts";
        public static readonly string NO_META_DATA_TYPE_DATETIME = "no_meta_data_type_datetime";
        public static readonly string NO_SUBFILES = "no_subfiles";
        public static readonly string NO_DATE_COMPARISON_ON_SEARCH_EXPRESSION = "no_date_comparison_on_search_expression";
        public static readonly string NO_VIRTUAL_GROUPS = "no_virtual_groups";
        public static readonly string NO_OUTLOOK_REFERENCE_FIELDS_FOR_ACTIONS = "no_outlook_reference_fields_for_actions";
        public static readonly string NO_MAILFIELDLIST_V1 = "no_mailfieldlist_v1";
        public static readonly string NO_META_DATA_TYPE_YESNO = "no_meta_data_type_yesno";
        public static readonly string NO_MAILFIELDLIST_V2 = "no_mailfieldlist_v2";
        public static readonly string NEW_LINK_STYLE = "old_link_style";
        public static readonly string NO_SERVER_TEMP_FILES = "no_server_temp_files";
        public static readonly string NO_TRANSLATION = "no_translation";
        public static readonly string NO_ELASTICSEARCH_SORTING = "no_elasticsearch_sorting";

		public static readonly string NO_CUSTOM_CREDENTIAL_TYPE = "no_custom_credential_type";
        public static readonly string DESTROY_ACTION = "destroy_action";
        public static readonly string RECENT_EDITS = "recent_edits";
        public static readonly string FAVORITE_CHANGE_NOTIFICATIONS = "favorite_change_notifications";
        public static readonly string DMS_PARAMETERS = "allow_dms_parameter_change";
        public static readonly string CURRENT_LANGUAGE_UPDATE = "allow_current_language_update";
        public static readonly string DASHBOARD = "dashboard";
        public static readonly string NO_RECENT_EDIT_NOTIFY = "no_recent_edit_notify";
        public static readonly string NO_OAUTH_EMAIL = "no_oauth_email";
        public static readonly string SCAN_IMPORT = "scan_import";
        public static readonly string NO_SMIME = "no_smime";
        public static readonly string NO_SCANREF_PASS = "no_scanref_pass";
        public static readonly string EXTENDED_FOLDER_CONFIG = "extended_folder_config";
        public static readonly string MAIL_SERVER_CONFIG = "mail_server_config";
        public static readonly string DEVICE_MANAGEMENT = "device_management";
        public static readonly string TWO_FACTOR_AUTH = "two_factor_auth";
        public static readonly string SYNCED_PDF_PREVIEWS = "synced_pdf_previews";
        public static readonly string FILE_IMPORT_DATE = "file_import_date";
        public static readonly string INFIX_SEARCH = "infix_search";
        // Configuration permissions the desktop client asks for
        public static readonly string ALLOW_UPLOAD_LANGUAGE_FILES = "allow_upload_language_files";
        public static readonly string ALLOW_DOWNLOAD_LANGUAGE_FILES = "allow_download_language_files";
        public static readonly string UPLOAD_MASSEARCH = "upload_massearch";
        public static readonly string UPLOAD = "upload";
        public static readonly string PERMISSION_SET = "permission_set";
        public static readonly string PERMISSION_SECRET_SERVICES = "permission_secret_services";
        // Rights the desktop client checks on folders (writing into / reading a folder)
        public const Types.Credential CRED_FOLDER_WRITE = Types.Credential.ModifyFolder, CRED_FOLDER_READ = Types.Credential.ReadFolder;
        public static readonly string BACKUPS = "backups";
        public static readonly string SEARCH_CATALOG = "search_catalog";
        public static readonly string DMS_PLUGIN_AUTHORING = "dms_plugin_authoring";
        public static readonly string SYSTEM_PARTNER = "system_partner";
        public static readonly string FAVORITE_ACTION = "favorite_action";
        public static readonly string CAN_WRITE_METAFIELDS = "can_write_metafields";
        public static readonly string CAN_READ_METAFIELDS = "can_read_metafields";
        public static readonly string ACTION_DATEV_EXPORT = "action_datev_export";
        /// <summary>Id of the server's root folder (the parent of its top-level entries).</summary>
        public static readonly string SERVER_ROOT = "";
        /// <summary>Name of the DMS's own login provider in password policy lists.</summary>
        public static readonly string AUTH_PROVIDER_DMS = "dms";

        /// <summary>
        /// Search options (keys of the options passed to PerformSearch) that the server search
        /// reads by their presence.
        /// </summary>
        public static readonly string SearchFallthroughOption = "fallthrough";
        public static readonly string SearchMetaSessionOption = "metasession";



		/// <summary>
		/// One entry of a multi-file download. Hash is the expected content hash and StatusMessage
		/// carries the per-file result.
		/// </summary>
		public struct MultiDownloadElement
		{
			public string FileId;
			public string Version;
			public string StatusMessage;
			public byte[] Hash;
		}

        /// <summary>
        /// Called once per downloaded element, with that element's data stream.
        /// </summary>
        internal delegate void MultiFileDownloadDelegate(MultiDownloadElement id, Stream data);

        #region Abstract members

        public abstract ConnectionStatus Status { get; }
        public abstract string ServerUserId { get; }
        public abstract string ConnectionId { get; }
        public abstract string Name { get; set; }
        public abstract string Uri { get; }
        public abstract string UserName { get; }
        public abstract string UserDisplayName { get; }
        public abstract string WarnTextDiskQuota { get; }

        internal abstract CredObject[] GetCredObjectsInternal(string parent, CredObjectType[] types);
        internal abstract CredRule[] GetCredRulesInternal(string obj, out bool stopInheritance, out bool? hideInaccesible);
        internal abstract void SaveCredRulesInternal(string obj, CredRule[] rules, bool stopInheritance, bool? hideInaccessible, string sourceName, string sourceDisplayName);
        internal abstract void SaveCredRulesInternal(SaveRulesInfo[] saveRulesInfo);
        internal abstract Credential[] GetCredentialsInternal(string obj);
        internal abstract CredRule[] GetConnectionRulesInternal();
        internal abstract void SaveConnectionRulesInternal(CredRule[] rules);
        internal abstract IEnumerable<Credential> GetConnectionCredentialsInternal();
        internal abstract IEnumerable<SavedLogin> GetSavedLoginsInternal();
        internal abstract void DropSavedLoginsInternal(SavedLogin[] logins);
        internal abstract QueryableResult<IDashboardEntry> GetDashboardInternal();
        internal abstract DateTime GetDashboardLastChangedInternal();
        internal abstract Task<DateTime> GetDashboardLastChangedInternalAsync();
        internal abstract void LoginInternal(IProgressStatus progress, string username, string password, string secondFactor, params LoginParameter[] param);
        internal abstract void ChangePasswordInternal(string username, string oldPassword, string newPassword, string secondFactor, params LoginParameter[] param);
        internal abstract Notification[] GetJobNotificationsInternal(int jobId);
        internal abstract void CancelBackgroundJobInternal(int jobId);
        internal abstract void ResumeBackgroundJobInternal(int jobId, Dictionary<string, string> arguments);
        internal abstract void DisconnectInternal(bool dropSavedCredentials);
        internal abstract ServerInformations GetServerInformationInternal();
        internal abstract Task<ServerInformations> GetServerInformationInternalAsync();
        internal abstract string CreateImpersonalisationTokenInternal(string requesterSessionId, string applicationName, string requester, string requesterDisplayName, TimeSpan lifeTime);
        internal abstract void DropImpersonalisationTokensInternal(string[] tokens);
        internal abstract void DropApplicationImpersonalisationTokensInternal(string applicationName);
        internal abstract void ImpersonateInternal(string token, string applicationName);
        internal abstract EntryLock AcquireNamedLockInternal(string name);
        internal abstract void UpdateLanguagesInternal(LanguageSettings languageSettings);
        internal abstract void UpdateCurrentClientLanguageInternal(string language);
        internal abstract ConfigurationPart[] GetConfigurationPartsInternal(string[] groupIds);
        internal abstract void SetConfigurationPartsInternal(ConfigurationPart[] parts);
        internal abstract IDictionary<string, string> GetConfigurationStringsInternal();
        internal abstract void SetConfigurationStringsInternal(IDictionary<string, string> configurations);
        internal abstract MailConnectionConfiguration GetMailConfigurationInternal();
        internal abstract void SetMailConfigurationInternal(MailConnectionConfiguration mcc);
        internal abstract void GenerateNewMailCertificateInternal(string profileName);
        internal abstract void ModifyDmsParametersInternal(DmsParameters dmsParams);
        internal abstract void SendSystemMailInternal(string To, string[] cc, string[] bcc, string subject, string profile, string language);
        internal abstract SecondFactorInfo InitTwoFactorInternal();
        internal abstract void ConfirmTwoFactorInternal(string code);
        internal abstract void ResetTwoFactorInternal(string userId);
        internal abstract EntriesResult GetChildEntriesInternal(string parent, FileSystemEntryType types);
        internal abstract Task<EntriesResult> GetChildEntriesInternalAsync(string parent, FileSystemEntryType types);
        internal abstract FileSystemEntry[] GetLockedEntriesInternal(FileSystemEntryType types);
        internal abstract Task<FileSystemEntry[]> GetLockedEntriesInternalAsync(FileSystemEntryType types);
        internal abstract FileSystemEntry[] GetEntriesInternal(string[] ids);
        internal abstract Task<FileSystemEntry[]> GetEntriesInternalAsync(string[] ids);
        internal abstract void RenameEntryInternal(string id, string newName);
        internal abstract void MoveEntryInternal(string id, string newName, string newParent, FileSystemEditOptions opt);
        internal abstract EntryLock AcquireLockInternal(string[] item, bool noExceptions, bool customEntry = false);
        internal abstract void AcquirePermanentLockInternal(string groupId, string[] items, string machineId, DateTime? expire);
        internal abstract bool ReleasePermanentLockInternal(string groupId, string[] items, bool noExceptions);
        internal abstract void DropLockInternal(string groupId, string[] items);
        internal abstract string CreateFolderInternal(string parent, FolderInfo info, FileSystemEditOptions opt = FileSystemEditOptions.None);
        internal abstract Task<string> CreateFolderInternalAsync(string parent, FolderInfo info, FileSystemEditOptions opt);
        internal abstract FolderInfo[] GetFoldersInternal(string[] ids);
        internal abstract Task<FolderInfo[]> GetFoldersInternalAsync(string[] ids);
        internal abstract void ModifyFolderInternal(FolderInfo info, FileSystemEditOptions opt);
        internal abstract FileDataInfo[] GetFilesInternal(string[] ids, GetFilesFlag flag = GetFilesFlag.None);
        internal abstract Task<FileDataInfo[]> GetFilesInternalAsync(string[] ids, GetFilesFlag flag = GetFilesFlag.None);
        internal abstract void ModifyFileInternal(FileDataInfo info, FileSystemEditOptions opt);
        internal abstract VersionInfo GetVersionInternal(string id, string version, bool withMetadata = false);
        internal abstract Task<VersionInfo> GetVersionInternalAsync(string id, string version, bool withMetadata = false);
        internal abstract VersionInfo[] GetVersionsInternal(string[] ids, bool withMetadata = false);
        internal abstract Task<VersionInfo[]> GetVersionsInternalAsync(string[] ids, bool withMetadata = false);
        internal abstract void RemoveFileInternal(string id, bool ignoreDeps);
        internal abstract void RemoveFolderInternal(string id);
        internal abstract void CreateVersionInternal(VersionInfo info, bool keepDate, FileSystemEditOptions opt);
        internal abstract Task CreateVersionInternalAsync(VersionInfo info, bool keepDate, FileSystemEditOptions opt);
        internal abstract void RevertToVersionInternal(string id, string version, FileSystemEditOptions opt);
        internal abstract void ArchiveFileInternal(string id, DateTime expirationDate, bool keepDate, FileSystemEditOptions opt);
        internal abstract string CreateLinkInternal(string parent, string source, string name);
        internal abstract void RemoveLinkInternal(string id);
        internal abstract void AddFavoriteInternal(string id);
        internal abstract void RemoveFavoriteInternal(string id);
        internal abstract void EnableFavoriteChangeNotificationsInternal(string id);
        internal abstract void DisableFavoriteChangeNotificationsInternal(string id);
        internal abstract string AddQueryInternal(QueryEntry query);
        internal abstract void RemoveQueryInternal(string id);
        internal abstract QueryEntry[] GetQueriesInternal(string id = null);
        internal abstract FileSystemEntry[] GetFavoritesInternal(FileSystemEntryType types);
        internal abstract Task<FileSystemEntry[]> GetFavoritesInternalAsync(FileSystemEntryType types);
        internal abstract string[] GetUserNotificationFavoritesInternal();
        internal abstract Task<string[]> GetUserNotificationFavoritesInternalAsync();
        internal abstract FileSystemEntry[] GetRecentEditsInternal();
        internal abstract Task<FileSystemEntry[]> GetRecentEditsInternalAsync();
        internal abstract int CopyEntriesInternal(IProgressStatus progress, string[] ids, string destination, FileSystemEditOptions opt);
        internal abstract int DeleteEntriesInternal(string[] ids);
        internal abstract int DestroyEntriesInternal(string[] ids, bool ignoreDependencies, string comment);
        internal abstract PathResult ResolvePathInternal(string path);
        internal abstract void DownloadToStreamInternal(IProgressStatus progress, string fileId, string version, Stream stream, byte[] hash, bool reloadHash = false);
        internal abstract string CreateFileInternal(IProgressStatus progress, string parentId, string name, Stream stream, FieldData[] metadata, FileSystemEditOptions opt = FileSystemEditOptions.None, FileImportDates importDates = null);
        internal abstract void UpdateFileInternal(IProgressStatus progress, string fileId, Stream stream, FileSystemEditOptions opt = FileSystemEditOptions.None);
        internal abstract void MultiFileDownloadInternal(IProgressStatus progress, MultiDownloadElement[] elements, MultiFileDownloadDelegate fileDownload, Func<bool> cancel);
        internal abstract int DMSXImportInternal(string parent, Stream stream, string password);
        internal abstract string ParseDMSXImportResultInternal(int type, int code, string message);
        internal abstract void OcrFileInternal(string id);
        internal abstract BackgroundTask<ScanImportResult> ScanImportInternal(Stream stream, string scanRef);
        internal abstract string CreateFieldInternal(string parentId, MetaField field);
        internal abstract MetaField[] GetFieldDataInternal(string[] ids);
        internal abstract string CreateFieldGroupInternal(string parentId, string name);
        internal abstract void RemoveFieldInternal(string id);
        internal abstract void RemoveFieldGroupInternal(string id);
        internal abstract void UpdateFieldDataInternal(MetaField field);
        internal abstract FolderInfo[] GetFoldersWithFieldInternal(string fieldId);
        internal abstract IEnumerable<SearchFileResult> PerformSearchInternal(string query, Dictionary<string, string> options);
        internal abstract string CreateGroupInternal(UserManagementGroup group);
        internal abstract string CreateUserInternal(UserManagementUser user);
        internal abstract void CreatePasswordPolicyInternal(UserManagementPasswordPolicy pwdPolicy);
        internal abstract void DeleteGroupInternal(string groupID);
        internal abstract void DeleteUserInternal(string userID);
        internal abstract void DeletePasswordPolicyInternal(string pwdPolicyName);
        internal abstract void ModifyGroupInternal(UserManagementGroup group);
        internal abstract void ModifyUserInternal(UserManagementUser user);
        internal abstract void ModifyPasswordPolicyInternal(UserManagementPasswordPolicy pwdPolicy);
        internal abstract void UnlockUserInternal(string userID);
        internal abstract UserManagementGroup[] GetAllGroupsInternal();
        internal abstract UserManagementPasswordPolicy[] GetAllPasswordPoliciesInternal();
        internal abstract UserManagementUser[] GetAllUserInternal();

        #endregion

        /// <summary>
        /// Method to be called before any other DMSConnection function to assign an API key, if needed. Multiple calls to this function will simply replace the previous key.
        /// </summary>
        /// <param name="apiKey">The API key</param>
        public static void InitializeAPI(string apiKey)
        {
            // Null is stored as an empty string, so later string operations on the key never see
            // null.
            s_staticApiKey = apiKey ?? "";
        }

        /// <summary>
        /// Method to create an API identifier.
        /// </summary>
        public string APIIdent
        {
            get
            {
                // A key passed to the constructor takes priority over the process-wide key from
                // InitializeAPI. An empty or null instance key falls back to the static one.
                if (!String.IsNullOrEmpty(m_apiKey))
                    return GetApiIdent(m_apiKey);

                // s_staticApiKey is never null, because both its initializer and InitializeAPI
                // store "" in place of null, so ToLower in GetApiIdent cannot fail here.
                return GetApiIdent(s_staticApiKey);
            }
        }

        /// <summary>
        /// Builds a fresh identifier on every call. A new GUID is the first part, so two reads
        /// never return the same value. The second part is a SHA1 hash over the first part plus the
        /// lowercased key, so the key's letter case does not change the result.
        /// </summary>
        private static string GetApiIdent(string apiKey)
        {
            // The random GUID acts as a per-request salt: the hash can be checked against the same
            // key without the key itself being sent.
            Guid socialID = Guid.NewGuid();
            string first = UtilityFunctions.ToHexString(socialID.ToByteArray());
            // The key is lowercased before hashing, so "ABC" and "abc" give the same identifier
            // for the same GUID.
            string second = UtilityFunctions.ToHexString(Hash.CalculateHash(first + apiKey.ToLower(), HashType.SHA1));
            return first + second;
        }

        /// <summary>
        /// The apiKey passed here overrides the static key for this instance only. Null or empty
        /// falls back to the key from InitializeAPI.
        /// </summary>
        public DMSConnection(string appId, string apiKey = null)
        {
            m_apiKey = apiKey;
            AppId = appId;
        }

        /// <summary>
        /// The finalizer still tries to disconnect if Dispose was never called. It runs on the
        /// finalizer thread at an unpredictable time.
        /// </summary>
        ~DMSConnection()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose the finalizer is not needed, so it is suppressed and does
            // not try to disconnect a second time.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Called from both Dispose and the finalizer. It only ends the server session, and only
        /// when this object owns it. All exceptions are swallowed, because throwing from a
        /// finalizer or Dispose would end the process or hide the original error.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                // Connections that do not own their session must not end it, because another owner
                // is still using it.
                if (Connected && !NoSessionOwner)
                    Disconnect(false);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Derived classes return true when the session belongs to someone else, which stops
        /// Dispose from disconnecting it.
        /// </summary>
        public virtual bool NoSessionOwner { get { return false; } }

        /// <summary>
        /// Returns true if this object is connected to a server
        /// </summary>
        public virtual bool Connected
        {
            get
            {
                // Any status other than Disconnected counts as connected, including a session whose
                // server has not answered for a while (NoConnectionLevel1/2, NoConnection).
                return Status != ConnectionStatus.Disconnected;
            }
        }

        /// <summary>
        /// Returns true if the last connection attempt was interrupted by a network error
        /// </summary>
        public virtual bool LastConnectFailed
        {
            get { return false; }
            protected set { }
        }

        /// <summary>
        /// Never null at construction, so Configuration can be read before any login has loaded the
        /// server configuration.
        /// </summary>
        ConnectionConfiguration m_configuration = new ConnectionConfiguration();
        /// <summary>
        /// The configuration of this connection
        /// </summary>
        public virtual ConnectionConfiguration Configuration
        {
            get { return m_configuration; }
            internal set { m_configuration = value; }
        }

        /// <summary>
        /// Also non-null from the start. It only holds server data after it has been loaded or set.
        /// </summary>
        MailConnectionConfiguration m_mailConfiguration = new MailConnectionConfiguration();
        public virtual MailConnectionConfiguration MailConfiguration
        {
            get { return m_mailConfiguration; }
            internal set { m_mailConfiguration = value; }
        }

        /// <summary>
        /// AppId of this application
        /// </summary>
        public string AppId { get; private set; }

        /// <summary>
        /// Returns a list of configuration parts from the server
        /// </summary>
        /// <param name="groupIds">List of group IDs that shall be filtered. Only configuration parts that belong to one of these groups will be returned. You can pass "null" to disable filtering.</param>
        /// <returns>The configuration parts of the server</returns>
        public ConfigurationPart[] GetConfigurationParts(string[] groupIds)
        {
            try
            {
                return GetConfigurationPartsInternal(groupIds);
            }
            catch (Exception e)
            {
                // The same pattern appears in every public wrapper: errors the library recognises
                // are converted to its own exception types, and anything else is rethrown with
                // "throw;" so the original stack trace is kept.
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Modifies a set of configuration parts on the server
        /// </summary>
        /// <param name="parts">The new configuration parts. Each GroupId + Id combination must match an already existing configuration part, otherwise this will throw a DMSException</param>
        public void SetConfigurationParts(ConfigurationPart[] parts)
        {
            try
            {
                SetConfigurationPartsInternal(parts);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        public IDictionary<string, string> GetConfigurationStrings()
        {
            try
            {
                return GetConfigurationStringsInternal();
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        public void SetConfigurationStrings(IDictionary<string, string> configurations)
        {
            try
            {
                SetConfigurationStringsInternal(configurations);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Gets the mail configuration of the server (requires Credential.ModifyMailConfiguration)
        /// </summary>
        /// <returns>The mail configuration</returns>
        public MailConnectionConfiguration GetMailConfiguration()
        {
            try
            {
                return GetMailConfigurationInternal();
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Modifies the mail configuration of the server
        /// </summary>
        /// <param name="mcc">The new mail configuration</param>
        public void SetMailConfiguration(MailConnectionConfiguration mcc)
        {
            try
            {
                SetMailConfigurationInternal(mcc);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Generates a new certificate for S/MIME for the specified mail profile. Note that the response times of the server may be a lot longer than normally. In case of certain errors, the server retries executing this function after a delay.
        /// </summary>
        /// <param name="profileName">Name of the mail profile</param>
        public void GenerateNewMailCertificate(string profileName)
        {
            try
            {
                GenerateNewMailCertificateInternal(profileName);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Creates a session where a specified user is the "server user Id". All sessions created by the impersonated user can be invalidated
        /// by using the requesterSessionId as requester.
        /// </summary>
        /// <param name="requesterSessionId">Current ServerUserId property of the DMSConnection that will impersonate the specified user</param>
        /// <param name="applicationName">Name of the application</param>
        /// <param name="requester">Internal name of the user the made the request</param>
        /// <param name="requesterDisplayName">Display name of the user that made the request</param>
        /// <param name="lifeTime">Max lifetime of the token</param>
        /// <returns>Impersonation token to be submitted to Impersonate</returns>
        public string CreateImpersonalisationToken(string requesterSessionId, string applicationName, string requester, string requesterDisplayName, TimeSpan lifeTime)
        {
            try
            {
                return CreateImpersonalisationTokenInternal(requesterSessionId, applicationName, requester, requesterDisplayName, lifeTime);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Invalidates a list of impersonation tokens
        /// </summary>
        /// <param name="tokens">List of impersonation tokens</param>
        public void DropImpersonalisationTokens(string[] tokens)
        {
            try
            {
                DropImpersonalisationTokensInternal(tokens);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Invalidates all impersonation tokens that belong to an application
        /// </summary>
        /// <param name="applicationName">Name of the application</param>
        public void DropApplicationImpersonalisationTokens(string applicationName)
        {
            try
            {
                DropApplicationImpersonalisationTokensInternal(applicationName);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Impersonates the current application for another user
        /// </summary>
        /// <param name="token">Impersonation token to use</param>
        /// <param name="applicationName">Name of the application the token was created for</param>
        public void Impersonate(string token, string applicationName)
        {
            try
            {
                ImpersonateInternal(token, applicationName);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Locks a named resource. A named resource is like a distributed mutex. Note that using this command is not needed when creating, moving or downloading files.
        /// The server is already using locking for these actions.
        /// </summary>
        /// <param name="name">Name of the resource to lock</param>
        /// <returns>A EntryLock object with the task of opening and closing the mutex. 
        /// Please make sure that you call EntryLock.Dispose on the returned lock as soon as your exclusive effort has ended</returns>
        public EntryLock AcquireNamedLock(string name)
        {
            try
            {
                return AcquireNamedLockInternal(name);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Modifies some DMS parameters on the server. This function always replaces all set parameters, so make sure to retrieve the original DMS parameters
        /// if you don't want to modify them all.
        /// </summary>
        /// <param name="dmsParams">DMS parameters object</param>
        public void ModifyDmsParameters(DmsParameters dmsParams)
        {
            try
            {
                ModifyDmsParametersInternal(dmsParams);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        public void UpdateLanguages(LanguageSettings languageSettings)
        {
            try
            {
                UpdateLanguagesInternal(languageSettings);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        public void UpdateCurrentLanguage(string language)
        {
            try
            {
                UpdateCurrentClientLanguageInternal(language);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Sends an DMS system mail. If mails are not enabled, this will silently ignore the request.
        /// </summary>
        /// <param name="To">Address to submit the mail to</param>
        /// <param name="cc">Carbon copy addresses</param>
        /// <param name="bcc">Blind carbon copy addresses</param>
        /// <param name="subject">Mail subject</param>
        /// <param name="profile">System Mail profile name</param>
        /// <param name="language">Language used as fallback language</param>
        public void SendSystemMail(string To, string[] cc, string[] bcc, string subject, string profile, string language)
        {
            try
            {
                SendSystemMailInternal(To, cc, bcc, subject, profile, language);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Initializes the two factor authentication (2FA) for the current user. This function generates a setup secret and key.
        /// Note: Two-Factor-Auth (2FA) will be enabled after confirming the 2FA with the correct current code (<see cref="MelnoTec.DMS.Connection.DMSConnection.ConfirmTwoFactor"/>).
        /// </summary>
        /// <returns>Two-Factor-Auth (2FA) informations which needs to be saved by the user (Key, Secret) if 2FA should be used for a different application.</returns>
        public SecondFactorInfo InitTwoFactor()
        {
            try
            {
                return InitTwoFactorInternal();
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Confirms the configured Two-Factor-Auth (2FA) for this user with the correct current code.
        /// Note: Two-Factor-Auth (2FA) will be enabled after confirming the 2FA with the correct current code.
        /// </summary>
        /// <param name="code">Correct, current code of the TOTP</param>
        public void ConfirmTwoFactor(string code)
        {
            try
            {
                ConfirmTwoFactorInternal(code);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Resets the configured Two-Factor-Auth (2FA) for this user.
        /// Note: This will disable and remove the Two-Factor-Auth for this user.
        /// </summary>
        public void ResetTwoFactor()
        {
            try
            {
                // Null selects the current user. The overload that takes a UserManagementUser
                // passes that user's ID instead.
                ResetTwoFactorInternal(null);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Locks a system managed folder for a given item. If noExceptions is true, this function will return null if the item is already locked.
        /// </summary>
        /// <param name="item">The item to lock</param>
        /// <param name="noExceptions">Controls locking conflict behavior</param>
        /// <param name="customEntry">: Use customEntry instead of id</param>
        /// <returns>The Lock object to be passed to DropLock on the respective connection. 
        /// If no item can be locked because custom lock folder are disabled this function may return null instead of passing back an error.
        /// To enable meaningful locking always enable the <i>system managed lock folder</i> option in the client configuration</returns>
        public EntryLock AcquireLock(string[] item, bool noExceptions, bool customEntry = false)
        {
            try
            {
                return AcquireLockInternal(item, noExceptions, customEntry);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Acquires a permanent lock for one or more file system entries (create, rename, move, delete, modify folders and files)
        /// </summary>
        /// <param name="groupId">Group that will protect the lock(s) from being removed (most likely the current process)</param>
        /// <param name="items">List of entries to lock</param>
        /// <param name="machineId">The value of PermanentQueue.GetMachineId()</param>
        /// <param name="expire">Optional expire date, after that the server will not refuse to create the lock(s) anymore and will drop the old lock(s)</param>
        public void AcquirePermanentLock(string groupId, string[] items, string machineId, DateTime? expire)
        {
            try
            {
                AcquirePermanentLockInternal(groupId, items, machineId, expire);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Releases permanent locks of one or more file system entries previously locked by AcquireLock
        /// </summary>
        /// <param name="groupId">Group that protects the lock(s) from being removed</param>
        /// <param name="items">List of entries to release</param>
        /// <param name="noExceptions">If false, this will throw an exception if at least one of the entries is not locked</param>
        /// <returns>Returns true if the entries were locked when passing noExceptions as true.</returns>
        public bool ReleasePermanentLock(string groupId, string[] items, bool noExceptions)
        {
            try
            {
                return ReleasePermanentLockInternal(groupId, items, noExceptions);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Releases a locked entry
        /// </summary>
        /// <param name="groupId">The Locked group of the entries or <i>null</i> to drop all locks within the given entries, independent of which token is used.</param>
        /// <param name="items">Entries locked by this connection</param>
        public void DropLock(string groupId, string[] items)
        {
            try
            {
                DropLockInternal(groupId, items);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Returns all direct child entries of a folder, if configured to all their meta data fields, folder meta data and user defined configuration variables.
        /// To get all entries of all subfolders (recursively), easiliy write them using this function at first for the current directory and then for all sub directories.
        /// </summary>
        /// <param name="parent">ID of the parent directory (not returned in the search result!)</param>
        /// <param name="types">Query for folders, only files, only links or any combination of these</param>
        /// <returns>Return the results of the query and meta data of the parent directory</returns>
        public EntriesResult GetChildEntries(string parent, FileSystemEntryType types)
        {
            try
            {
                return GetChildEntriesInternal(parent, types);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Returns direct child entries of a folder asynchronously, if configured to all their meta data fields, folder meta data and user defined configuration variables.
        /// To get all entries of all subfolders (recursively), easiliy write them using this function at first for the current directory and then for all sub directories.
        /// </summary>
        /// <param name="parent">ID of the parent directory (not returned in the search result!)</param>
        /// <param name="types">Query for folders, only files, only links or any combination of these</param>
        /// <returns>Return the results of the query and meta data of the parent directory</returns>
        public async Task<EntriesResult> GetChildEntriesAsync(string parent, FileSystemEntryType types)
        {
            try
            {
                // The await is inside the try, so failures of the returned task are transformed
                // the same way as synchronous ones. Returning the task without awaiting it would
                // skip this.
                return await GetChildEntriesInternalAsync(parent, types);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Returns all entries of a type that have a lock set on the server.
        /// </summary>
        /// <param name="types">Types of entries to query (Folder, File and/or Link)</param>
        /// <returns></returns>
        public FileSystemEntry[] GetLockedEntries(FileSystemEntryType types)
        {
            try
            {
                return GetLockedEntriesInternal(types);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Returns all entries of a type that have a lock set on the server.
        /// </summary>
        /// <param name="types">Types of entries to query (Folder, File and/or Link)</param>
        /// <returns></returns>
        public async Task<FileSystemEntry[]> GetLockedEntriesAsync(FileSystemEntryType types)
        {
            try
            {
                return await GetLockedEntriesInternalAsync(types);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Returns meta data of one or multiple file system entries
        /// </summary>
        /// <param name="ids">List of entries (can have any mixture of type files and folders)</param>
        /// <returns>Returns a list of entries of the same count as the size of the parameter ids. Any errors of transformation result in null entries that match the original array.</returns>
        public FileSystemEntry[] GetEntries(string[] ids)
        {
            try
            {
                return GetEntriesInternal(ids);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Returns meta data of one or multiple file system entries async
        /// </summary>
        /// <param name="ids">List of entries (can have any mixture of type files and folders)</param>
        /// <returns>Returns a list of entries of the same count as the size of the parameter ids. Any errors of transformation result in null entries that match the original array.</returns>
        public async Task<FileSystemEntry[]> GetEntriesAsync(string[] ids)
        {
            try
            {
                return await GetEntriesInternalAsync(ids);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Returns information about a single folder
        /// </summary>
        /// <param name="id">Path of the folder</param>
        /// <returns>The folder information, or null if the server returned none</returns>
        public FolderInfo GetFolder(string id)
        {
            // Unlike the wrapped members, this call does not transform errors, so server errors
            // arrive in their raw form. If the server returns an empty or null array, the result
            // is null.
            FolderInfo[] folders = GetFoldersInternal(new string[] { id });

            return folders?.FirstOrDefault();
        }

        /// <summary>
        /// Returns information about a single folder async
        /// </summary>
        /// <param name="id">Path of the folder</param>
        /// <returns>The folder information, or null if the server returned none</returns>
        public async Task<FolderInfo> GetFolderAsync(string id)
        {
            // Same single-item shortcut as GetFolder, without exception transformation.
            FolderInfo[] folders = await GetFoldersInternalAsync(new string[] { id });

            return folders?.FirstOrDefault();
        }

        /// <summary>
        /// Returns information about a single file
        /// </summary>
        /// <param name="id">Path of the file</param>
        /// <returns>The file information, or null if the server returned none</returns>
        public FileDataInfo GetFile(string id)
        {
            // Single-file shortcut using the default GetFilesFlag, so no hash is requested.
            FileDataInfo[] folders = GetFilesInternal(new string[] { id });

            return folders?.FirstOrDefault();
        }

        /// <summary>
        /// Returns information about a single file async
        /// </summary>
        /// <param name="id">Path of the file</param>
        /// <returns>The file information, or null if the server returned none</returns>
        public async Task<FileDataInfo> GetFileAsync(string id)
        {
            // Async single-file shortcut. Errors pass through without transformation.
            FileDataInfo[] folders = await GetFilesInternalAsync(new string[] { id });

            return folders?.FirstOrDefault();
        }

        /// <summary>
        /// Moves an entry to a new location and/or with a new name
        /// </summary>
        /// <param name="id">Current path of the entry</param>
        /// <param name="newName">New name (pass <i>null</i> if you do not want to rename the entry)</param>
        /// <param name="newParent">New directory (pass <i>null</i> if you do not want to move the entry and only want to rename it)</param>
        /// <param name="opt">If FileSystemEditOptions.Overwrite is not given, the server will throw an "Already exists" error if "newName" or "newParent" (some part of it) already exists</param>
        public void MoveEntry(string id, string newName, string newParent, FileSystemEditOptions opt = FileSystemEditOptions.None)
        {
            try
            {
                MoveEntryInternal(id, newName, newParent, opt);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Renames an entry to a new name
        /// </summary>
        /// <param name="id">Current path of the entry</param>
        /// <param name="newName">New name</param>
        public void RenameEntry(string id, string newName)
        {
            try
            {
                RenameEntryInternal(id, newName);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Creates a new folder in the filesystem.
        /// </summary>
        /// <param name="parent">ID (path) if the parent of the new folder</param>
        /// <param name="info">Object that defines all required metadata for folder creation (at least a name)</param>
        /// <param name="opt">If <i>FileSystemEditOptions.Overwrite</i> is given and the folder already exists, the current meta data will be replaced by the supplied data</param>
        /// <returns>ID (relative path) of the new folder</returns>
        public string CreateFolder(string parent, FolderInfo info, FileSystemEditOptions opt = FileSystemEditOptions.None)
        {
            try
            {
                return CreateFolderInternal(parent, info, opt);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Creates a new folder in the filesystem.
        /// </summary>
        /// <param name="parent">ID (path) if the parent of the new folder</param>
        /// <param name="info">Object that defines all required metadata for folder creation (at least a name)</param>
        /// <param name="opt">If <i>FileSystemEditOptions.Overwrite</i> is given and the folder already exists, the current meta data will be replaced by the supplied data</param>
        /// <returns>ID (relative path) of the new folder</returns>
        public async Task<string> CreateFolderAsync(string parent, FolderInfo info, FileSystemEditOptions opt = FileSystemEditOptions.None)
        {
            try
            {
                return await CreateFolderInternalAsync(parent, info, opt);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Returns information about one or more folders
        /// </summary>
        /// <param name="ids">List of folder IDs</param>
        /// <returns>Returns a list of entries of the same count as the size of the parameter ids. Any errors of transformation result in null entries that match the original array.</returns>
        public FolderInfo[] GetFolders(string[] ids)
        {
            try
            {
                return GetFoldersInternal(ids);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Returns information about one or more folders async
        /// </summary>
        /// <param name="ids">List of folder IDs</param>
        /// <returns>Returns a list of entries of the same count as the size of the parameter ids. Any errors of transformation result in null entries that match the original array.</returns>
        public async Task<FolderInfo[]> GetFoldersAsync(string[] ids)
        {
            try
            {
                return await GetFoldersInternalAsync(ids);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Modifies a folder on the server
        /// </summary>
        /// <param name="info">Object that defines all required metadata for folder modification (at least an ID)</param>
        /// <param name="opt">If <i>FileSystemEditOptions.Overwrite</i> is given, the supplied custom keys will be *merged* with the current keys, otherewise the current keys will be deleted and replaced</param>
        public void ModifyFolder(FolderInfo info, FileSystemEditOptions opt = FileSystemEditOptions.None)
        {
            try
            {
                ModifyFolderInternal(info, opt);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Returns information about one or more files
        /// </summary>
        /// <param name="ids">List of file IDs</param>
        /// <param name="flag">Set <i>GetFilesFlag.WithHash</i> to return the hashes of the returned files. This option is not needed for reading files, as those function always return the hashes</param>
        /// <returns>Returns a list of entries of the same count as the size of the parameter ids. Any errors of transformation result in null entries that match the original array.</returns>
        public FileDataInfo[] GetFiles(string[] ids, GetFilesFlag flag = GetFilesFlag.None)
        {
            try
            {
                return GetFilesInternal(ids, flag);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Returns information about one or more files async
        /// </summary>
        /// <param name="ids">List of file IDs</param>
        /// <param name="flag">Set <i>GetFilesFlag.WithHash</i> to return the hashes of the returned files. This option is not needed for reading files, as those function always return the hashes</param>
        /// <returns>Returns a list of entries of the same count as the size of the parameter ids. Any errors of transformation result in null entries that match the original array.</returns>
        public async Task<FileDataInfo[]> GetFilesAsync(string[] ids, GetFilesFlag flag = GetFilesFlag.None)
        {
            try
            {
                return await GetFilesInternalAsync(ids, flag);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Modifies a file on the server
        /// </summary>
        /// <param name="info">Object that defines all required metadata for folder modification (at least an ID)</param>
        /// <param name="opt">If <i>FileSystemEditOptions.Overwrite</i> is given, the supplied custom keys will be *merged* with the curent keys, otherewise the current keys will be deleted and replaced</param>
        public void ModifyFile(FileDataInfo info, FileSystemEditOptions opt = FileSystemEditOptions.None)
        {
            try
            {
                ModifyFileInternal(info, opt);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// With withMetadata false, the version's metadata fields are not loaded.
        /// </summary>
        public VersionInfo GetVersion(string id, string version, bool withMetadata = false)
        {
            try
            {
                return GetVersionInternal(id, version, withMetadata);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        public async Task<VersionInfo> GetVersionAsync(string id, string version, bool withMetadata = false)
        {
            try
            {
                return await GetVersionInternalAsync(id, version, withMetadata);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        public VersionInfo[] GetVersions(string[] ids, bool withMetadata = false)
        {
            try
            {
                return GetVersionsInternal(ids, withMetadata);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        public async Task<VersionInfo[]> GetVersionsAsync(string[] ids, bool withMetadata = false)
        {
            try
            {
                return await GetVersionsInternalAsync(ids, withMetadata);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Removes a file from the server
        /// </summary>
        /// <param name="id">ID (path) of the file</param>
        /// <param name="ignoreDeps">Set to enable removal of file if it is saved in reference metadata. Dependencies can only be resolved by the server if a database connection exists.</param>
        public void RemoveFile(string id, bool ignoreDeps)
        {
            try
            {
                RemoveFileInternal(id, ignoreDeps);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Destroys a file that is deleted and not locked and waits for the destruction to complete
        /// </summary>
        /// <param name="id">ID of the file to destroy</param>
        /// <param name="ignoreDeps">Ignore dependencies</param>
        /// <param name="comment">Optional destruction comment</param>
        public void DestroyFile(string id, bool ignoreDeps, string comment = null)
        {
            try
            {
                // A job ID of zero or less means there is no background job to wait for, so the
                // method returns as soon as the request has been accepted.
                int jobid = DestroyEntriesInternal(new string[] { id }, ignoreDeps, comment);
                if (jobid > 0)
                {
                    // wait until the job is completed
                    bool finished = false;
                    // This loop blocks the calling thread until a notification ends the job. It
                    // has no timeout, so it only stops on a finishing, halting or error
                    // notification, or on an exception while polling.
                    while (!finished)
                    {
                        // Polls about twice per second. The delay comes before the first poll, so
                        // even a job that finishes immediately takes at least 500 ms.
                        Thread.Sleep(500);

                        Notification[] notifications = GetJobNotifications(jobid);
                        // A null result means there are no new notifications yet, and the loop
                        // keeps polling.
                        if (notifications != null)
                        {
                            foreach (Notification not in notifications)
                            {
                                switch (not.Type)
                                {
                                    // Start and progress notifications do not change the waiting
                                    // state.
                                    case NotificationType.JobStarted:
                                        break;
                                    case NotificationType.JobProgress:
                                        break;
                                    // A halted job would otherwise stay on the server waiting to
                                    // be resumed. It is cancelled first and then reported as an
                                    // InternalError DMSException with code 106.
                                    case NotificationType.JobHalt:
                                        {
                                            finished = true;
                                            CancelBackgroundJob(jobid);

                                            throw new DMSException(RequestResultType.InternalError, 106, "Destroy file file failed, because its background job was halted unexpectedly", this);
                                        }
                                    case NotificationType.JobFinished:
                                        finished = true;
                                        break;
                                    case NotificationType.JobError:
                                        // The job's own error is thrown, and the catch below
                                        // transforms it if needed.
                                        throw not.Error;
                                    // Any other notification type is treated as the end of the
                                    // job, so that unknown types cannot keep the loop running
                                    // forever.
                                    default:
                                        finished = true;
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Removes a folder from the server with all subfolders and files.
        /// </summary>
        /// <param name="id">ID (relative path) of the folder</param>
        public void RemoveFolder(string id)
        {
            try
            {
                RemoveFolderInternal(id);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Uploads an existing file to the server as new version. Contents of the file do not need to be supplied, but can be to automatically execute backups.
        /// </summary>
        /// <param name="info">Object that defines all required metadata for a version update</param>
        /// <param name="keepDate">If true, modification and creation date of the new version are identical to the current version. 
        /// If false, the modification date is set automatically and the creation date is set automatically if an inheriting version already exists, or is copied from the current version (all requiring the right to change the dates)</param>
        /// <param name="opt">If <i>FileSystemEditOptions.Overwrite</i> is given, the supplied custom keys will be *merged* with the curent keys, otherewise the current keys will be deleted and replaced</param>
        public void CreateVersion(VersionInfo info, bool keepDate = false, FileSystemEditOptions opt = FileSystemEditOptions.None)
        {
            try
            {
                CreateVersionInternal(info, keepDate, opt);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Uploads an existing file to the server as new version async. Contents of the file do not need to be supplied, but can be to automatically execute backups.
        /// </summary>
        /// <param name="info">Object that defines all required metadata for a version update</param>
        /// <param name="keepDate">If true, modification and creation date of the new version are identical to the current version. 
        /// If false, the modification date is set automatically and the creation date is set automatically if an inheriting version already exists, or is copied from the current version (all requiring the right to change the dates)</param>
        /// <param name="opt">If <i>FileSystemEditOptions.Overwrite</i> is given, the supplied custom keys will be *merged* with the curent keys, otherewise the current keys will be deleted and replaced</param>
        public async Task CreateVersionAsync(VersionInfo info, bool keepDate = false, FileSystemEditOptions opt = FileSystemEditOptions.None)
        {
            try
            {
                await CreateVersionInternalAsync(info, keepDate, opt);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Moves a previous version to the current version. Note: this function sets the modification date to "now" (if the permissions are sufficient otherwise the server throws an error) 
        /// or does not change the creation date, depending on if another version than the current version exists.
        /// </summary>
        /// <param name="id">ID (path) of the file</param>
        /// <param name="version">Version to revert to</param>
        /// <param name="opt">Additional configuration switches can be supplied here (see IFileSystemEditOptions) that control access restrictions and notification behavior</param>
        public void RevertToVersion(string id, string version, FileSystemEditOptions opt = FileSystemEditOptions.None)
        {
            try
            {
                RevertToVersionInternal(id, version, opt);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Archives a file and sets an expiration date. This function will throw an error if the expiration date is in the past.
        /// </summary>
        /// <param name="id">ID (path) of the file</param>
        /// <param name="expirationDate">Date and time when the file expires</param>
        /// <param name="keepDate">Set this to true to set the modification date of the archived version to the current one.</param>
        /// <param name="opt">Additional configuration switches can be supplied here (see IFileSystemEditOptions) that control access restrictions and notification behavior</param>
        public void ArchiveFile(string id, DateTime expirationDate, bool keepDate = false, FileSystemEditOptions opt = FileSystemEditOptions.None)
        {
            try
            {
                ArchiveFileInternal(id, expirationDate, keepDate, opt);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Creates a new link to a file or folder
        /// </summary>
        /// <param name="parent">ID of the folder to put the link into</param>
        /// <param name="source">ID of the entry that shall be target of the link</param>
        /// <param name="name">Name of the link (a "pretty" name means using the target's name)</param>
        /// <returns>ID of the new link</returns>
        public string CreateLink(string parent, string source, string name)
        {
            try
            {
                return CreateLinkInternal(parent, source, name);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Removes a link from the filesystem
        /// </summary>
        /// <param name="id">ID (path) of the link</param>
        public void RemoveLink(string id)
        {
            try
            {
                RemoveLinkInternal(id);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Adds a new favorite
        /// </summary>
        /// <param name="id">ID of the file system entry to put in favorites</param>
        public void AddFavorite(string id)
        {
            try
            {
                AddFavoriteInternal(id);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Enables change notifications for a given favorite
        /// </summary>
        /// <param name="id">ID of favorite whose notifications should be enabled</param>
        public void EnableFavoriteChangeNotifications(string id)
        {
            try
            {
                EnableFavoriteChangeNotificationsInternal(id);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Disables change notifications for a given favorite
        /// </summary>
        /// <param name="id">ID of favorite whose notifications should be disabled</param>
        public void DisableFavoriteChangeNotifications(string id)
        {
            try
            {
                DisableFavoriteChangeNotificationsInternal(id);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Removes a favorite from the list of favorites
        /// </summary>
        /// <param name="id">ID to remove from favorites</param>
        public void RemoveFavorite(string id)
        {
            try
            {
                RemoveFavoriteInternal(id);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Adds a quick-access query to the server (at least one QueryPart must be given)
        /// </summary>
        /// <param name="query">Query that shall be available as quick-access</param>
        /// <returns>The ID of the new query object</returns>
        public string AddQuery(QueryEntry query)
        {
            try
            {
                return AddQueryInternal(query);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Removes a stored query from the database
        /// </summary>
        /// <param name="id">ID of the query object to remove, obtained by GetQueries and the id property of the query entry</param>
        public void RemoveQuery(string id)
        {
            try
            {
                RemoveQueryInternal(id);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Gets all available query objects of the current user
        /// </summary>
        /// <param name="id">If null, all queries will be written to the result, otherwise only the query entry with the given ID will be replied</param>
        public QueryEntry[] GetQueries(string id = null)
        {
            try
            {
                return GetQueriesInternal(id);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Returns a list of all favorites in the system, specified by the filter option
        /// </summary>
        /// <param name="types">Favorites types to query (folder, file or link)</param>
        /// <returns>List of favorites</returns>
        public FileSystemEntry[] GetFavorites(FileSystemEntryType types)
        {
            try
            {
                return GetFavoritesInternal(types);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Returns a list of all favorites in the system, specified by the filter option async
        /// </summary>
        /// <param name="types">Favorites types to query (folder, file or link)</param>
        /// <returns>List of favorites</returns>
        public async Task<FileSystemEntry[]> GetFavoritesAsync(FileSystemEntryType types)
        {
            try
            {
                return await GetFavoritesInternalAsync(types);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Returns the IDs and Versions of favorites where notifications are enabled.
        /// </summary>
        /// <returns>List of ID and Version of favorites</returns>
        public string[] GetUserNotificationFavorites()
        {
            try
            {
                return GetUserNotificationFavoritesInternal();
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Returns the IDs and Versions of favorites where notifications are enabled async.
        /// </summary>
        /// <returns>List of ID and Version of favorites</returns>
        public async Task<string[]> GetUserNotificationFavoritesAsync()
        {
            try
            {
                return await GetUserNotificationFavoritesInternalAsync();
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Returns a list of all recently edited entries from the current user. Recent edits are actions (upload new version, upload new file) that were done by the user or
        /// on Outlook client side and not by automatic tasks or other users. Note: This is a UI helper function, it may or may not return all needed objects. Do not treat the result as complete.
        /// </summary>
        /// <returns>List of recent edited entries</returns>
        public FileSystemEntry[] GetRecentEdits()
        {
            try
            {
                return GetRecentEditsInternal();
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Returns a list of all recently edited entries from the current user async
        /// </summary>
        /// <returns>List of recent edited entries</returns>
        public async Task<FileSystemEntry[]> GetRecentEditsAsync()
        {
            try
            {
                return await GetRecentEditsInternalAsync();
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Copies entries (files or folders) to a new destination directory
        /// </summary>
        /// <param name="progress">Progress object</param>
        /// <param name="ids">An array with ID (relative path) of the entries</param>
        /// <param name="destination">Destination directory (entries will keep their name but will be placed in this folder)</param>
        /// <param name="opt">If <i>FileSystemEditOptions.Overwrite</i> is given, entries at destination will be overwritten</param>
        /// <returns>A job ID of a background job to be retrieved by GetJobNotifications</returns>
        public int CopyEntries(IProgressStatus progress, string[] ids, string destination, FileSystemEditOptions opt = FileSystemEditOptions.None)
        {
            try
            {
                // Returns at once with a job ID. The copy runs in the background and has to be
                // followed with GetJobNotifications.
                return CopyEntriesInternal(progress, ids, destination, opt);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Deletes entries (files or folders) from the fielsystem
        /// </summary>
        /// <param name="ids">An array with ID (relative path) of the entries</param>
        /// <returns>A job ID of a background job to be retrieved by GetJobNotifications</returns>
        public int DeleteEntries(string[] ids)
        {
            try
            {
                // Returns a job ID. The deletion runs in the background and is not finished when
                // this method returns.
                return DeleteEntriesInternal(ids);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Destroys entries (files or folders) in the filesystem that are already deleted
        /// </summary>
        /// <param name="ids">An array with ID (relative path) of the entries</param>
        /// <param name="ignoreDependencies">Set to true to ignore dependencies. This will require a DB-Connection of the server to check for such.</param>
        /// <param name="comment">Set an optional comment to be written into the destruction report</param>
        /// <returns>A job ID of a background job to be retrieved by GetJobNotifications</returns>
        public int DestroyEntries(string[] ids, bool ignoreDependencies, string comment)
        {
            try
            {
                return DestroyEntriesInternal(ids, ignoreDependencies, comment);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Resolves a path to get DMS subsystem independent data for WPC
        /// </summary>
        /// <param name="path">sharepath='...' [get relative path]</param>
        /// <returns>Returns a PathResult object that holds either the new path or an error message</returns>
        public PathResult ResolvePath(string path)
        {
            try
            {
                return ResolvePathInternal(path);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Writes the content of a specific file version to a given output stream
        /// </summary>
        /// <param name="progress">Progress object</param>
        /// <param name="fileId">ID of the file (source path on server) to download</param>
        /// <param name="version">Version to be registered as the client version (before requesting its data)</param>
        /// <param name="stream">Output stream</param>
        /// <param name="hash">Expected hash value, if you know it already. Will be ignored if null or omitted</param>
        /// <param name="reloadHash">Set to true if the hash value needs to be reloaded from the server (so they match the given file version)</param>
        public void DownloadToStream(IProgressStatus progress, string fileId, string version, Stream stream, byte[] hash, bool reloadHash = false)
        {
            try
            {
                DownloadToStreamInternal(progress, fileId, version, stream, hash, reloadHash);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Imports files from a DMSX file. This will not start a background job for this import, as this
        /// operation should work immediately because it should only import (small) stock data.
        /// </summary>
        /// <param name="parent">Path of the parent folder where the DMSX shall be imported</param>
        /// <param name="stream">The stream that contains the DMSX file</param>
        /// <param name="password">Optional password to legitimate the use of the DMSX file. Must be supplied if UseEditPricePassword is set in the DMSX file</param>
        /// <returns>The job ID of the import job, or 0 if no background job was created (because either of a DMSX where this is not needed or error)</returns>
        public int DMSXImport(string parent, Stream stream, string password)
        {
            try
            {
                return DMSXImportInternal(parent, stream, password);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);
                throw;
            }
        }

        /// <summary>
        /// Parses a DMSX return code and extracts infomration from the message
        /// </summary>
        /// <param name="type">Return type</param>
        /// <param name="code">Return code</param>
        /// <param name="message">Optional Message</param>
        /// <returns>The Message or an error message resource ID that can be further decoded using a service resource library</returns>
        public string ParseDMSXImportResult(int type, int code, string message)
        {
            // This call has no exception transformation, so errors from the implementation reach
            // the caller unchanged.
            return ParseDMSXImportResultInternal(type, code, message);
        }

        /// <summary>
        /// Uploads a new file to the DMS server
        /// </summary>
        /// <param name="progress">Progress object</param>
        /// <param name="parentId">Path on the server where the file shall be created</param>
        /// <param name="name">Name of the new file</param>
        /// <param name="stream">Contents of the file (null will create an empty file)</param>
        /// <param name="metadata">Metadata of the file</param>
        /// <param name="opt">If <i>FileSystemEditOptions.Overwrite</i> is given and the file already exists the current meta data will be replaced by the supplied data, otherwise an exception is thrown</param>
        /// <param name="importDates">A structure that holds the desired date values to set to the created file/version</param>
        /// <returns>Id of the new file or throws an exception</returns>
        public string CreateFile(IProgressStatus progress, string parentId, string name, Stream stream, FieldData[] metadata = null, FileSystemEditOptions opt = FileSystemEditOptions.None, FileImportDates importDates = null)
        {
            try
            {
                // The size check runs before any upload starts, so an oversized stream fails
                // without contacting the server. The check only looks at Length and does not move
                // the stream position.
                CheckFileSize(stream);
                return CreateFileInternal(progress, parentId, name, stream, metadata, opt, importDates);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Pushes a new version of an existing file to the DMS server
        /// </summary>
        /// <param name="progress">Progress object</param>
        /// <param name="fileId">Path of the file</param>
        /// <param name="stream">Contents of the new version (null is accepted)</param>
        /// <param name="opt">If <i>FileSystemEditOptions.Overwrite</i> is given and the file already exists the current meta data will be replaced by the supplied data, otherwise an exception is thrown</param>
        public void UpdateFile(IProgressStatus progress, string fileId, Stream stream, FileSystemEditOptions opt = FileSystemEditOptions.None)
        {
            try
            {
                // Same size check as CreateFile, applied before the new version is pushed.
                CheckFileSize(stream);
                UpdateFileInternal(progress, fileId, stream, opt);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Executes OCR
        /// </summary>
        /// <param name="fileId">ID (path) of the file</param>
        public void OcrFile(string fileId)
        {
            try
            {
                OcrFileInternal(fileId);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Reads a long value from the connection configuration.
        /// </summary>
        /// <param name="name">Key name of the long value</param>
        /// <returns>Long value that is read from configuration or 0</returns>
        public long ReadLongFromConfiguiration(string name)
        {
            // Returns 0 for a missing name, missing configuration, missing key or unparsable
            // value, so a stored "0" cannot be told apart from an absent one.
            long ret;
            if (!string.IsNullOrEmpty(name) && Configuration.Configuration != null && Configuration.Configuration.ContainsKey(name) &&
                long.TryParse(Configuration.Configuration[name], out ret))
                return ret;

            return 0;
        }

        /// <summary>
        /// Checks if a file to be uploaded to dms exceeds the maximal file size in bytes defined in the workspace configuration or throws an exception.
        /// </summary>
        private void CheckFileSize(Stream s)
        {
            // A missing, empty, non-numeric or zero max_file_size setting gives 0, which turns the
            // size check off entirely. Negative values also turn it off.
            long maxSize = ReadLongFromConfiguiration("max_file_size");
            if (maxSize > 0)
            {
                long size = 0;
                // Streams that cannot report their length are not checked. A null stream also ends
                // up here, because reading Length throws and the catch-all catches it, so null
                // content is never rejected by size.
                try
                {
                    size = s.Length;
                }
                catch
                {
                    //Stream does not support Length, go on without checking in this case
                    return;
                }

                // The limit is inclusive. With max_file_size 10485760, a stream of exactly
                // 10485760 bytes passes and one of 10485761 bytes throws MaxFileSizeExceeded. The
                // message carries the formatted limit and not the actual size.
                if (size > maxSize)
                    throw new DMSException(RequestResultType.MaxFileSizeExceeded, 0, UtilityFunctions.FormatSize((ulong)maxSize), this);
            }
        }

        /// <summary>
        /// Starts a new scan import process
        /// </summary>
        /// <param name="stream">Stream to read import data from</param>
        /// <param name="scanRef">Optional parameter to find import server machine</param>
        public BackgroundTask<ScanImportResult> ScanImport(Stream stream, string scanRef = null)
        {
            // Not wrapped either. The returned task and any error it throws come straight from the
            // implementation.
            return ScanImportInternal(stream, scanRef);
        }
        /// <summary>
        /// Creates a new, empty metadata field
        /// </summary>
        /// <param name="parentId">Path of the parent entry (database/group/field)</param>
        /// <param name="field">Information about the new field</param>
        /// <returns>ID of the new meta field</returns>
        public string CreateField(string parentId, MetaField field)
        {
            try
            {
                return CreateFieldInternal(parentId, field);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Returns metadata info from the server
        /// </summary>
        /// <param name="ids">ID of field groups or fields (path of the meta fields in the configuration database)</param>
        /// <returns>Field data of requested fields (in original order)</returns>
        public MetaField[] GetFieldData(string[] ids)
        {
            try
            {
                return GetFieldDataInternal(ids);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Creates a new field group (a group that can contain multiple fields or subgroups)
        /// </summary>
        /// <param name="parentId">Path of the parent group (or database)</param>
        /// <param name="name">Name of the new field group</param>
        /// <returns>ID (path) of the new meta data group</returns>
        public string CreateFieldGroup(string parentId, string name)
        {
            try
            {
                return CreateFieldGroupInternal(parentId, name);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Removes a metadata field that is no longer needed
        /// </summary>
        /// <param name="id">ID (path) of the meta data field</param>
        public void RemoveField(string id)
        {
            try
            {
                RemoveFieldInternal(id);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Removes a metadata group that is no longer needed
        /// </summary>
        /// <param name="id">ID (path) of the meta data group</param>
        public void RemoveFieldGroup(string id)
        {
            try
            {
                RemoveFieldGroupInternal(id);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Modifies properties of an existing meta data field
        /// </summary>
        /// <param name="field">Object with the name of the meta data field and only the values inside (no other properties required)</param>
        public void UpdateFieldData(MetaField field)
        {
            try
            {
                UpdateFieldDataInternal(field);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Return all folders that have a specific meta data field in their hierarchy folder configuration
        /// </summary>
        /// <param name="fieldId">ID of the field</param>
        /// <returns>Array of folder whose hierarchy does have the field in their list</returns>
        public FolderInfo[] GetFoldersWithField(string fieldId)
        {
            try
            {
                return GetFoldersWithFieldInternal(fieldId);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Performs a file search
        /// </summary>
        /// <param name="query">Query string</param>
        /// <param name="options">Additional options for the search</param>
        /// <returns>Search results</returns>
        public IEnumerable<SearchFileResult> PerformSearch(string query, Dictionary<string, string> options)
        {
            // This try only covers creating the result sequence. Anything the sequence throws
            // later while being enumerated is handled by the loop below.
            IEnumerable<SearchFileResult> results;
            try
            {
                // Because this method is an iterator, nothing here runs until the caller starts
                // enumerating, including this call.
                results = PerformSearchInternal(query, options);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }

            // Search results are produced lazily, so server errors can surface while the caller
            // iterates and not only when the search is started. Each MoveNext is wrapped on its
            // own because C# does not allow a yield return inside a try block that has a catch
            // clause. Getting the next item happens inside the try, and the yield happens outside
            // it, so errors during iteration are transformed the same way as errors at the start.
            using (IEnumerator<SearchFileResult> enumerator = results.GetEnumerator())
            {
                while (true)
                {
                    SearchFileResult res = null;
                    bool hasNext;
                    try
                    {
                        hasNext = enumerator.MoveNext();
                        if (hasNext)
                            res = enumerator.Current;
                    }
                    catch (Exception e)
                    {
                        if (ExceptionHandling.NeedsExceptionTransform(e))
                            throw ExceptionHandling.TransformException(e);

                        throw;
                    }

                    // The end of the underlying sequence ends this sequence too. Disposing the
                    // enumerator through the using block also releases the source when the caller
                    // stops early.
                    if (!hasNext)
                        yield break;

                    yield return res;
                }
            }
        }

        /// <summary>
        /// Converts metadata fields to field data assignments, the returned array may be empty
        /// </summary>
        /// <param name="fi">Folder configuration where the file shall be saved</param>
        /// <param name="filename">The filename</param>
        /// <param name="additionalMetadata">Additional metadata</param>
        /// <returns>Field datas with default values for setting a new file with them</returns>
        public static FieldData[] GetDefaultMetadata(FolderInfo fi, string filename, Dictionary<string, string> additionalMetadata = null)
        {
            // The order of the list decides priority. Folder defaults are added first, then
            // additionalMetadata overwrites their data or adds new entries. An empty list gives an
            // empty array, never null, except when the regex fails.
            List<FieldData> fd = new List<FieldData>();

            if (fi != null)
            {
                string regex = null;
                // The filename_regex entry in the folder configuration is optional. Without it, no
                // group values are available for replacement in the defaults.
                if (fi.Configuration != null && fi.Configuration.ContainsKey("filename_regex"))
                    regex = fi.Configuration["filename_regex"];

                Dictionary<string, string> replacements = new Dictionary<string, string>();
                if (!string.IsNullOrEmpty(regex))
                {
                    // Both an invalid pattern and a regex failure during matching make the whole
                    // method return null and not an array. Callers must handle null separately
                    // from an empty result.
                    try
                    {
                        Regex rx = new Regex(regex);
                        Match m = rx.Match(filename);
                        // If the filename does not match, the replacement table stays empty, but
                        // the default values are still applied.
                        if (m.Success)
                        {
                            GroupCollection groups = m.Groups;

                            // Every group name is recorded, including the implicit group "0" that
                            // holds the whole match. Groups that did not take part in the match
                            // store an empty string.
                            foreach (string group in rx.GetGroupNames())
                                replacements[group] = groups[group].Value;
                        }
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }

                // apply default values in the hierarchy to the destination file
                foreach (FolderField field in fi.Fields.Where(field => !string.IsNullOrEmpty(field.DefaultValue)))
                {
                    FieldData nfd = new FieldData
                    {
                        FieldId = field.FieldId,
                        Flags = FieldDataFlags.None
                    };
                    // Fields that are not per version are marked as file fields, so their value
                    // belongs to the file and not to a single version.
                    if (!field.Flags.HasFlag(FieldFlags.PerVersion))
                        nfd.Flags |= FieldDataFlags.FileField;

                    nfd.Data = field.DefaultValue.ReplaceValuesPercent(replacements, false, false);
                    // A default that becomes empty after replacement is dropped, so no empty value
                    // is ever sent for it.
                    if (!string.IsNullOrEmpty(nfd.Data))
                        fd.Add(nfd);
                }
            }

            // add additional metadata to existing fields or new ones
            if (additionalMetadata != null)
            {
                foreach (var kvp in additionalMetadata)
                {
                    // Empty or null extra values are skipped. They cannot clear a default that was
                    // set above.
                    if (!string.IsNullOrEmpty(kvp.Value))
                    {
                        // With no folder information, fieldConf is null and new entries keep Flags
                        // None, meaning they are treated as version fields.
                        FolderField fieldConf = fi?.Fields.FirstOrDefault(f => f.FieldId == kvp.Key);

                        // Entries are matched by exact FieldId, so a key differing only in case
                        // creates a second entry.
                        if (!fd.Any(f => f.FieldId == kvp.Key))
                        {
                            var nfd = new FieldData
                            {
                                FieldId = kvp.Key,
                                Flags = FieldDataFlags.None
                            };
                            if (fieldConf != null && !fieldConf.Flags.HasFlag(FieldFlags.PerVersion))
                                nfd.Flags |= FieldDataFlags.FileField;

                            nfd.Data = kvp.Value;
                            fd.Add(nfd);
                        }
                        else
                            fd.First(f => f.FieldId == kvp.Key).Data = kvp.Value;

                    }
                }
            }

            return fd.ToArray();
        }

        /// <summary>
        /// Returns the ID the server assigned to the new group.
        /// </summary>
        public string CreateGroup(UserManagementGroup group)
        {
            try
            {
                return CreateGroupInternal(group);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        public string CreateUser(UserManagementUser user)
        {
            try
            {
                return CreateUserInternal(user);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        public void CreatePasswordPolicy(UserManagementPasswordPolicy pwdPolicy)
        {
            try
            {
                CreatePasswordPolicyInternal(pwdPolicy);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        public void DeleteGroup(string groupID)
        {
            try
            {
                DeleteGroupInternal(groupID);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Shortcut method for copying a desired file to another place on DMS.
        /// </summary>
        /// <param name="id">Id of a file form DMS</param>
        /// <param name="destinationDir">Desired directory on DMS</param>
        /// <param name="destinationName">Alternative name of the file (optional - keeps original name)</param>
        /// <returns></returns>
        public string CopyEntry(IProgressStatus progres, string id, string destinationDir, string destinationName)
        {
            //create a thread for downloading file from DMS
            PipeStream pipe = new PipeStream(512 * 1024);
            ThreadDispatcher thread = new ThreadDispatcher(null);

            FileDataInfo fdi = GetFile(id);

            // A null or empty destinationName keeps the source file's name.
            if (string.IsNullOrEmpty(destinationName))
                destinationName = fdi.Name;

            Task download = thread.BeginInvoke(new Action(delegate
            {
                try
                {
                    // The source hash is passed so the download can be checked against it. The
                    // version string is passed as given to DownloadToStream.
                    DownloadToStream(progres, id, "000.000.000.000", pipe, UtilityFunctions.FromHexString(fdi.Hash));
                }
                catch (Exception e)
                {
                    Logging.WriteException(e);
                    throw;
                }
                finally
                {
                    // Closing the pipe after the data, or on a download error, ends the upload's
                    // read, so the reading side never waits forever for more data.
                    pipe.Close();
                }
            }));
            // This call blocks until the upload has read the pipe to its end. It returns the new
            // file's ID. A download error (the hash is checked after the data) is only known once
            // the download has ended, so it is awaited and rethrown here.
            string newId = CreateFile(progres, destinationDir, destinationName, pipe, new FieldData[0]);
            download.GetAwaiter().GetResult();
            return newId;
        }

        public void DeleteUser(string userID)
        {
            try
            {
                DeleteUserInternal(userID);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        public void DeletePasswordPolicy(string pwdPolicyName)
        {
            try
            {
                DeletePasswordPolicyInternal(pwdPolicyName);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        public void ModifyGroup(UserManagementGroup group)
        {
            try
            {
                ModifyGroupInternal(group);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        public void ModifyUser(UserManagementUser user)
        {
            try
            {
                ModifyUserInternal(user);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        public void ModifyPasswordPolicy(UserManagementPasswordPolicy pwdPolicy)
        {
            try
            {
                ModifyPasswordPolicyInternal(pwdPolicy);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        public void UnlockUser(UserManagementUser user)
        {
            try
            {
                // Only the ID of the user object is used. Its other properties are ignored.
                UnlockUserInternal(user.Id);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        public void UnlockUser(string userId)
        {
            try
            {
                UnlockUserInternal(userId);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        public UserManagementGroup[] GetAllGroups()
        {
            try
            {
                return GetAllGroupsInternal();
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        public UserManagementUser[] GetAllUser()
        {
            try
            {
                return GetAllUserInternal();
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        public UserManagementPasswordPolicy[] GetAllPasswordPolicies()
        {
            try
            {
                return GetAllPasswordPoliciesInternal();
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        public void ResetTwoFactor(UserManagementUser user)
        {
            try
            {
                // Resets another user's second factor by ID. The user object itself must not be
                // null, because Id is read before the call.
                ResetTwoFactorInternal(user.Id);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

#region Notifications and Events

        /// <summary>
        /// Triggered before the connection tries to re-create an existing session
        /// </summary>
        public event EventHandler<SessionLostEventArgs> SessionLost;
        /// <summary>
        /// Triggered when a new session was created and the ServerUserId(s) have changed
        /// </summary>
        public event EventHandler NewSession;
        /// <summary>
        /// Triggered if the connection established a connection, logged in, or disconnected
        /// </summary>
        /// 
        public event EventHandler ConnectionStatusChanged;
        /// <summary>
        /// Triggered if the connection tries to perform a session reconnect. When this event fires,
        /// you must reinitialize your local handles and data structures. 
        /// There access is prohibited until the event finishes. Please note that the handle
        /// of the sender is an uninitialized clone of the current state and can by replaces at any time.
        /// </summary>
        public event EventHandler PerformReconnect;
        /// <summary>
        /// Triggered when the server's configuration has changed
        /// </summary>
        public event EventHandler ServerConfigurationChanged;
        /// <summary>
        /// Triggered when the server's mail configuration has changed
        /// </summary>
        public event EventHandler MailConfigurationChanged;
        /// <summary>
        /// Triggered if a dashboard configuration has changed
        /// </summary>
        public event EventHandler DashboardChanged;
        /// <summary>
        /// Triggered when one or more notifications arrived that appy to this session
        /// </summary>
        public event EventHandler<DMSItemNotificationEventArgs> ItemNotifications;
        /// <summary>
        /// Triggered when a disk quota policy is exceeded and the server tells you so
        /// </summary>
        public event EventHandler<DMSDiskQuotaNotificationArgs> DiskQuotaInformation;
        /// <summary>
        /// Triggered when the server send information about internal server actions or events
        /// </summary>
        public event EventHandler<DMSStringEventArgs> DMSInformation;
        /// <summary>
        /// Triggered when the user needs to authenticate via two-factor-auth (2FA)
        /// </summary>
        public event EventHandler<TwoFactorEventArgs> TwoFactorAuthRequired;
        /// <summary>
        /// Triggered when a plugin has called WriteNotification
        /// </summary>
        public event EventHandler<CustomNotificationEventArgs> CustomNotification;

        #endregion
        #region Internal Methods


        /// <summary>
        /// Logs in to the server
        /// </summary>
        /// <param name="progress">Helper class to display progress and to test and cancel the operation</param>
        /// <param name="username">Username for the login with a password</param>
        /// <param name="password">Password of the user</param>
        /// <param name="secondFactor">Time based one time password (TOTP) code for second factaor authentication</param>
        /// <param name="param">Additinonal login parameters to customize the login</param>
        public void Login(IProgressStatus progress, string username, string password, string secondFactor, params LoginParameter[] param)
        {
            // Logging in while already connected does nothing at all. The new credentials are
            // ignored and no error is raised, so a caller must disconnect first to switch users.
            if (Connected)
                return;

            try
            {
                LoginInternal(progress, username, password, secondFactor, param);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Unlike Login, this does not check Connected first and always calls the implementation.
        /// </summary>
        public void ChangePassword(string username, string oldPassword, string newPassword, string secondFactor, params LoginParameter[] param)
        {
            try
            {
                ChangePasswordInternal(username, oldPassword, newPassword, secondFactor, param);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Gets a list of credential objects
        /// </summary>
        /// <param name="parent">ID (path) of the parent</param>
        /// <param name="types">List of types that shall be queried</param>
        /// <returns>List of credential objects, according to the types parameter</returns>
        public CredObject[] GetCredObjects(string parent, CredObjectType[] types)
        {
            try
            {
                return GetCredObjectsInternal(parent, types);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Returns the credential rules for an given object
        /// </summary>
        /// <param name="obj">ID (path) of the object to query</param>
        /// <param name="stopInheritance">Returns whether the object stops inheritance</param>
        /// <returns></returns>
        public CredRule[] GetCredRules(string obj, out bool stopInheritance, out bool? hideInaccessible)
        {
            try
            {
                return GetCredRulesInternal(obj, out stopInheritance, out hideInaccessible);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }
        /// <summary>
        /// Saves credential rules for a given object
        /// </summary>
        /// <param name="obj">ID (path) of the object to modify</param>
        /// <param name="rules">List of credential rules</param>
        /// <param name="stopInheritance">If true, inheritance will be stopped and the included rules replace the current inherited ones. If false, the rules will be updated by replacing the rule of the current object or adding if it does not exists</param>
        /// <param name="hideInaccessible">Optional, states whether hidden files will be really hidden on the server or whether access denied will be displayed.
        /// Pass null to accept the value that is inherited from the parent.</param>
        public void SaveCredRules(string obj, CredRule[] rules, bool stopInheritance, bool? hideInaccessible = null, string sourceName = "", string sourceDisplayName = null)
        {
            try
            {
                SaveCredRulesInternal(obj, rules, stopInheritance, hideInaccessible, sourceName, sourceDisplayName);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Calculates the credentials on an object
        /// </summary>
        /// <param name="obj">ID (path) of the object to query</param>
        /// <returns>The credentials the current user has on the given object</returns>
        public Credential[] GetCredentials(string obj)
        {
            try
            {
                return GetCredentialsInternal(obj);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Returns the rights that are evaluated in the client connection class
        /// </summary>
        /// <returns></returns>
        public CredRule[] GetConnectionRules()
        {
            try
            {
                return GetConnectionRulesInternal();
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Saves the rights that are evaluated in the client connection class
        /// </summary>
        /// <param name="rules">List of credential rules</param>
        public void SaveConnectionRules(CredRule[] rules)
        {
            try
            {
                SaveConnectionRulesInternal(rules);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Returns a credentials list that is evaluated in the client connection class
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Credential> GetConnectionCredentials()
        {
            try
            {
                return GetConnectionCredentialsInternal();
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }
		/// <summary>
		/// Saves credential rules for multiple objects at once
		/// </summary>
		/// <param name="saveRulesInfos">Contains ID (path) of the object to modify, list of credential rules, stopping of inheritance info </param>
		public void SaveCredRules(SaveRulesInfo[] saveRulesInfos)
        {
            try
            {
                SaveCredRulesInternal(saveRulesInfos);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Returns an overview of all saved logins, including saved passwords and so on. This list is shown by the "saved logins" page in the DMS client.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<SavedLogin> GetSavedLogins()
        {
            try
            {
                return GetSavedLoginsInternal();
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Drops (removes) saved logins, passwords and impersonalisation tokens
        /// </summary>
        /// <param name="logins"></param>
        public void DropSavedLogins(SavedLogin[] logins)
        {
            try
            {
                DropSavedLoginsInternal(logins);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }



        /// <summary>
        /// Each raiser forwards to the Raise extension with the given sender, which may differ from
        /// this instance.
        /// </summary>
        protected void DoSessionLost(object sender, SessionLostEventArgs args)
        {
            SessionLost.Raise(sender, args);
        }

        protected void DoNewSession(object sender)
        {
            NewSession.Raise(sender);
        }

        protected void DoConnectionStatusChanged(object sender)
        {
            ConnectionStatusChanged.Raise(sender);
        }

        protected void DoServerConfigurationChanged(object sender)
        {
            ServerConfigurationChanged.Raise(sender);
        }

        protected void DoMailConfigurationChanged(object sender)
        {
            MailConfigurationChanged.Raise(sender);
        }

        protected void DoDashboardChanged(object sender)
        {
            DashboardChanged.Raise(sender);
        }

        protected void DoPerformReconnect(object sender)
        {
            PerformReconnect.Raise(sender);
        }

        /// <summary>
        /// Public, unlike the other raisers, so that code outside the class hierarchy can forward
        /// item notifications.
        /// </summary>
        public void DoItemNotifications(object sender, DMSItemNotificationEventArgs args)
        {
            ItemNotifications.Raise(sender, args);
        }

        protected void OnDiskQuotaInformation(object sender, DMSDiskQuotaNotificationArgs args)
        {
            DiskQuotaInformation.Raise(sender, args);
        }

        protected void DoDMSInformation(object sender, DMSStringEventArgs args)
        {
            DMSInformation.Raise(sender, args);
        }

        protected void DoTwoFactorAuthRequired(object sender, TwoFactorEventArgs args)
        {
            TwoFactorAuthRequired.Raise(sender, args);
        }

        protected void DoCustomNotification(object sender, CustomNotificationEventArgs args)
        {
            CustomNotification.Raise(sender, args);
        }

        #endregion

        protected static Credential[] AllCredentials
        {
            get
            {
                return m_allCredentials;
            }
        }

        protected static Credential[] ReadOnlyCredentials
        {
            get
            {
                return m_readOnlyCredentials;
            }
        }
        /// <summary>
        /// Shared by all connections in the process. Each InitializeAPI call replaces it for every
        /// instance that has no key of its own.
        /// </summary>
        private static string s_staticApiKey = "";

        /// <summary>
        /// Built once when the type is initialised, from all values of the Credential enum in
        /// declaration order.
        /// </summary>
        private static Credential[] m_allCredentials = Enum.GetValues(typeof(Credential)).Cast<Credential>().ToArray();
        /// <summary>
        /// Only the Read and ReadFolder rights.
        /// </summary>
        private static Credential[] m_readOnlyCredentials = new Credential[] { Types.Credential.Read, Types.Credential.ReadFolder };

        /// <summary>
        /// Returns the library version
        /// </summary>
        public static string LibraryVersion
        {
            // An override set through the setter is only used if it parses as a non-zero
            // CKVersion. Otherwise the assembly file version is returned.
            get
            {
                if (!string.IsNullOrWhiteSpace(m_libVersionOverride))
                {
                    // Try to parse the version as CKVersion, this will check if the provided version string is a valid version. Otherwise the current file version will be returned.
                    var checkVersion = new CKVersion(m_libVersionOverride);
                    if (!checkVersion.IsZero)
                        return m_libVersionOverride;
                }
                object[] version = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
                if (version.Length == 0)
                {
                    // Returned when the assembly has no AssemblyFileVersion attribute.
                    return "0.0.0.0";
                }

                return ((AssemblyFileVersionAttribute)version[0]).Version;
            }
            set
            {
                m_libVersionOverride = value;
            }
        }

        /// <summary>
        /// This static field is shared by every connection in the process.
        /// </summary>
        private static string m_libVersionOverride = null;

        /// <summary>
        /// The base version returns a lock with an empty release action, so suspending has no
        /// effect unless a derived class overrides it.
        /// </summary>
        public virtual EntryLock SuspendBackgroundUpdates()
        {
            return new EntryLock(() => { }, new object[0]);
        }

        public QueryableResult<IDashboardEntry> GetDashboard()
        {
            try
            {
                return GetDashboardInternal();
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        public DateTime GetDashboardLastChanged()
        {
            try
            {
                return GetDashboardLastChangedInternal();
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        public async Task<DateTime> GetDashboardLastChangedAsync()
        {
            try
            {
                return await GetDashboardLastChangedInternalAsync();
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Polls a server job for notification information about items the connected user participated.
        /// </summary>
        /// <param name="jobId">Id of background task</param>
        /// <returns>List of new notifications</returns>
        public Notification[] GetJobNotifications(int jobId)
        {
            try
            {
                return GetJobNotificationsInternal(jobId);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Returns information about the plugin control of the server
        /// </summary>
        public virtual PluginConfiguration[] PluginConfig { get; internal set; }

        /// <summary>
        /// Cancels a background job on the server
        /// </summary>
        /// <param name="jobId">Background Job ID</param>
        public void CancelBackgroundJob(int jobId)
        {
            try
            {
                CancelBackgroundJobInternal(jobId);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Resumes a background job on the server
        /// </summary>
        /// <param name="jobId">Background Job ID</param>
        /// <param name="arguments">Arguments for resuming the job</param>
        public void ResumeBackgroundJob(int jobId, Dictionary<string, string> arguments)
        {
            try
            {
                ResumeBackgroundJobInternal(jobId, arguments);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Gets server informations (e.g. the name, a welcome text, database path, etc.)
        /// </summary>
        /// <returns>Server informations</returns>
        public ServerInformations GetServerInformation()
        {
            try
            {
                return GetServerInformationInternal();
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Gets server informations (e.g. the name, a welcome text, database path, etc.) async
        /// </summary>
        /// <returns>Server informations</returns>
        public async Task<ServerInformations> GetServerInformationAsync()
        {
            try
            {
                return await GetServerInformationInternalAsync();
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }

        /// <summary>
        /// Terminates the server session used by this instance of class DMSConnection, allowing you to delete or re-create the connection object.
        /// </summary>
        /// <param name="dropSavedCredentials">If supplied, the saved login of the client will be deleted if this is the last connection using this login information.
        /// Saved logins are created or updated when "storeCredentials" is given as login option.</param>
        public void Disconnect(bool dropSavedCredentials)
        {
            try
            {
                DisconnectInternal(dropSavedCredentials);
            }
            catch (Exception e)
            {
                if (ExceptionHandling.NeedsExceptionTransform(e))
                    throw ExceptionHandling.TransformException(e);

                throw;
            }
        }
    }
}
