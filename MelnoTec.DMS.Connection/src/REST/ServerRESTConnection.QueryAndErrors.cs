/*
 * Streams query results from a DMS server over a web socket and maps server error codes onto the
 * connection's public error model. PerformQuery opens the query socket through RunWebSocketQuery.
 * StartWebSocketThread then fills a blocking queue, and the lazy enumerator drains it, yielding
 * SearchFileResult items and raising server errors as ServerRESTException. ServerRESTException
 * converts a V2 result type into the public RequestResultType and keeps an internal
 * ServerErrorType for V2 types that have no public counterpart. The extension methods unwrap
 * CallResult values by throwing the stored exception or returning the response.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.OData.Edm;
using Microsoft.OData.Edm.Csdl;

using MelnoTec.Common;
using MelnoTec.DMS.Connection.ServerV2;
using MelnoTec.DMS.Connection.Types;

using V2Api = MelnoTec.DMS.Connection.ServerV2;
using RequestResultType = MelnoTec.DMS.Connection.Types.RequestResultType;

namespace MelnoTec.DMS.Connection.REST
{
   public partial class ServerRESTConnection : DMSConnection, IServerConnection
   {
		/// <summary>
		/// Performs a query and return the files matching the query.
		/// </summary>
		/// <param name="query">The query to execute.</param>
		/// <returns>List of files matching the query.</returns>
		public IEnumerable<SearchFileResult> PerformQuery(string query, Dictionary<string, string> options)
		{
			// Because the method is an iterator, this check, the socket request and the producer
			// task run only when the caller starts enumerating, not when PerformQuery is called.
			IsAuthenticated(true);

			var req = new PerformQueryRequest() { Query = query, Options = options };
			// Runs the socket request on the thread pool and blocks until it finishes; Throw
			// raises the call's exception if it has one, otherwise it returns the socket result
			// that the producer needs.
			V2Api.WebSocketResult res = Task.Run(() => RunWebSocketQuery(req)).Result.Throw();

			// The socket thread queues each message of the query socket; null marks the normal end,
			// an exception the failure that ended it. Both are handled on the consuming side below.
			BlockingCollection<object> queue = new BlockingCollection<object>();
			// Not awaited: the producer runs alongside the enumerator, which blocks in Take until
			// the next message arrives.
			Task.Run(() => StartWebSocketThread(this, req, res, queue));

			while (true)
			{
				WebSocketMessage message;
				object item;
				try
				{
					// Take waits for an item; if the collection is completed and empty, or the
					// wait is cancelled, the enumeration ends quietly without an exception.
					item = queue.Take();
				}
				catch (InvalidOperationException)
				{
					yield break;
				}
				catch (OperationCanceledException)
				{
					yield break;
				}
				// Raised outside the try, whose catches are for Take alone and end the enumeration.
				if (item is Exception error)
					throw error;

				// Any item that is neither an exception nor a WebSocketMessage, including the null
				// end marker, ends the enumeration.
				message = item as WebSocketMessage;
				if (message == null)
					yield break;

				switch (message.Type)
				{
					// Each batch is converted and yielded item by item, and the loop then waits
					// for the next message, so results reach the caller as they arrive.
					case "FileQueryResult[]":
						var results = ServerRESTTypeConversions.ToDMSArray(message.GetData<FileQueryResult[]>());
						for (int i = 0; i < results.Length; i++)
						{
							yield return results[i];
						}
						break;
					// When HasMore is set, a trailing null element tells the caller that the
					// server had more matches than it sent. For example, three results followed by
					// QueryEnd with HasMore produce the sequence r1, r2, r3, null. Callers must
					// allow for that null.
					case "QueryEnd":
						if (!message.GetData<QueryEnd>().HasMore)
							yield break;

						yield return null;
						yield break;
					case "RequestResult":
						var rres = message.GetData<RequestResultMessage>();
						// The server error is wrapped in a CallResult so the shared Throw
						// extension raises it; because Exception is always set here, the
						// enumeration ends with a ServerRESTException.
						new CallResult<object>()
						{
							Type = rres.Type,
							Code = rres.Code,
							CallId = rres.CallId,
							Message = rres.Message,
							Exception = new ServerRESTException(rres.Type, rres.Code, rres.Message, rres.CallId, this)
						}.Throw();
						break;
					default:
						// Unknown message types are logged and skipped, and the loop keeps
						// reading.
						Logging.WriteError("Ignoring invalid message '" + message.Type + "'.");
						break;
				}
			}
		}
	}

	/// <summary>
	/// DMSException raised for server-side failures; it adds the server call id and an internal
	/// error type for results that have no public equivalent.
	/// </summary>
	public class ServerRESTException : DMSException
	{
		/// <summary>
		/// Set only when the public type is InternalError; every result type that maps to a public
		/// value gets None.
		/// </summary>
		public enum ServerErrorType
		{
         None = 0,
			Failed = 1,
			DBError = 2,
			IOError = 3,
			CAError = 4,
			AuthError = 5,
			NotAuthenticated = 6,
			LoginError = 7
		}

		private uint m_callId;
		private ServerErrorType m_intType;

		/// <summary>
		/// Both the public type passed to the base and the internal type are derived from the same
		/// V2 result type.
		/// </summary>
		internal ServerRESTException(V2Api.RequestResultType type, int code, string message, uint callId, DMSConnection connnection) : 
			base(TypeFromRequest(type), code, message, connnection)
		{
			m_callId = callId;
			m_intType = IntTypeFromRequest(type);
		}

		public ServerErrorType InternalType { get { return m_intType; } }

		/// <summary>
		/// Errors with a public type use the base text. NotAuthenticated gets a fixed message. Any
		/// other internal error is formatted from the type, the internal type, the code and the
		/// call id as eight hex digits, so call id 255 prints as 000000FF.
		/// </summary>
		public override string ToString()
		{
			if (Type != RequestResultType.InternalError)
				return base.ToString();

			if (m_intType == ServerErrorType.NotAuthenticated)
				return "Serverauthentifizierung fehlgeschlagen.";

			return string.Format("Operation fehlgeschlagen ({0}/{1}/{2}/{3:X8})!", Type.ToString("g"), m_intType.ToString("g"), Code, m_callId);
		}

		/// <summary>
		/// Maps each listed V2 value to the public value of the same name; every other V2 value,
		/// such as AuthError, DBError or Failed, falls through to InternalError.
		/// </summary>
		private static RequestResultType TypeFromRequest(V2Api.RequestResultType res)
		{
			switch (res)
			{
				case V2Api.RequestResultType.AlreadyLocked: return RequestResultType.AlreadyLocked;
            case V2Api.RequestResultType.BgJobStarted: return RequestResultType.BgJobStarted;
				case V2Api.RequestResultType.DataCorrupted: return RequestResultType.DataCorrupted;
            case V2Api.RequestResultType.FavoriteExists: return RequestResultType.FavoriteExists;
				case V2Api.RequestResultType.FieldExists: return RequestResultType.FieldExists;
				case V2Api.RequestResultType.FieldGroupExists: return RequestResultType.FieldGroupExists;
				case V2Api.RequestResultType.FieldNotExists: return RequestResultType.FieldNotExists;
				case V2Api.RequestResultType.FileExists: return RequestResultType.FileExists;
            case V2Api.RequestResultType.LinkExists: return RequestResultType.LinkExists;
				case V2Api.RequestResultType.FileIsArchived: return RequestResultType.FileIsArchived;
				case V2Api.RequestResultType.FileIsGrouped: return RequestResultType.FileIsGrouped;
				case V2Api.RequestResultType.FolderExists: return RequestResultType.FolderExists;
				case V2Api.RequestResultType.InvalidGroupData: return RequestResultType.InvalidGroupData;
				case V2Api.RequestResultType.InvalidId: return RequestResultType.InvalidId;
				case V2Api.RequestResultType.InvalidName: return RequestResultType.InvalidName;
				case V2Api.RequestResultType.InvalidParent: return RequestResultType.InvalidParent;
				case V2Api.RequestResultType.InvalidQuery: return RequestResultType.InvalidQuery;
				case V2Api.RequestResultType.InvalidVersion: return RequestResultType.InvalidVersion;
				case V2Api.RequestResultType.LockError: return RequestResultType.LockError;
				case V2Api.RequestResultType.NotCopyFile: return RequestResultType.NotCopyFile;
				case V2Api.RequestResultType.NotCreateFolder: return RequestResultType.NotCreateFolder;
				case V2Api.RequestResultType.NotEmpty: return RequestResultType.NotEmpty;
				case V2Api.RequestResultType.NotExists: return RequestResultType.NotExists;
				case V2Api.RequestResultType.NotLocked: return RequestResultType.NotLocked;
				case V2Api.RequestResultType.NotOwnLock: return RequestResultType.NotOwnLock;
				case V2Api.RequestResultType.Ok: return RequestResultType.Ok;
				case V2Api.RequestResultType.PermissionDenied: return RequestResultType.PermissionDenied;
				case V2Api.RequestResultType.ReadOnly: return RequestResultType.ReadOnly;
				case V2Api.RequestResultType.VersionExists: return RequestResultType.VersionExists;
				case V2Api.RequestResultType.InvalidHomeDir: return RequestResultType.InvalidHomeDir;
				case V2Api.RequestResultType.DiscQuotaExceeded: return RequestResultType.DiscQuotaExceeded;
				case V2Api.RequestResultType.MaxNumUsersExceeded: return RequestResultType.MaxNumUsersExceeded;
				case V2Api.RequestResultType.MaxFileSizeExceeded: return RequestResultType.MaxFileSizeExceeded;
				case V2Api.RequestResultType.SearchTimeout: return RequestResultType.SearchTimeout;
				case V2Api.RequestResultType.SearchEngineError: return RequestResultType.SearchEngineError;
				case V2Api.RequestResultType.OpenPACError: return RequestResultType.OpenPACError;
				case V2Api.RequestResultType.ExtractFileError: return RequestResultType.ExtractFileError;
				case V2Api.RequestResultType.InvalidFile: return RequestResultType.InvalidFile;
				case V2Api.RequestResultType.NotSupported: return RequestResultType.NotSupported;
				case V2Api.RequestResultType.InvalidRequest: return RequestResultType.InvalidRequest;
				case V2Api.RequestResultType.InvalidToken: return RequestResultType.InvalidToken;
				case V2Api.RequestResultType.MaxNumFieldsExceeded: return RequestResultType.MaxNumFieldsExceeded;
				case V2Api.RequestResultType.SecondFactorRequired: return RequestResultType.SecondFactorRequired;
				case V2Api.RequestResultType.InvalidData: return RequestResultType.InvalidData;
				case V2Api.RequestResultType.ErrorMessage: return RequestResultType.ErrorMessage;
				case V2Api.RequestResultType.MailSignInvalidCertificate: return RequestResultType.MailSignInvalidCertificate;
				case V2Api.RequestResultType.MailSignError: return RequestResultType.MailSignError;
				case V2Api.RequestResultType.MailSignExpired: return RequestResultType.MailSignExpired;
			}
			return RequestResultType.InternalError;
		}

		/// <summary>
		/// Reuses TypeFromRequest so that only results it reports as InternalError get a specific
		/// internal type; any unlisted V2 value falls back to Failed.
		/// </summary>
		private static ServerErrorType IntTypeFromRequest(V2Api.RequestResultType res)
		{
			if (TypeFromRequest(res) != RequestResultType.InternalError)
				return ServerErrorType.None;

			switch (res)
			{
				case V2Api.RequestResultType.AuthError: 
               return ServerErrorType.AuthError;

				case V2Api.RequestResultType.CAError: 
               return ServerErrorType.CAError;

				case V2Api.RequestResultType.DBError: 
               return ServerErrorType.DBError;

				case V2Api.RequestResultType.Failed: 
					return ServerErrorType.Failed;

				case V2Api.RequestResultType.IOError: 
					return ServerErrorType.IOError;

				case V2Api.RequestResultType.LoginError: 
					return ServerErrorType.LoginError;

				case V2Api.RequestResultType.NotAuthenticated:
            case V2Api.RequestResultType.SecondFactorRequired: 
               return ServerErrorType.NotAuthenticated;
			}
			return ServerErrorType.Failed;
		}
	}

	/// <summary>
	/// Carries the HTTP status of a failed request. The first constructor reuses the inner
	/// exception's message; the second uses the status name when no message is given, so NotFound
	/// with a null message yields "NotFound".
	/// </summary>
	internal class HttpStatusException : Exception
	{
		public HttpStatusException(HttpStatusCode statusCode, HttpRequestException inner) : base(inner.Message, inner)
		{
			StatusCode = statusCode;
		}

		public HttpStatusException(HttpStatusCode statusCode, string message = null) : base(message ?? statusCode.ToString())
		{
			StatusCode = statusCode;
		}

		public HttpStatusCode StatusCode { get; }
	}

	internal static class ServerRESTConnectionExtensions
	{
		/// <summary>
		/// Raises the stored exception if one is set, otherwise returns the response; the caller
		/// gets either a value or an exception, never both.
		/// </summary>
		public static U Throw<U>(this ServerRESTConnection.CallResult<U> res)
		{
			if (res.Exception != null)
				throw res.Exception;

			return res.Response;
		}

		/// <summary>
		/// On error, returns default(V) without calling getValue (null for reference types, 0 for
		/// numbers); otherwise returns the projection of the response.
		/// </summary>
		public static V DefaultIfError<U, V>(this ServerRESTConnection.CallResult<U> res, Func<U, V> getValue)
		{
			return res.Exception != null
						? default
						: getValue(res.Response);
		}

		/// <summary>
		/// An exception from Throw faults the continuation and surfaces at the caller's await.
		/// ConfigureAwait(false) keeps the await from resuming on the captured context.
		/// </summary>
		public static ConfiguredTaskAwaitable<U> Throw<U>(this Task<ServerRESTConnection.CallResult<U>> res)
		{
			return res.ContinueWith(r => r.Result.Throw()).ConfigureAwait(false);
		}
	}
}
