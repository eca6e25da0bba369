/*
 * Implements user-management calls and the nested helper types that the REST connection uses for
 * call results, device keys, streamed queries, dashboard data and a SOAP login message. The
 * user-management methods check authentication, send a request through PerformRequest, block on
 * the task and convert the server types to DMS types. RunWebSocketQuery starts a query on the
 * server, and StartWebSocketThread then reads that query's messages over a web socket into a
 * BlockingCollection that a consumer drains. DefaultChallengeResponseCrypto keeps RSA keys in
 * named CSP key containers and identifies a key by a SHA-256 hash of its public exponent and
 * modulus. The dashboard wrappers expose server dashboard records through the IDashboardEntry
 * interfaces, and CheckTypes holds XmlSerializer shapes for a SOAP login envelope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using System.Xml.Serialization;
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Net;
using System.IO;

using MelnoTec.Common;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.DMS.Connection.ServerV2;

namespace MelnoTec.DMS.Connection.REST
{
	public partial class ServerRESTConnection : DMSConnection, IServerConnection
	{
        #region Internal API
        #region UserManager
        internal override Types.UserManagementGroup[] GetAllGroupsInternal()
		{
			// The authentication check runs before any request is built, as in each method of this
			// region.
			IsAuthenticated(true);
			// The async request runs inside Task.Run and is blocked on with .Result, so its
			// continuations run on the thread pool rather than on a caller's synchronization
			// context; an exception surfacing through .Result arrives wrapped in an
			// AggregateException. The call result passes through Throw() before Groups is read and
			// converted.
			return ServerRESTTypeConversions.ToDMSArray(Task.Run(async () => { return await PerformRequest<ServerV2.GetAllGroupsResult>(HttpMethod.Get, "dms/UserManagement/GetAllGroups").ConfigureAwait(false); }).Result.Throw().Groups);
		}

		internal override Types.UserManagementPasswordPolicy[] GetAllPasswordPoliciesInternal()
		{
			IsAuthenticated(true);
			// Same pattern as GetAllGroupsInternal, reading the PwdPolicy array of the result.
			return ServerRESTTypeConversions.ToDMSArray(Task.Run(async () => { return await PerformRequest<ServerV2.GetAllPasswordPoliciesResult>(HttpMethod.Get, "dms/UserManagement/GetAllPasswordPolicies").ConfigureAwait(false); }).Result.Throw().PwdPolicy);
		}

		internal override Types.UserManagementUser[] GetAllUserInternal()
		{
			IsAuthenticated(true);
			// Same pattern as GetAllGroupsInternal, reading the User array of the result.
			return ServerRESTTypeConversions.ToDMSArray(Task.Run(async () => { return await PerformRequest<ServerV2.GetAllUserResult>(HttpMethod.Get, "dms/UserManagement/GetAllUser").ConfigureAwait(false); }).Result.Throw().User);
		}

		internal override void ResetTwoFactorInternal(string userId)
		{
			IsAuthenticated(true);
			var req = new ServerV2.ResetTwoFactorAuthRequest
			{
				UserID = userId
			};

			var result = Task.Run(async () => { return await PerformRequest<ServerV2.ResetTwoFactorAuthRequest, ServerV2.ResetTwoFactorAuthResult > (HttpMethod.Post, "dms/UserManagement/ResetTwoFactor", req).ConfigureAwait(false); }).Result.Throw();
			// Only when the server returns a configuration are its permissions re-encoded against
			// m_srvAPI and the converted configuration stored on this connection; otherwise the
			// current Configuration is left unchanged.
			if (result.Configuration != null)
			{
				var encoded = GetPermissionList(m_srvAPI, result.Configuration.Permissions);
				result.Configuration.Permissions = encoded.ToArray();
				this.Configuration = ServerRESTTypeConversions.ToDMSType(result.Configuration);
			}
		}
		#endregion

		/// <summary>
		/// Holds the outcome of one request: a response or failure details, plus the call id, an
		/// optional two-factor challenge and a job id for async work.
		/// </summary>
		internal struct CallResult<T>
		{
			/// <summary>
			/// Actual result of the call.
			/// This will be valid if the result type is successful.
			/// </summary>
			public T Response { get; set; }
			/// <summary>
			/// Type of the result.
			/// </summary>
			public ServerV2.RequestResultType Type { get; set; }
			/// <summary>
			/// In case of a failing call, this will contain the error code.
			/// </summary>
			public Int32 Code { get; set; }
			/// <summary>
			/// In case of a failing call, this will contain the detailed message for the error.
			/// </summary>
			public String Message { get; set; }
			/// <summary>
			/// The unique id of the request that generated this result.
			/// </summary>
			public UInt32 CallId { get; set; }
			/// <summary>
			/// In case of a required dual factor authentication, a random challenge by the server that must be returned with the next request.
			/// </summary>
			public Byte[] Challenge { get; set; }
			/// <summary>
			/// The jobid in case of an async result.
			/// </summary>
			public string JobId { get; set; }
			/// <summary>
			/// Exception if something with the request/response went wrong
			/// </summary>
			public Exception Exception { get; set; }

			/// <summary>
			/// Converting to T yields Response whatever Type or Exception hold, so test the bool
			/// conversion first when a failure is possible.
			/// </summary>
			public static implicit operator T(CallResult<T> r) => r.Response;

			/// <summary>
			/// True means only that no exception was recorded; Type and Code are not consulted, so
			/// a failing Type without an Exception still converts to true.
			/// </summary>
			public static implicit operator bool(CallResult<T> r) => r.Exception == null;
		}

		private class DefaultChallengeResponseCrypto : IChallengeResponseCrypto
		{
			/// <summary>
			/// Removes the key in the named container and returns its key id, or null when ident is
			/// empty or when opening, exporting or hashing fails, for example because the container
			/// holds no key.
			/// </summary>
			public string DropChallengeResponseKey(string ident)
			{
				if (String.IsNullOrEmpty(ident))
					return null;

				try
				{
					var csp = new CspParameters();
					csp.KeyContainerName = ident;
					csp.Flags = CspProviderFlags.UseExistingKey;
					using (var rsa = new RSACryptoServiceProvider(4096, csp))
					{
						// With PersistKeyInCsp false the key is deleted from the container when
						// rsa is disposed at the end of the using block; the id is computed from
						// the public part before that happens.
						rsa.PersistKeyInCsp = false;
						try
						{
							var key = rsa.ExportParameters(false);
							using (var sha = SHA256.Create())
								return sha.ComputeHash(key.Exponent.Concat(key.Modulus).ToArray()).ToHexString();
						}
						catch (Exception)
						{
							return null;
						}
					}
				}
				catch
				{
					return null;
				}
			}
			/// <summary>
			/// Signs a server challenge with the key stored under ident. UseExistingKey makes the
			/// constructor throw when no key is there, and unlike the other methods ident is not
			/// checked and exceptions reach the caller.
			/// </summary>
			public ChallengeResponse GenerateChallengeResponse(string ident, byte[] challenge)
			{
				var ret = new ChallengeResponse();
				var csp = new CspParameters();
				csp.KeyContainerName = ident;
				csp.Flags = CspProviderFlags.UseExistingKey;

				using (var rsa = new RSACryptoServiceProvider(4096, csp))
				{
					var key = rsa.ExportParameters(false);
					byte[] hash;
					using (var sha = SHA256.Create())
					{
						var h = sha.ComputeHash(key.Exponent.Concat(key.Modulus).ToArray());
						// The key id uses the same hash as DropChallengeResponseKey and
						// GenerateChallengeResponseKey, so it equals the id those methods report
						// for the same container.
						ret.KeyId = h.ToHexString();
					}

					using (var sha = SHA512.Create())
					{
						// The challenge is hashed with SHA-512 and the hash is signed; the OID
						// passed to SignHash must name that same algorithm, and this overload uses
						// PKCS#1 v1.5 padding.
						hash = sha.ComputeHash(challenge);
					}

					ret.Response = rsa.SignHash(hash, CryptoConfig.MapNameToOID("SHA512"));
				}
				return ret;
			}

			/// <summary>
			/// Without UseExistingKey the container's key is opened if present and otherwise a new
			/// 4096-bit key is created and persisted there, so repeated calls with one ident return
			/// the same key. Returns the PEM public key and its key id, or null for an empty ident.
			/// </summary>
			public ChallengeResponseKey GenerateChallengeResponseKey(string ident)
			{
				if (String.IsNullOrEmpty(ident))
					return null;

				var csp = new CspParameters();
				csp.KeyContainerName = ident;
				csp.Flags = CspProviderFlags.UseArchivableKey | CspProviderFlags.NoPrompt;
				using (var rsa = new RSACryptoServiceProvider(4096, csp))
				{
					var key = rsa.ExportParameters(false);
					var ret = new ChallengeResponseKey();
					ret.PublicKey = PEMEncodedKey.EncodePublicKey(key);

					using (var sha = SHA256.Create())
					{
						var h = sha.ComputeHash(key.Exponent.Concat(key.Modulus).ToArray());
						ret.KeyId = h.ToHexString();
					}

					return ret;
				}
			}

			/// <summary>
			/// Returns the hex SHA-256 of the public key held under ident, creating a 1024-bit key
			/// first when none exists, so the id stays the same for that container across calls;
			/// null for an empty ident.
			/// </summary>
			public string GenerateDeviceId(string ident)
			{
				if (String.IsNullOrEmpty(ident))
					return null;
				var csp = new CspParameters { KeyContainerName = ident, Flags = CspProviderFlags.UseExistingKey };
				RSACryptoServiceProvider rsa = null;
				try
				{
					// The first attempt opens only an existing key; an exception with the listed
					// HResult is logged as a missing key, any other exception is logged in full,
					// and in both cases rsa stays null.
					try
					{
						rsa = new RSACryptoServiceProvider(1024, csp);
					}
					catch (CryptographicException ce) when (ce.HResult == -2146893802)
					{
						Logging.WriteWarn($"No such key stored.");
					}
					catch (Exception ex)
					{
						Logging.WriteException(ex);
					}
					// The retry without UseExistingKey creates the key; an exception here is not
					// caught and leaves the method after the finally block runs.
					if (rsa == null)
					{
						csp.Flags = CspProviderFlags.UseArchivableKey | CspProviderFlags.NoPrompt;
						rsa = new RSACryptoServiceProvider(1024, csp);
					}


					var key = rsa.ExportParameters(false);
					using (var sha = SHA256.Create())
					{
						return sha.ComputeHash(key.Exponent.Concat(key.Modulus).ToArray()).ToHexString();
					}
				}
				finally
				{
					// rsa is disposed by hand because it can be assigned in two places;
					// PersistKeyInCsp keeps its default, so the key stays in the container.
					if (rsa != null)
						rsa.Dispose();
				}
			}
		}

		/// <summary>
		/// Returns the value stored under name, or "" when the key is absent.
		/// </summary>
		internal static string GetValueOrEmpty<T, U>(Dictionary<string, string> dict, string name)
		{
			if (dict.TryGetValue(name, out var value))
				return value;
			return "";
		}

		/// <summary>
		/// Posts the query; the returned WebSocketResult carries the WebSocketId that
		/// StartWebSocketThread needs to attach to the streamed results.
		/// </summary>
		async Task<CallResult<ServerV2.WebSocketResult>> RunWebSocketQuery(ServerV2.PerformQueryRequest req)
			=> await PerformRequest<ServerV2.PerformQueryRequest, ServerV2.WebSocketResult>(HttpMethod.Post, "dms/Metadata/PerformQuery", req).ConfigureAwait(false);

		/// <summary>
		/// Streams the messages of a started query into queue until the server closes the socket or
		/// an error occurs. The consumer receives each Text message as a WebSocketMessage, a null
		/// item when the server closes, or the Exception when connecting, receiving or parsing
		/// fails.
		/// </summary>
		async Task StartWebSocketThread(ServerRESTConnection connection, ServerV2.PerformQueryRequest req, ServerV2.WebSocketResult res, BlockingCollection<object> queue)
		{
			ClientWebSocket ws = null;

			try
			{
				ws = new ClientWebSocket();
				// The socket path joins the connection's session id and the query's WebSocketId,
				// each URL-encoded so a character such as a slash cannot split the path.
				var uri = new UriBuilder(new Uri(connection.ConnectionUri).Append($"dms/Core/socket/{WebUtility.UrlEncode(connection.m_sessionId)}/{WebUtility.UrlEncode(res.WebSocketId)}"));
				// The scheme follows the HTTP URI: https becomes wss and anything else becomes ws.
				if (uri.Scheme == "https")
					uri.Scheme = "wss";
				else
					uri.Scheme = "ws";

				try
				{
					await ws.ConnectAsync(uri.Uri, System.Threading.CancellationToken.None);

					// One 8192-byte buffer is reused for every read, and the parts of one message
					// collect in a MemoryStream until EndOfMessage; a 20,000-byte message, for
					// instance, can arrive as reads of 8192, 8192 and 3616 bytes.
					var buffer = new ArraySegment<byte>(new byte[8192]);
					while (ws.State == WebSocketState.Open)
					{
						WebSocketReceiveResult result = null;
						using (var ms = new MemoryStream())
						{
							do
							{
								result = await ws.ReceiveAsync(buffer, System.Threading.CancellationToken.None);
								// On Close the null end marker is queued and adding is completed
								// before the close handshake is answered, so a consumer waiting on
								// the queue wakes even if closing the output fails.
								if (result.MessageType == WebSocketMessageType.Close)
								{
									queue.Add(null);
									queue.CompleteAdding();
									await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, System.Threading.CancellationToken.None);
								}
								else
								{
									ms.Write(buffer.Array, buffer.Offset, result.Count);
								}
							}
							while (result.MessageType != WebSocketMessageType.Close && !result.EndOfMessage);

							// The stream is rewound before deserializing; Binary messages are read
							// but then dropped, because only Text messages are parsed.
							ms.Seek(0, SeekOrigin.Begin);
							if (result.MessageType == WebSocketMessageType.Text)
							{
								var obj = await JsonSerializer.DeserializeAsync<WebSocketMessage>(ms, SerializerOptions);
								// Ping messages get a Pong on the same socket and never reach the
								// queue; a failed Pong send is ignored so the read loop goes on.
								if (obj.Type == "Ping")
								{
									try
									{
										var o = new WebSocketMessage<Object>();
										o.Type = "Pong";
										await ws.SendAsync(o.Serialize(), WebSocketMessageType.Text, true, System.Threading.CancellationToken.None);
									}
									catch
									{
									}
								}
								else
									queue.Add(obj);
							}
						}
					}
				}
				catch (Exception ex)
				{
					// The failure is handed to the consumer as a queued item, then adding is
					// completed.
					queue.Add(ex);
					queue.CompleteAdding();
				}
			}
			finally
			{
				ws = null;
			}
		}
        #endregion

        /// <summary>
        /// Dashboard entry as received from the server; Data keeps the server object inside a
        /// wrapper, so one instance serves both the server-typed property and IDashboardEntry.Data.
        /// </summary>
        [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
		sealed class ServerDashboardEntry : ServerV2.DashboardEntryBase, IDashboardEntry
		{
			ServerDashboardEntryDataWrapper m_data;

			public string ApplicationTitleSortString { get; set; }
			public ServerV2.DashboardEntryData Data
			{
				// Reading returns the wrapped server object, and assigning null clears the wrapper
				// so both views report null.
				get => m_data?.ServerData;
				set => m_data = value == null ? null : new ServerDashboardEntryDataWrapper(value);
			}
			IDashboardEntryData IDashboardEntry.Data => this.m_data;
		}

        [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
		sealed class ServerDashboardEntryDataWrapper : IDashboardEntryData
		{
			public ServerDashboardEntryDataWrapper(ServerV2.DashboardEntryData data)
			{
				ServerData = data;
			}

			internal ServerV2.DashboardEntryData ServerData { get; set; }
			/// <summary>
			/// Each read builds a new wrapper, or returns null when there is no server data or no
			/// main action.
			/// </summary>
			IDashboardEntryAction IDashboardEntryData.MainAction => ServerData?.MainAction == null ? null : new ServerDashboardEntryActionWrapper(ServerData?.MainAction);
			/// <summary>
			/// A missing list gives an empty sequence, never null; otherwise the Select is lazy, so
			/// each enumeration creates fresh wrappers and reflects the current AdditionalActions.
			/// </summary>
			IEnumerable<IDashboardEntryAction> IDashboardEntryData.AdditionalActions => ServerData?.AdditionalActions == null ? Array.Empty<IDashboardEntryAction>() : (IEnumerable<IDashboardEntryAction>)ServerData.AdditionalActions.Select((a) => new ServerDashboardEntryActionWrapper(a));
		}

        /// <summary>
        /// Read-only view of one action; each property returns null when the wrapped action is
        /// null.
        /// </summary>
        [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
		sealed class ServerDashboardEntryActionWrapper : IDashboardEntryAction
		{
			ServerV2.DashboardEntryAction m_data;

			public ServerDashboardEntryActionWrapper(ServerV2.DashboardEntryAction data)
			{
				m_data = data;
			}

			public string Name => m_data?.Name;
			public string Link => m_data?.Link;
			public string Icon => m_data?.Icon;
		}

        #region types for manual soap serialization

        /// <summary>
        /// Holds XmlSerializer types for a SOAP 1.1 login envelope built by hand: SOAPEnvelope
        /// wraps SOAPBody, whose content is a Login holding a LoginRequest.
        /// </summary>
        public class CheckTypes
        {
            [XmlRoot("Envelope", Namespace = "http://schemas.xmlsoap.org/soap/envelope/")]
            public class SOAPEnvelope<T>
            {
                [XmlElement(ElementName = "Body", Namespace = "http://schemas.xmlsoap.org/soap/envelope/")]
                public SOAPBody<T> Body { get; set; }

                /// <summary>
                /// The getter builds a new namespace set on each call, so the envelope is always
                /// written with the "s" prefix; the empty setter lets XmlSerializer accept the
                /// property and discards anything read back.
                /// </summary>
                [XmlNamespaceDeclarations]
                public XmlSerializerNamespaces xmlsn
                {
                    get
                    {
                        var xmlnsEmpty = new XmlSerializerNamespaces();
                        xmlnsEmpty.Add("s", "http://schemas.xmlsoap.org/soap/envelope/");

                        return xmlnsEmpty;
                    }
                    set
                    {
                    }
                }
            }

            [XmlType(Namespace = "http://schemas.xmlsoap.org/soap/envelope/")]
            public class SOAPBody<T>
            {
                /// <summary>
                /// The body element is written as "T" in the MelveVo namespace without a trailing
                /// slash. The message types below use a namespace with a trailing slash, so the two
                /// strings differ.
                /// </summary>
                [XmlElement(ElementName = "T", Namespace = "http://schemas.melnotec.com/MelveVo")]
                public T Content { get; set; }
            }

            [XmlType(Namespace = "http://schemas.melnotec.com/MelveVo/")]
            public class Login
            {
                /// <summary>
                /// The request is written as a child element named req inside the Login element.
                /// </summary>
                public LoginRequest req;
            }

            [XmlType(Namespace = "http://schemas.melnotec.com/MelveVo/")]
            public class LoginRequest
            {
                /// <summary>
                /// XmlSerializer writes each public field as an element named after it; the bool
                /// and uint fields are always written because they are value types, while a null
                /// string field is left out.
                /// </summary>
                public string SecondFactor;
                public string SessionID;
                public string APIIdent;
                public string ClientServerUrl;
                public string ClientVersion;
                public bool CreateUser;
                public bool KillOther;
                public LanguageSettings LanguageSettings;
                public uint MaxServerAPI;
                public string Password;
                public string SaveCR;
                public uint ServerAPI;
                public string SystemUserName;
                public bool TrustDevice;
                public string User;

                /// <summary>
                /// This always gives the "a" prefix for the MelveVo namespace on request elements.
                /// The empty setter exists only so XmlSerializer accepts the property.
                /// </summary>
                [XmlNamespaceDeclarations]
                public XmlSerializerNamespaces xmlsn
                {
                    get
                    {
                        var xmlnsEmpty = new XmlSerializerNamespaces();
                        xmlnsEmpty.Add("a", "http://schemas.melnotec.com/MelveVo/");

                        return xmlnsEmpty;
                    }
                    set
                    {
                    }
                }
            }

            /// <summary>
            /// Serialized as a nested element of LoginRequest, and it declares the same "a" prefix,
            /// so its children are written with that prefix as well.
            /// </summary>
            [XmlType(Namespace = "http://schemas.melnotec.com/MelveVo/")]
            public class LanguageSettings
            {
                public string ApplicationLanguage;
                public string ClientLanguage;

                [XmlNamespaceDeclarations]
                public XmlSerializerNamespaces xmlsn
                {
                    get
                    {
                        var xmlnsEmpty = new XmlSerializerNamespaces();
                        xmlnsEmpty.Add("a", "http://schemas.melnotec.com/MelveVo/");

                        return xmlnsEmpty;
                    }
                    set
                    {
                    }
                }
            }
        }
        #endregion
    }
}
