/*
 * Implements a document-management connection that owns a ServerRESTConnection and hands nearly
 * every operation, property and event on to it. The constructor builds that inner connection and
 * subscribes lambdas that raise each of its events again with this object as the connection
 * argument. Static members hold process-wide hooks: a replaceable challenge-response crypto
 * provider, a device name, and factories for HTTP message handlers. The default crypto keeps RSA
 * keys in named CSP key containers and identifies each key by the SHA-256 hash of its public
 * exponent followed by its modulus. Dispose raises a flag while base disposal runs, so
 * DisconnectInternal does nothing then, and afterwards releases the inner connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.ServiceModel;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using MelnoTec.Common;
using MelnoTec.DMS.Connection.REST;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.DMS.PAC;

namespace MelnoTec.DMS.Connection
{
	/// <summary>
	/// Most members pass straight to m_restConnection, so their behaviour, errors and threading are
	/// those of ServerRESTConnection. LoginInternal and DisconnectInternal add their own handling.
	/// </summary>
	public class ServerConnection : DMSConnection
	{
		/// <summary>
		/// Process-wide, replaceable provider for key and challenge-response operations. It starts
		/// as the CSP-backed default below. Assigning another implementation affects every caller
		/// that reads this property afterwards.
		/// </summary>
		public static IChallengeResponseCrypto ChallengeResponseCrypto { get; set; } = new DefaultChallengeResponseCrypto();

		/// <summary>
		/// Keeps each RSA key in a CSP container named by the ident string. Every method that
		/// reports a key id hashes Exponent followed by Modulus with SHA-256. For a 4096-bit key
		/// that is 512 modulus bytes plus the exponent bytes, giving a 32-byte digest that
		/// ToHexString turns into text.
		/// </summary>
		private class DefaultChallengeResponseCrypto : IChallengeResponseCrypto
		{
			#region IChallengeResponseCrypto Members

			/// <summary>
			/// Opens the existing key for ident, works out its key id, and removes the key from its
			/// container. It returns null for an empty ident, a missing key, a failed export or any
			/// other exception, so callers cannot tell these cases apart.
			/// </summary>
			public string DropChallengeResponseKey(string ident)
			{
				if (string.IsNullOrEmpty(ident))
					return null;

				try
				{
					CspParameters cspParams = new CspParameters();
					cspParams.KeyContainerName = ident;
					// UseExistingKey makes the constructor fail rather than create a new key when
					// the container holds none. The outer catch turns that failure into null.
					cspParams.Flags = CspProviderFlags.UseExistingKey;

					using (RSACryptoServiceProvider RSAalg = new RSACryptoServiceProvider(4096, cspParams))
					{
						// With PersistKeyInCsp false, disposing the provider at the end of the
						// using block deletes the key from the container. The hash is computed
						// first, so the id of the removed key can still be returned.
						RSAalg.PersistKeyInCsp = false;

						RSAParameters RSAParams;
						try
						{
							// Only the public half is exported (false), which is all the key id
							// needs.
							RSAParams = RSAalg.ExportParameters(false);
						}
						catch (Exception)
						{
							return null;
						}

						using (var sha = SHA256.Create())
						{
							return UtilityFunctions.ToHexString(sha.ComputeHash(RSAParams.Exponent.Concat(RSAParams.Modulus).ToArray()));
						}
					}
				}
				catch
				{
					return null;
				}
			}

			/// <summary>
			/// Signs a challenge with the existing key for ident and reports that key's id. Unlike
			/// the other methods, it does not check ident and catches nothing. A missing key or any
			/// CSP error propagates to the caller, and no ChallengeResponse is returned.
			/// </summary>
			public ChallengeResponse GenerateChallengeResponse(string ident, byte[] challenge)
			{
				ChallengeResponse response = new ChallengeResponse();

				CspParameters cspParams = new CspParameters();
				cspParams.KeyContainerName = ident;
				cspParams.Flags = CspProviderFlags.UseExistingKey;

				using (RSACryptoServiceProvider RSAalg = new RSACryptoServiceProvider(4096, cspParams))
				{
					RSAParameters RSAParams = RSAalg.ExportParameters(false);

					using (var sha = SHA256.Create())
					{
						// KeyId is the same hash DropChallengeResponseKey and
						// GenerateChallengeResponseKey produce, so the receiver can match the
						// signature to a registered public key.
						byte[] publicKeyHash = sha.ComputeHash(RSAParams.Exponent.Concat(RSAParams.Modulus).ToArray());
						response.KeyId = UtilityFunctions.ToHexString(publicKeyHash);
					}

					byte[] hashedChallenge;
					// The challenge is hashed here because SignHash signs a finished digest. Any
					// challenge length becomes a 64-byte SHA-512 value.
					using (var sha = SHA512.Create())
					{
						hashedChallenge = sha.ComputeHash(challenge);
					}

					// The OID passed must name the algorithm that produced hashedChallenge.
					// Changing the hash above without changing this name would yield signatures
					// that do not verify.
					response.Response = RSAalg.SignHash(hashedChallenge, CryptoConfig.MapNameToOID("SHA512"));
				}

				return response;
			}

			/// <summary>
			/// Opens the key in ident's container, creating a new 4096-bit key there if none
			/// exists, and returns its PEM-encoded public key with its key id. An empty ident
			/// returns null. A CSP failure propagates.
			/// </summary>
			public ChallengeResponseKey GenerateChallengeResponseKey(string ident)
			{
				if (string.IsNullOrEmpty(ident))
					return null;

				CspParameters cspParams = new CspParameters();
				cspParams.KeyContainerName = ident;
				// UseExistingKey is absent, so the container is opened or filled rather than
				// required. NoPrompt stops the provider from showing any UI. The key stays in the
				// container, because PersistKeyInCsp keeps its default here.
				cspParams.Flags = CspProviderFlags.UseArchivableKey | CspProviderFlags.NoPrompt;

				using (RSACryptoServiceProvider RSAalg = new RSACryptoServiceProvider(4096, cspParams))
				{
					RSAParameters RSAParams = RSAalg.ExportParameters(false);

					ChallengeResponseKey keys = new ChallengeResponseKey();
					keys.PublicKey = PEMEncodedKey.EncodePublicKey(RSAParams);

					using (var sha = SHA256.Create())
					{
						byte[] publicKeyHash = sha.ComputeHash(RSAParams.Exponent.Concat(RSAParams.Modulus).ToArray());
						keys.KeyId = UtilityFunctions.ToHexString(publicKeyHash);
					}

					return keys;
				}
			}

			/// <summary>
			/// Returns the key-id style hash of ident's key for use as a device id, creating a key
			/// when none can be opened. An empty ident returns null.
			/// </summary>
			public string GenerateDeviceId(string ident)
			{
				if (string.IsNullOrEmpty(ident))
					return null;

				CspParameters cspParams = new CspParameters();
				cspParams.KeyContainerName = ident;
				cspParams.Flags = CspProviderFlags.UseExistingKey;

				RSACryptoServiceProvider RSAalg = null;
				try
				{
					try
					{
						// The first attempt requires an existing key. When the container already
						// holds a key, that key is the one hashed.
						RSAalg = new RSACryptoServiceProvider(1024, cspParams);
					}
					catch (CryptographicException cexc) when (cexc.HResult == -2146893802)
					{
						Logging.WriteWarn("No such key stored.");
					}
					catch (Exception exc)
					{
						Logging.WriteException(exc);
					}
					// The fallback drops UseExistingKey, so the provider may open or generate the
					// key. An exception here is not caught and propagates after the finally block.
					if (RSAalg == null)
					{
						cspParams.Flags = CspProviderFlags.UseArchivableKey | CspProviderFlags.NoPrompt;
						RSAalg = new RSACryptoServiceProvider(1024, cspParams);
					}
					RSAParameters RSAParams = RSAalg.ExportParameters(false);

					using (var sha = SHA256.Create())
					{
						return UtilityFunctions.ToHexString(sha.ComputeHash(RSAParams.Exponent.Concat(RSAParams.Modulus).ToArray()));
					}
				}
				finally
				{
					// RSAalg is created outside a using block, so it is disposed here. The null
					// check covers a failed fallback constructor.
					RSAalg?.Dispose();
				}
			}

			#endregion IChallengeResponseCrypto Members
		}

		/// <summary>
		/// Explicit device name. When it is null or empty, DeviceName builds a default instead.
		/// </summary>
		private static string m_deviceName;
		private static object m_deviceNameLock = new object();

		/// <summary>
		/// Locked so concurrent readers and writers see a whole value. Assigning null or an empty
		/// string brings the default back. For machine "ws1" and user "user1", the default reads
		/// "ws1 [user1]".
		/// </summary>
		public static string DeviceName
		{
			get
			{
				lock (m_deviceNameLock)
				{
					if (!string.IsNullOrEmpty(m_deviceName))
						return m_deviceName;

					return Environment.MachineName + " [" + Environment.UserName + "]";
				}
			}
			set { lock (m_deviceNameLock) { m_deviceName = value; } }
		}

		/// <summary>
		/// The base receives only appId and apiKey. Everything else, including name, language
		/// settings and connection id, configures the inner REST connection. uri must not be null,
		/// because EndsWith is called on it directly.
		/// </summary>
		public ServerConnection(string name, string uri, string appId, string apiKey = null, LanguageSettings languageSettings = null, string connectionId = null) : base(appId, apiKey)
		{
			// Only one trailing slash is removed: "a/b/" becomes "a/b", while "a/b//" becomes
			// "a/b/".
			if (uri.EndsWith("/"))
			{
				uri = uri.Substring(0, uri.Length - 1);
			}
			m_restConnection = new ServerRESTConnection(name, uri, appId, apiKey, languageSettings, connectionId);
			// Each subscription raises the matching event again with this wrapper as the
			// connection, so listeners on ServerConnection see it and not the inner object.
			// Handlers with an argument pass the inner event's argument on unchanged.
			m_restConnection.ConnectionStatusChanged += (s, a) => DoConnectionStatusChanged(this);
			m_restConnection.NewSession += (s, a) => DoNewSession(this);
			m_restConnection.PerformReconnect += (s, a) => DoPerformReconnect(this);
			m_restConnection.ServerConfigurationChanged += (s, a) => DoServerConfigurationChanged(this);
			m_restConnection.ItemNotifications += (s, a) => this.DoItemNotifications(this, a);
			m_restConnection.DiskQuotaInformation += (s, a) => OnDiskQuotaInformation(this, a);
			m_restConnection.DMSInformation += (s, a) => DoDMSInformation(this, a);
			m_restConnection.SessionLost += (s, a) => DoSessionLost(this, a);
			m_restConnection.TwoFactorAuthRequired += (s, a) => DoTwoFactorAuthRequired(this, a);
			m_restConnection.CustomNotification += (s, a) => DoCustomNotification(this, a);
			m_restConnection.DashboardChanged += (s, a) => DoDashboardChanged(this);
			m_restConnection.MailConfigurationChanged += (s, a) => DoMailConfigurationChanged(this);
		}

		/// <summary>
		/// True only while base.Dispose runs. DisconnectInternal reads it to skip forwarding during
		/// that window.
		/// </summary>
		private bool m_disposing;

		protected override void Dispose(bool disposing)
		{
			// The flag is cleared in finally so it cannot stay set if base disposal throws. An
			// exception from base.Dispose still propagates before the inner connection is released
			// below.
			m_disposing = true;
			try
			{
				base.Dispose(disposing);
			}
			finally
			{
				m_disposing = false;
			}
			if (m_restConnection != null)
			{
				m_restConnection.ConnectionStatusChanged -= (s, a) => DoConnectionStatusChanged(this);
				m_restConnection.NewSession -= (s, a) => DoNewSession(this);
				m_restConnection.PerformReconnect -= (s, a) => DoPerformReconnect(this);
				m_restConnection.ServerConfigurationChanged -= (s, a) => DoServerConfigurationChanged(this);
				m_restConnection.ItemNotifications -= (s, a) => this.DoItemNotifications(this, a);
				m_restConnection.DiskQuotaInformation -= (s, a) => OnDiskQuotaInformation(this, a);
				m_restConnection.DMSInformation -= (s, a) => DoDMSInformation(this, a);
				m_restConnection.SessionLost -= (s, a) => DoSessionLost(this, a);
				m_restConnection.TwoFactorAuthRequired -= (s, a) => DoTwoFactorAuthRequired(this, a);
				m_restConnection.CustomNotification -= (s, a) => DoCustomNotification(this, a);
				m_restConnection.MailConfigurationChanged -= (s, a) => DoMailConfigurationChanged(this);
				// After this, m_restConnection is null. Any member that forwards through
				// CurrentConnection or CurrentServerConnection would then dereference null.
				m_restConnection.Dispose();
				m_restConnection = null;
			}
		}

		/// <summary>
		/// Replaceable factory for plain HTTP handlers. The default accepts gzip- and
		/// deflate-compressed responses.
		/// </summary>
		public static Func<HttpMessageHandler> GetHttpMessageHandler { get; set; } = () => new HttpClientHandler { AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate };

		/// <summary>
		/// Replaceable factory for authenticating HTTP handlers. Given credentials, it uses exactly
		/// those. Given null, it falls back to the default credentials of the running process.
		/// </summary>
		public static Func<ICredentials, HttpMessageHandler> GetAuthHttpMessageHandler { get; set; } = (cred) =>
		 {
			 HttpClientHandler result = new HttpClientHandler { AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate };
			 if (cred != null)
			 {
				 result.UseDefaultCredentials = false;
				 result.Credentials = cred;
			 }
			 else
			 {
				 result.UseDefaultCredentials = true;
			 }
			 return result;
		 };

		/// <summary>
		/// Set once by the constructor and cleared by Dispose. All forwarding depends on it.
		/// </summary>
		private ServerRESTConnection m_restConnection;

		/// <summary>
		/// Exposes the inner connection through its DMSConnection surface. CurrentServerConnection
		/// below returns the same object through IServerConnection.
		/// </summary>
		public DMSConnection CurrentConnection => m_restConnection;

		private IServerConnection CurrentServerConnection => m_restConnection;

		protected void ResetConnection()
		{
			CurrentServerConnection.ResetConnection();
		}

		public string ClientName { get => CurrentServerConnection.ClientName; set => CurrentServerConnection.ClientName = value; }

		/// <summary>
		/// The getter reads through the interface, but the setter writes to the concrete REST
		/// connection's ConnectionUri.
		/// </summary>
		public string ConnectionUri { get => CurrentServerConnection.ConnectionUri; set => m_restConnection.ConnectionUri = value; }

		public string SessionID => CurrentServerConnection.SessionID;

		/// <summary>
		/// Passed unchanged to the inner connection. The trailing-slash trimming in the constructor
		/// is not applied here.
		/// </summary>
		public void SetUri(string uri)
		{
			m_restConnection.SetUri(uri);
		}

		public bool CanPerformChallengeResponse => CurrentServerConnection.CanPerformChallengeResponse;

		public bool DenyPasswordSave => CurrentServerConnection.DenyPasswordSave;

		public LanguageSettings LanguageSettings
		{
			get { return CurrentServerConnection.LanguageSettings; }
			set { CurrentServerConnection.LanguageSettings = value; }
		}

		public bool LocalLogin { get => CurrentServerConnection.LocalLogin; set => CurrentServerConnection.LocalLogin = value; }

		public bool ConnectionLogin { get => CurrentServerConnection.ConnectionLogin; set => CurrentServerConnection.ConnectionLogin = value; }

		public NetworkCredential Credentials => CurrentServerConnection.Credentials;

		public string ServerVersion => CurrentServerConnection.ServerVersion;

		public string ClientConfiguration => CurrentServerConnection.ClientConfiguration;

		/// <summary>
		/// Returns the inner task without awaiting it. Completion, cancellation and errors come
		/// from the REST connection's own task.
		/// </summary>
		public Task TokenLoginAsync(IProgressStatus progress, LoginParameter[] param, HttpClient httpClient = null, CancellationToken cancellationToken = default)
		{
			return CurrentServerConnection.TokenLoginAsync(progress, param, httpClient, cancellationToken);
		}

		public Task<string> TokenCreateImpersonalisationTokenAsync(HttpClient httpClient, CancellationToken cancellationToken = default)
		{
			return CurrentServerConnection.TokenCreateImpersonalisationTokenAsync(httpClient, cancellationToken);
		}

		/// <summary>
		/// Forwarded as is. The throwEx flag decides in the inner connection whether an
		/// unauthenticated state throws or returns false.
		/// </summary>
		public bool IsAuthenticated(bool throwEx)
		{
			return CurrentServerConnection.IsAuthenticated(throwEx);
		}

		/// <summary>
		/// From here on, each internal override forwards its arguments unchanged to the inner
		/// connection and returns its result. Locks, ids and errors are those of the REST
		/// implementation.
		/// </summary>
		internal override EntryLock AcquireLockInternal(string[] item, bool noExceptions, bool customEntry = false)
		{
			return CurrentConnection.AcquireLockInternal(item, noExceptions, customEntry);
		}

		internal override EntryLock AcquireNamedLockInternal(string name)
		{
			return CurrentConnection.AcquireNamedLockInternal(name);
		}

		internal override void AcquirePermanentLockInternal(string groupId, string[] items, string machineId, DateTime? expire)
		{
			CurrentConnection.AcquirePermanentLockInternal(groupId, items, machineId, expire);
		}

		internal override void AddFavoriteInternal(string id)
		{
			CurrentConnection.AddFavoriteInternal(id);
		}

		internal override string AddQueryInternal(QueryEntry query)
		{
			return CurrentConnection.AddQueryInternal(query);
		}

		internal override void ArchiveFileInternal(string id, DateTime expirationDate, bool keepDate, FileSystemEditOptions opt)
		{
			CurrentConnection.ArchiveFileInternal(id, expirationDate, keepDate, opt);
		}

		internal override void CancelBackgroundJobInternal(int jobId)
		{
			CurrentConnection.CancelBackgroundJobInternal(jobId);
		}

		internal override void ChangePasswordInternal(string username, string oldPassword, string newPassword, string secondFactor, params LoginParameter[] param)
		{
			CurrentConnection.ChangePasswordInternal(username, oldPassword, newPassword, secondFactor, param);
		}

		/// <summary>
		/// The int result is whatever count the inner connection reports. Progress reporting is
		/// passed through unchanged.
		/// </summary>
		internal override int CopyEntriesInternal(IProgressStatus progress, string[] ids, string destination, FileSystemEditOptions opt)
		{
			return CurrentConnection.CopyEntriesInternal(progress, ids, destination, opt);
		}

		internal override string CreateFieldGroupInternal(string parentId, string name)
		{
			return CurrentConnection.CreateFieldGroupInternal(parentId, name);
		}

		internal override string CreateFieldInternal(string parentId, MetaField field)
		{
			return CurrentConnection.CreateFieldInternal(parentId, field);
		}

		/// <summary>
		/// The stream is passed through without being read or disposed here, so ownership stays
		/// with the caller and the inner call.
		/// </summary>
		internal override string CreateFileInternal(IProgressStatus progress, string parentId, string name, System.IO.Stream stream, FieldData[] metadata, FileSystemEditOptions opt = FileSystemEditOptions.None, FileImportDates importDates = null)
		{
			return CurrentConnection.CreateFileInternal(progress, parentId, name, stream, metadata, opt, importDates);
		}

		internal override string CreateFolderInternal(string parent, FolderInfo info, FileSystemEditOptions opt)
		{
			return CurrentConnection.CreateFolderInternal(parent, info, opt);
		}

		/// <summary>
		/// Async forwarders like this return the inner task directly, with no await and no added
		/// context handling.
		/// </summary>
		internal override Task<string> CreateFolderInternalAsync(string parent, FolderInfo info, FileSystemEditOptions opt)
		{
			return CurrentConnection.CreateFolderInternalAsync(parent, info, opt);
		}

		internal override string CreateGroupInternal(UserManagementGroup group)
		{
			return CurrentConnection.CreateGroupInternal(group);
		}

		/// <summary>
		/// Token lifetime and requester details go to the inner connection unchanged. No validation
		/// of lifeTime happens here.
		/// </summary>
		internal override string CreateImpersonalisationTokenInternal(string requesterSessionId, string applicationName, string requester, string requesterDisplayName, TimeSpan lifeTime)
		{
			return CurrentConnection.CreateImpersonalisationTokenInternal(requesterSessionId, applicationName, requester, requesterDisplayName, lifeTime);
		}

		internal override string CreateLinkInternal(string parent, string source, string name)
		{
			return CurrentConnection.CreateLinkInternal(parent, source, name);
		}

		internal override void CreatePasswordPolicyInternal(UserManagementPasswordPolicy pwdPolicy)
		{
			CurrentConnection.CreatePasswordPolicyInternal(pwdPolicy);
		}

		internal override string CreateUserInternal(UserManagementUser user)
		{
			return CurrentConnection.CreateUserInternal(user);
		}

		internal override void CreateVersionInternal(VersionInfo info, bool keepDate, FileSystemEditOptions opt)
		{
			CurrentConnection.CreateVersionInternal(info, keepDate, opt);
		}

		internal override Task CreateVersionInternalAsync(VersionInfo info, bool keepDate, FileSystemEditOptions opt)
		{
			return CurrentConnection.CreateVersionInternalAsync(info, keepDate, opt);
		}

		internal override int DeleteEntriesInternal(string[] ids)
		{
			return CurrentConnection.DeleteEntriesInternal(ids);
		}

		internal override void DeleteGroupInternal(string groupID)
		{
			CurrentConnection.DeleteGroupInternal(groupID);
		}

		internal override void DeletePasswordPolicyInternal(string pwdPolicyName)
		{
			CurrentConnection.DeletePasswordPolicyInternal(pwdPolicyName);
		}

		internal override void DeleteUserInternal(string userID)
		{
			CurrentConnection.DeleteUserInternal(userID);
		}

		/// <summary>
		/// Unlike DeleteEntriesInternal, this passes ignoreDependencies and a comment. Both are
		/// interpreted by the inner connection.
		/// </summary>
		internal override int DestroyEntriesInternal(string[] ids, bool ignoreDependencies, string comment)
		{
			return CurrentConnection.DestroyEntriesInternal(ids, ignoreDependencies, comment);
		}

		internal override void DisableFavoriteChangeNotificationsInternal(string id)
		{
			CurrentConnection.DisableFavoriteChangeNotificationsInternal(id);
		}

		/// <summary>
		/// Skipped while Dispose runs base disposal, so that a disconnect during that window does
		/// not go through the inner connection. At any other time the call is forwarded with
		/// dropSavedCredentials.
		/// </summary>
		internal override void DisconnectInternal(bool dropSavedCredentials)
		{
			if (!m_disposing)
				CurrentConnection.DisconnectInternal(dropSavedCredentials);
		}

		/// <summary>
		/// Read-only pass-through. Session ownership is decided entirely by the inner connection.
		/// </summary>
		public override bool NoSessionOwner => CurrentConnection.NoSessionOwner;

		internal override int DMSXImportInternal(string parent, System.IO.Stream stream, string password)
		{
			return CurrentConnection.DMSXImportInternal(parent, stream, password);
		}

		/// <summary>
		/// hash and reloadHash go to the inner download unchanged. The caller's stream receives the
		/// data and is not closed here.
		/// </summary>
		internal override void DownloadToStreamInternal(IProgressStatus progress, string fileId, string version, System.IO.Stream stream, byte[] hash, bool reloadHash = false)
		{
			CurrentConnection.DownloadToStreamInternal(progress, fileId, version, stream, hash, reloadHash);
		}

		internal override void DropApplicationImpersonalisationTokensInternal(string applicationName)
		{
			CurrentConnection.DropApplicationImpersonalisationTokensInternal(applicationName);
		}

		internal override void DropImpersonalisationTokensInternal(string[] tokens)
		{
			CurrentConnection.DropImpersonalisationTokensInternal(tokens);
		}

		internal override void DropLockInternal(string groupId, string[] items)
		{
			CurrentConnection.DropLockInternal(groupId, items);
		}

		internal override void EnableFavoriteChangeNotificationsInternal(string id)
		{
			CurrentConnection.EnableFavoriteChangeNotificationsInternal(id);
		}

		internal override UserManagementGroup[] GetAllGroupsInternal()
		{
			return CurrentConnection.GetAllGroupsInternal();
		}

		internal override UserManagementPasswordPolicy[] GetAllPasswordPoliciesInternal()
		{
			return CurrentConnection.GetAllPasswordPoliciesInternal();
		}

		internal override UserManagementUser[] GetAllUserInternal()
		{
			return CurrentConnection.GetAllUserInternal();
		}

		internal override EntriesResult GetChildEntriesInternal(string parent, FileSystemEntryType types)
		{
			return CurrentConnection.GetChildEntriesInternal(parent, types);
		}

		internal override Task<EntriesResult> GetChildEntriesInternalAsync(string parent, FileSystemEntryType types)
		{
			return CurrentConnection.GetChildEntriesInternalAsync(parent, types);
		}

		internal override ConfigurationPart[] GetConfigurationPartsInternal(string[] groupIds)
		{
			return CurrentConnection.GetConfigurationPartsInternal(groupIds);
		}

		internal override IDictionary<string, string> GetConfigurationStringsInternal()
		{
			return CurrentConnection.GetConfigurationStringsInternal();
		}

		internal override IEnumerable<Credential> GetConnectionCredentialsInternal()
		{
			return CurrentConnection.GetConnectionCredentialsInternal();
		}

		internal override CredRule[] GetConnectionRulesInternal()
		{
			return CurrentConnection.GetConnectionRulesInternal();
		}

		internal override Credential[] GetCredentialsInternal(string obj)
		{
			return CurrentConnection.GetCredentialsInternal(obj);
		}

		internal override CredObject[] GetCredObjectsInternal(string parent, CredObjectType[] types)
		{
			return CurrentConnection.GetCredObjectsInternal(parent, types);
		}

		/// <summary>
		/// Both out values are filled by the inner connection's call.
		/// </summary>
		internal override CredRule[] GetCredRulesInternal(string obj, out bool stopInheritance, out bool? hideInaccesible)
		{
			return CurrentConnection.GetCredRulesInternal(obj, out stopInheritance, out hideInaccesible);
		}

		internal override FileSystemEntry[] GetEntriesInternal(string[] ids)
		{
			return CurrentConnection.GetEntriesInternal(ids);
		}

		internal override Task<FileSystemEntry[]> GetEntriesInternalAsync(string[] ids)
		{
			return CurrentConnection.GetEntriesInternalAsync(ids);
		}

		internal override FileSystemEntry[] GetFavoritesInternal(FileSystemEntryType types)
		{
			return CurrentConnection.GetFavoritesInternal(types);
		}

		internal override Task<FileSystemEntry[]> GetFavoritesInternalAsync(FileSystemEntryType types)
		{
			return CurrentConnection.GetFavoritesInternalAsync(types);
		}

		internal override MetaField[] GetFieldDataInternal(string[] ids)
		{
			return CurrentConnection.GetFieldDataInternal(ids);
		}

		internal override FileDataInfo[] GetFilesInternal(string[] ids, GetFilesFlag flag = GetFilesFlag.None)
		{
			return CurrentConnection.GetFilesInternal(ids, flag);
		}

		internal override Task<FileDataInfo[]> GetFilesInternalAsync(string[] ids, GetFilesFlag flag = GetFilesFlag.None)
		{
			return CurrentConnection.GetFilesInternalAsync(ids, flag);
		}

		internal override FolderInfo[] GetFoldersInternal(string[] ids)
		{
			return CurrentConnection.GetFoldersInternal(ids);
		}

		internal override Task<FolderInfo[]> GetFoldersInternalAsync(string[] ids)
		{
			return CurrentConnection.GetFoldersInternalAsync(ids);
		}

		internal override FolderInfo[] GetFoldersWithFieldInternal(string fieldId)
		{
			return CurrentConnection.GetFoldersWithFieldInternal(fieldId);
		}

		internal override Notification[] GetJobNotificationsInternal(int jobId)
		{
			return CurrentConnection.GetJobNotificationsInternal(jobId);
		}

		internal override FileSystemEntry[] GetLockedEntriesInternal(FileSystemEntryType types)
		{
			return CurrentConnection.GetLockedEntriesInternal(types);
		}

		internal override Task<FileSystemEntry[]> GetLockedEntriesInternalAsync(FileSystemEntryType types)
		{
			return CurrentConnection.GetLockedEntriesInternalAsync(types);
		}

		internal override QueryEntry[] GetQueriesInternal(string id = null)
		{
			return CurrentConnection.GetQueriesInternal(id);
		}

		internal override FileSystemEntry[] GetRecentEditsInternal()
		{
			return CurrentConnection.GetRecentEditsInternal();
		}

		internal override Task<FileSystemEntry[]> GetRecentEditsInternalAsync()
		{
			return CurrentConnection.GetRecentEditsInternalAsync();
		}

		internal override ServerInformations GetServerInformationInternal()
		{
			return CurrentConnection.GetServerInformationInternal();
		}

		internal override Task<ServerInformations> GetServerInformationInternalAsync()
		{
			return CurrentConnection.GetServerInformationInternalAsync();
		}

		internal override string[] GetUserNotificationFavoritesInternal()
		{
			return CurrentConnection.GetUserNotificationFavoritesInternal();
		}

		internal override Task<string[]> GetUserNotificationFavoritesInternalAsync()
		{
			return CurrentConnection.GetUserNotificationFavoritesInternalAsync();
		}

		internal override VersionInfo GetVersionInternal(string id, string version, bool withMetadata = false)
		{
			return CurrentConnection.GetVersionInternal(id, version, withMetadata);
		}

		internal override Task<VersionInfo> GetVersionInternalAsync(string id, string version, bool withMetadata = false)
		{
			return CurrentConnection.GetVersionInternalAsync(id, version, withMetadata);
		}

		internal override VersionInfo[] GetVersionsInternal(string[] ids, bool withMetadata = false)
		{
			return CurrentConnection.GetVersionsInternal(ids, withMetadata);
		}

		internal override Task<VersionInfo[]> GetVersionsInternalAsync(string[] ids, bool withMetadata = false)
		{
			return CurrentConnection.GetVersionsInternalAsync(ids, withMetadata);
		}

		internal override void ImpersonateInternal(string token, string applicationName)
		{
			CurrentConnection.ImpersonateInternal(token, applicationName);
		}

		/// <summary>
		/// Calls m_restConnection directly rather than through CurrentConnection. A failed login
		/// can be translated only here.
		/// </summary>
		internal override void LoginInternal(IProgressStatus progress, string username, string password, string secondFactor, params LoginParameter[] param)
		{
			try
			{
				m_restConnection.LoginInternal(progress, username, password, secondFactor, param);
			}
			catch (Exception _exc) when (_exc.Unwrap().InnerException is HttpRequestException exc && exc.InnerException != null)
			{
				Logging.WriteException(_exc);
				throw new DMSLoginException(LoginResultType.ConnectFailed, exc.InnerException);
			}
		}

		internal override void ModifyDmsParametersInternal(DmsParameters dmsParams)
		{
			CurrentConnection.ModifyDmsParametersInternal(dmsParams);
		}

		internal override void ModifyFileInternal(FileDataInfo info, FileSystemEditOptions opt)
		{
			CurrentConnection.ModifyFileInternal(info, opt);
		}

		internal override void ModifyFolderInternal(FolderInfo info, FileSystemEditOptions opt)
		{
			CurrentConnection.ModifyFolderInternal(info, opt);
		}

		internal override void ModifyGroupInternal(UserManagementGroup group)
		{
			CurrentConnection.ModifyGroupInternal(group);
		}

		internal override void ModifyPasswordPolicyInternal(UserManagementPasswordPolicy pwdPolicy)
		{
			CurrentConnection.ModifyPasswordPolicyInternal(pwdPolicy);
		}

		internal override void ModifyUserInternal(UserManagementUser user)
		{
			CurrentConnection.ModifyUserInternal(user);
		}

		internal override void MoveEntryInternal(string id, string newName, string newParent, FileSystemEditOptions opt)
		{
			CurrentConnection.MoveEntryInternal(id, newName, newParent, opt);
		}

		/// <summary>
		/// cancel is handed to the inner connection, which decides when to poll it. fileDownload is
		/// called by the inner implementation for each element.
		/// </summary>
		internal override void MultiFileDownloadInternal(IProgressStatus progress, MultiDownloadElement[] elements, MultiFileDownloadDelegate fileDownload, Func<bool> cancel)
		{
			CurrentConnection.MultiFileDownloadInternal(progress, elements, fileDownload, cancel);
		}

		internal override void OcrFileInternal(string id)
		{
			CurrentConnection.OcrFileInternal(id);
		}

		internal override string ParseDMSXImportResultInternal(int type, int code, string message)
		{
			return CurrentConnection.ParseDMSXImportResultInternal(type, code, message);
		}

		/// <summary>
		/// The sequence is returned as the inner connection produced it. If that sequence is lazy,
		/// the search work happens when the caller enumerates it.
		/// </summary>
		internal override IEnumerable<SearchFileResult> PerformSearchInternal(string query, Dictionary<string, string> options)
		{
			return CurrentConnection.PerformSearchInternal(query, options);
		}

		/// <summary>
		/// noExceptions is passed through. The inner connection decides whether failures throw or
		/// only make the result false.
		/// </summary>
		internal override bool ReleasePermanentLockInternal(string groupId, string[] items, bool noExceptions)
		{
			return CurrentConnection.ReleasePermanentLockInternal(groupId, items, noExceptions);
		}

		internal override void RemoveFavoriteInternal(string id)
		{
			CurrentConnection.RemoveFavoriteInternal(id);
		}

		internal override void RemoveFieldGroupInternal(string id)
		{
			CurrentConnection.RemoveFieldGroupInternal(id);
		}

		internal override void RemoveFieldInternal(string id)
		{
			CurrentConnection.RemoveFieldInternal(id);
		}

		internal override void RemoveFileInternal(string id, bool ignoreDeps)
		{
			CurrentConnection.RemoveFileInternal(id, ignoreDeps);
		}

		internal override void RemoveFolderInternal(string id)
		{
			CurrentConnection.RemoveFolderInternal(id);
		}

		internal override void RemoveLinkInternal(string id)
		{
			CurrentConnection.RemoveLinkInternal(id);
		}

		internal override void RemoveQueryInternal(string id)
		{
			CurrentConnection.RemoveQueryInternal(id);
		}

		internal override void RenameEntryInternal(string id, string newName)
		{
			CurrentConnection.RenameEntryInternal(id, newName);
		}

		internal override PathResult ResolvePathInternal(string path)
		{
			return CurrentConnection.ResolvePathInternal(path);
		}

		internal override void ResumeBackgroundJobInternal(int jobId, Dictionary<string, string> arguments)
		{
			CurrentConnection.ResumeBackgroundJobInternal(jobId, arguments);
		}

		internal override void RevertToVersionInternal(string id, string version, FileSystemEditOptions opt)
		{
			CurrentConnection.RevertToVersionInternal(id, version, opt);
		}

		internal override void SaveConnectionRulesInternal(CredRule[] rules)
		{
			CurrentConnection.SaveConnectionRulesInternal(rules);
		}

		/// <summary>
		/// Two overloads are forwarded: this one saves the rules for a single object, and the next
		/// saves a batch of SaveRulesInfo entries.
		/// </summary>
		internal override void SaveCredRulesInternal(string obj, CredRule[] rules, bool stopInheritance, bool? hideInaccessible, string sourceName, string sourceDisplayName)
		{
			CurrentConnection.SaveCredRulesInternal(obj, rules, stopInheritance, hideInaccessible, sourceName, sourceDisplayName);
		}

		internal override void SaveCredRulesInternal(SaveRulesInfo[] saveRulesInfo)
		{
			CurrentConnection.SaveCredRulesInternal(saveRulesInfo);
		}

		internal override void SetConfigurationPartsInternal(ConfigurationPart[] parts)
		{
			CurrentConnection.SetConfigurationPartsInternal(parts);
		}

		internal override void SetConfigurationStringsInternal(IDictionary<string, string> configurations)
		{
			CurrentConnection.SetConfigurationStringsInternal(configurations);
		}

		internal override void UnlockUserInternal(string userID)
		{
			CurrentConnection.UnlockUserInternal(userID);
		}

		internal override void UpdateCurrentClientLanguageInternal(string language)
		{
			CurrentConnection.UpdateCurrentClientLanguageInternal(language);
		}

		internal override void UpdateFieldDataInternal(MetaField field)
		{
			CurrentConnection.UpdateFieldDataInternal(field);
		}

		/// <summary>
		/// As with CreateFileInternal, the stream is only handed on and stays owned by the caller.
		/// </summary>
		internal override void UpdateFileInternal(IProgressStatus progress, string fileId, System.IO.Stream stream, FileSystemEditOptions opt = FileSystemEditOptions.None)
		{
			CurrentConnection.UpdateFileInternal(progress, fileId, stream, opt);
		}

		internal override void UpdateLanguagesInternal(LanguageSettings languageSettings)
		{
			CurrentConnection.UpdateLanguagesInternal(languageSettings);
		}

		/// <summary>
		/// Configuration objects live on the inner connection. The internal setters write there, so
		/// both objects always report the same values.
		/// </summary>
		public override ConnectionConfiguration Configuration { get => CurrentConnection.Configuration; internal set => CurrentConnection.Configuration = value; }

		public override MailConnectionConfiguration MailConfiguration { get => CurrentConnection.MailConfiguration; internal set => CurrentConnection.MailConfiguration = value; }

		public override PluginConfiguration[] PluginConfig { get => CurrentConnection.PluginConfig; internal set => CurrentConnection.PluginConfig = value; }

		internal override IEnumerable<SavedLogin> GetSavedLoginsInternal()
		{
			return CurrentConnection.GetSavedLoginsInternal();
		}

		internal override void DropSavedLoginsInternal(SavedLogin[] logins)
		{
			CurrentConnection.DropSavedLoginsInternal(logins);
		}

		internal override MailConnectionConfiguration GetMailConfigurationInternal()
		{
			return CurrentConnection.GetMailConfigurationInternal();
		}

		internal override void SetMailConfigurationInternal(MailConnectionConfiguration mcc)
		{
			CurrentConnection.SetMailConfigurationInternal(mcc);
		}

		/// <summary>
		/// Recipients, subject, profile and language go to the inner connection unchanged.
		/// </summary>
		internal override void SendSystemMailInternal(string To, string[] cc, string[] bcc, string subject, string profile, string language)
		{
			CurrentConnection.SendSystemMailInternal(To, cc, bcc, subject, profile, language);
		}

		internal override void GenerateNewMailCertificateInternal(string profileName)
		{
			CurrentConnection.GenerateNewMailCertificateInternal(profileName);
		}

		internal override SecondFactorInfo InitTwoFactorInternal()
		{
			return CurrentConnection.InitTwoFactorInternal();
		}

		internal override void ConfirmTwoFactorInternal(string code)
		{
			CurrentConnection.ConfirmTwoFactorInternal(code);
		}

		internal override void ResetTwoFactorInternal(string userId)
		{
			CurrentConnection.ResetTwoFactorInternal(userId);
		}

		internal override QueryableResult<IDashboardEntry> GetDashboardInternal()
		{
			return CurrentConnection.GetDashboardInternal();
		}

		internal override DateTime GetDashboardLastChangedInternal()
		{
			return CurrentConnection.GetDashboardLastChangedInternal();
		}

		internal override Task<DateTime> GetDashboardLastChangedInternalAsync()
		{
			return CurrentConnection.GetDashboardLastChangedInternalAsync();
		}

		/// <summary>
		/// The BackgroundTask returned is the inner connection's own. Progress and results come
		/// from it.
		/// </summary>
		internal override BackgroundTask<ScanImportResult> ScanImportInternal(System.IO.Stream stream, string scanRef)
		{
			return CurrentConnection.ScanImportInternal(stream, scanRef);
		}

		/// <summary>
		/// Status and the identity properties below read straight from the inner connection on each
		/// call. Nothing is cached here, so values change as soon as the REST connection updates
		/// them.
		/// </summary>
		public override ConnectionStatus Status => CurrentConnection.Status;

		public override string ServerUserId => CurrentConnection.ServerUserId;

		public override string ConnectionId => CurrentConnection.ConnectionId;

		/// <summary>
		/// Setting Name renames the inner connection. The name given to the constructor is just its
		/// starting value.
		/// </summary>
		public override string Name { get => CurrentConnection.Name; set => CurrentConnection.Name = value; }

		public override string Uri => CurrentConnection.Uri;

		public override string UserName => CurrentConnection.UserName;

		public override string UserDisplayName => CurrentConnection.UserDisplayName;

		public override string WarnTextDiskQuota => CurrentConnection.WarnTextDiskQuota;
	}
}
