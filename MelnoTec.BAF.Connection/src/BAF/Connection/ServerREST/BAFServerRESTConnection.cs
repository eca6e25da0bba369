/*
 * Implements a connection that talks to the server over HTTP REST. Each operation builds a path
 * relative to the server URI and sends it through one shared HttpClient with a bearer token. The
 * outcome is read from response headers (ResultType, ResultCode, ResultMessage and others) before
 * any JSON body is deserialized. A request passes through PerformRequest, then PerformRequestAsync
 * (which retries for a second factor), then PerformRequestInt (which builds and sends it), then
 * the header-based HandleServerResult. When the server answers with a job ID,
 * PerformBackgroundRequest hands off to HandleBackgroundJob, which follows the job over a
 * WebSocket. The URI, session ID and token are fixed at construction, while m_serverTimestamp and
 * ServerAPI (set by InitializeSession) change as responses arrive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using MelnoTec.BAF.Connection.ServerV1;
using MelnoTec.Common;
using MelnoTec.DMS;
using MelveVo;

using MelnoTec.BAF.Connection;

namespace MelnoTec.BAF.Connection.ServerREST
{
  public class BAFServerRESTConnection : BAFConnection
  {
    /// <summary>
    /// Shared JSON settings for request bodies, query and header values and WebSocket messages:
    /// camelCase names, trailing commas tolerated, a 512 KiB buffer and a string-based TimeSpan
    /// converter.
    /// </summary>
    public static JsonSerializerOptions SerializerOptions { get; } = new JsonSerializerOptions()
    {
      AllowTrailingCommas = true,
      PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
      DefaultBufferSize = 512 * 1024,
      Converters = { new TimeSpanToStringConverter() }
    };

    /// <summary>
    /// Static, so a value set through LibraryVersion applies to every connection built afterwards;
    /// null keeps the assembly file version in use.
    /// </summary>
    private static string m_libVersionOverride = null; 

    private string m_uri;
    private string m_sessionId;
    private string m_token;
    private DateTime? m_serverTimestamp;

    /// <summary>
    /// A missing key yields "" rather than null, so the TryParse calls that follow fail and keep
    /// their defaults; for example, a progress message without "progress" raises no OnProgress.
    /// </summary>
    internal static string GetEntryOrEmpty<T>(Dictionary<string, string> dict, string name)
    {
      if (dict.TryGetValue(name, out string str))
        return str;
      else
        return "";
    }
    /// <summary>
    /// Turns a request task into a BackgroundTask&lt;T&gt;. A faulted task, a canceled task or a
    /// CallResult carrying an exception completes it at once. A result with a JobId is followed
    /// over the WebSocket, and anything else completes with the Response.
    /// </summary>
    private BackgroundTask<T> PerformBackgroundRequest<T>(Task<CallResult<T>> call)
    {
      var bt = new BackgroundTask<T>();

      call.ContinueWith(t =>
      {
        if (t.IsFaulted)
        {
          // t.Exception is the AggregateException wrapping whatever the request threw.
          bt.CompletionSource.SetException(t.Exception);
          return;
        }
        if (t.IsCanceled)
        {
          bt.CompletionSource.SetCanceled();
          return;
        }

        var res = t.Result;
        if (res.Exception != null)
        {
          bt.CompletionSource.SetException(res.Exception);
          return;
        }

        // HandleBackgroundJob is started and not awaited, so this continuation ends at once and
        // the completion source is set later by the WebSocket loop.
        if (res.JobId != null)
          HandleBackgroundJob(bt, res.JobId.ToString(), bt.CompletionSource);
        else
          bt.CompletionSource.SetResult(res.Response);
      });

      return bt;
    }

    /// <summary>
    /// Non-generic counterpart for requests with an untyped (object) result; the branch order and
    /// meaning match the generic version above.
    /// </summary>
    private BackgroundTask PerformBackgroundRequest(Task<CallResult<object>> call)
    {
      var bt = new BackgroundTask();

      call.ContinueWith(t =>
      {
        if (t.IsFaulted)
        {
          bt.CompletionSource.SetException(t.Exception);
          return;
        }
        if (t.IsCanceled)
        {
          bt.CompletionSource.SetCanceled();
          return;
        }

        var res = t.Result;
        if (res.Exception != null)
        {
          bt.CompletionSource.SetException(res.Exception);
          return;
        }

        if (res.JobId != null)
          HandleBackgroundJob(bt, res.JobId, bt.CompletionSource);
        else
          bt.CompletionSource.SetResult(res.Response);
      });

      return bt;
    }

    /// <summary>
    /// Opens app/core/socket/{session}/{job} and dispatches each incoming message by its Type. The
    /// bgjob_error, bgjob_finish and RequestResultMessage messages complete the task. Because every
    /// completion uses Try*, the first one wins and later ones, including the closing failure at
    /// the end, have no effect.
    /// </summary>
    private async Task HandleBackgroundJob<T>(BackgroundTaskBase bt, string jobId, TaskCompletionSource<T> completionSource,
      CancellationToken cancellationToken = default)
    {
      var cmdUri = new UriBuilder(new Uri(m_uri).Append("app/core/socket/" + WebUtility.UrlEncode(m_sessionId) + "/" + WebUtility.UrlEncode(jobId)));
      // Any scheme other than https, plain http included, is mapped to the unencrypted ws scheme.
      if (cmdUri.Scheme == "https")
        cmdUri.Scheme = "wss";
      else
        cmdUri.Scheme = "ws";

      var webSocket = new ClientWebSocket();

      try
      {
        await webSocket.ConnectAsync(cmdUri.Uri, cancellationToken);

        // One 8 KiB buffer is reused for every frame; a longer message is assembled across frames
        // in the MemoryStream until EndOfMessage.
        ArraySegment<byte> buffer = new ArraySegment<byte>(new byte[8192]);
        while (webSocket.State == WebSocketState.Open)
        {
          WebSocketReceiveResult result = null;
          using (var ms = new MemoryStream())
          {
            do
            {
              result = await webSocket.ReceiveAsync(buffer, cancellationToken);
              // On a Close frame, assembly stops and the message is not parsed. The socket state
              // is then no longer Open, so the outer loop ends.
              if (result.MessageType == WebSocketMessageType.Close)
                break;
              ms.Write(buffer.Array, buffer.Offset, result.Count);
            } while (!result.EndOfMessage);

            // Rewinds the stream, since the writes left its position at the end.
            ms.Seek(0, SeekOrigin.Begin);

            if (result.MessageType == WebSocketMessageType.Text)
            {
              var msg = await JsonSerializer.DeserializeAsync<WebSocketMessage>(ms, SerializerOptions);
              switch (msg.Type)
              {
                case "Ping":
                  // The Pong is sent on its own task so the receive loop keeps reading while it
                  // goes out.
                  _ = Task.Run(async () =>
                  {
                    var pong = new WebSocketMessage<object>();
                    pong.Type = "Pong";
                    await webSocket.SendAsync(pong.Serialize(), WebSocketMessageType.Text, true, cancellationToken);
                  });
                  break;
                case "bgjob_output":
                  // "output" carries the text, "error" a flag read through ToBool, and the full
                  // dictionary is passed on for any extra fields.
                  var output = msg.GetData<Dictionary<string, string>>();
                  bt.OnOutput(GetEntryOrEmpty<T>(output, "output"), UtilityFunctions.ToBool(GetEntryOrEmpty<T>(output, "error")), output);
                  break;
                case "bgjob_progress":
                  var progress = msg.GetData<Dictionary<string, string>>();
                  // Progress that is missing or not a number is dropped rather than reported as
                  // zero.
                  if (double.TryParse(GetEntryOrEmpty<T>(progress, "progress"), out double dProgress))
                    bt.OnProgress(dProgress, GetEntryOrEmpty<T>(progress, "action"), progress);
                  break;
                case "bgjob_halt":
                  // Runs apart from the receive loop because the halt handler may wait a long
                  // time. A handler that returns a dictionary resumes the job with that data. A
                  // null answer, or no handler at all, cancels it.
                  _ = Task.Run(async () =>
                  {
                    var data = msg.GetData<Dictionary<string, string>>();
                    var haltTask = bt.HaltHandler?.Invoke(data);
                    if (haltTask != null)
                    {
                      var relMsg = new WebSocketMessage<Dictionary<string, string>>();
                      relMsg.Data = await haltTask;
                      relMsg.Type = (relMsg.Data == null) ? "bgjob_cancel" : "bgjob_resume";
                      await webSocket.SendAsync(relMsg.Serialize(), WebSocketMessageType.Text, true, cancellationToken);
                    }
                    else
                    {
                      var relMsg = new WebSocketMessage<object>();
                      relMsg.Type = "bgjob_cancel";
                      await webSocket.SendAsync(relMsg.Serialize(), WebSocketMessageType.Text, true, cancellationToken);
                    }
                  });
                  break;
                case "bgjob_error":
                  var error = msg.GetData<Dictionary<string, string>>();
                  // Falls back to Failed when "type" is absent or not an integer. Enum.ToObject
                  // accepts numbers outside the defined values too, and a missing "code" leaves
                  // eCode at 0.
                  var errorType = ServerV1.RequestResultType.Failed;
                  if (int.TryParse(GetEntryOrEmpty<T>(error, "type"), out int eType))
                    errorType = (ServerV1.RequestResultType)Enum.ToObject(typeof(ServerV1.RequestResultType), eType);
                  int.TryParse(GetEntryOrEmpty<T>(error, "code"), out int eCode);
                  completionSource.TrySetException(new BAFException(TypeConverters.ToLib(errorType), eCode, GetEntryOrEmpty<T>(error, "message")));
                  // The close is not awaited; once the socket leaves the Open state, the while
                  // condition ends the loop.
                  _ = webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", cancellationToken);
                  break;
                case "bgjob_finish":
                  // A finished job carries no result, so the task completes with default(T), which
                  // is null for reference types.
                  completionSource.TrySetResult(default);
                  _ = webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, "", cancellationToken);
                  break;
                case "RequestResultMessage":
                  // A final result arrives as a RequestResultMessage and is converted by the
                  // message overload. That overload also checks that its ResultType names T.
                  var resultMessage = msg.GetData<ServerV1.RequestResultMessage>();
                  var cr = HandleServerResult<T>(resultMessage);
                  if (cr.Exception != null)
                    completionSource.TrySetException(cr.Exception);
                  else
                    completionSource.TrySetResult(cr.Response);
                  break;
                case "bgjob_start":
                case "Pong":
                  // Ignore
                  break;
                default:
                  Logging.WriteError($"Ignoring invalid message '{msg.Type}'.");
                  break;
              }
            }
          }
        }
      }
      catch (System.Threading.Tasks.TaskCanceledException)
      {
        completionSource.TrySetCanceled();
      }
      catch (System.OperationCanceledException)
      {
        completionSource.TrySetCanceled();
      }
      catch (Exception ex)
      {
        // Any other error is logged and becomes the task's exception, unless a message has already
        // completed it.
        Logging.WriteException(ex);
        completionSource.TrySetException(ex);
      }

      // The close uses CancellationToken.None so it is still attempted after the caller's token
      // fired; any error during close is swallowed.
      try
      {
        if (webSocket.State == WebSocketState.Open)
          await webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
      }
      catch { }

      // Reached whenever the loop ends. It fails the task with code -9900 only if no error, finish
      // or result message completed it first.
      completionSource.TrySetException(new BAFException(RequestResultType.Failed, -9900, "WebSocket closed."));
    }

    /// <summary>
    /// Converts a RequestResultMessage from the WebSocket into a CallResult&lt;T&gt;. The body
    /// counts only if ResultType equals typeof(T).Name, without namespace; for T = InitializeResult
    /// the server must send "InitializeResult". A name mismatch gives InvalidData -9901, and a
    /// non-JSON Result gives -9902. Any non-Ok outcome gets a BAFException.
    /// </summary>
    private CallResult<T> HandleServerResult<T>(ServerV1.RequestResultMessage res)
    {
      var result = new CallResult<T>();

      result.Type = res.Type;
      result.Code = res.Code;
      result.CallId = res.CallId;
      result.Message = res.Message;

      if (res.ServerTimestamp != null)
      {
        // Keeps the newer of the stored and the reported timestamps.
        if (m_serverTimestamp == null || (res.ServerTimestamp > m_serverTimestamp))
          m_serverTimestamp = res.ServerTimestamp.Value;
      }

      if (res.ResultType != typeof(T).Name)
      {
        result.Type = ServerV1.RequestResultType.InvalidData;
        result.Code = -9901;
      } 
      else if (res.Result is JsonElement)
      {
        JsonElement obj = (JsonElement)res.Result;
        // The loosely typed JsonElement is turned back into raw JSON and deserialized as T with
        // the shared options.
        result.Response = JsonSerializer.Deserialize<T>(obj.GetRawText(), SerializerOptions);
      }
      else
      {
        result.Type = ServerV1.RequestResultType.InvalidData;
        result.Code = -9902;
      }
     
      if (result.Type == ServerV1.RequestResultType.Ok)
        return result;

      result.Exception = new BAFException(result.Type.ToLib(), result.Code, result.Message);
      return result;
    }

    /// <summary>
    /// Outcome of one call. Converting to T yields Response even on failure, which is then default.
    /// Converting to bool is true only when Exception is null, which is what "if (rv)" tests.
    /// </summary>
    internal struct CallResult<T>
    {
      public T Response { get; set; }
      public ServerV1.RequestResultType Type { get; set; }
      public int Code { get; set; }
      public string Message { get; set; }
      public uint CallId { get; set; }
      public string JobId { get; set; }

      public Exception Exception { get; set; }

      /// <summary>
      /// Lets a CallResult be used directly where a T is expected.
      /// </summary>
      public static implicit operator T(CallResult<T> r)
      {
        return r.Response;
      }

      public static implicit operator bool(CallResult<T> r)
      {
        return (r.Exception == null);
      }
    }

    /// <summary>
    /// No request object: T is object, which has no public properties, so no query or header values
    /// are added, and null req sends no body.
    /// </summary>
    internal Task<CallResult<U>> PerformRequest<U>(HttpMethod method, string path, CancellationToken canncellationToken = default)
    {
      return PerformRequest<object, U>(method, path, null, canncellationToken);
    }

    /// <summary>
    /// Sends a request object without expecting a typed result.
    /// </summary>
    internal Task<CallResult<object>> PerformRequest<T>(HttpMethod method, string path, T req, CancellationToken canncellationToken = default) 
      where T: class
    {
      return PerformRequest<T, object>(method, path, req, canncellationToken);
    }

    /// <summary>
    /// Runs directly on a thread-pool thread. From any other thread it starts through Task.Run, so
    /// the awaits inside do not resume on the caller's synchronization context.
    /// </summary>
    internal Task<CallResult<U>> PerformRequest<T, U>(HttpMethod method, string path, T req, CancellationToken canncellationToken = default)
      where T : class
    {
      if (Thread.CurrentThread.IsThreadPoolThread)
        return PerformRequestAsync<T, U>(method, path, req, canncellationToken);
      else
        return Task.Run(async () => await PerformRequestAsync<T, U>(method, path, req, canncellationToken));
    }

    /// <summary>
    /// Sends the request with a bearer token and repeats it while the server answers
    /// SecondFactorRequired. The handler decides each round: Cancel null returns the failed result
    /// unchanged, true fails with OperationCanceledException, and false resends with args.Code in
    /// the SecondFactor header.
    /// </summary>
    internal async Task<CallResult<U>> PerformRequestAsync<T, U>(HttpMethod method, string path, T req, CancellationToken canncellationToken = default)
      where T : class
    {
      var headers = new Dictionary<string, string>();
      headers["Authorization"] = "Bearer " + m_token;

      bool initial = true;
      CallResult<U> rv;
      do
      {
        rv = await PerformRequestInt<T, U>(method, path, headers, req, canncellationToken);

        switch (rv.Type)
        {
          case ServerV1.RequestResultType.Ok:
            return rv;

          case ServerV1.RequestResultType.SecondFactorRequired:
            // initial is true only for the first prompt, letting the handler tell a first request
            // from a retry after a rejected code.
            var args = new TwoFactorEventArgs(initial);
            initial = false;
            DoTwoFactorAuthRequired(this, args);
            if (args.Cancel == null)
              return rv;
            if (args.Cancel ?? false)
            {
              rv.Exception = new System.OperationCanceledException();
              return rv;
            }
            // The indexer replaces the previous code, so each retry sends exactly one SecondFactor
            // header.
            headers["SecondFactor"] = args.Code;
            break;

          default:
            return rv;
        }
      } while (rv.Type == ServerV1.RequestResultType.SecondFactorRequired);

      return rv;
    }

    /// <summary>
    /// Builds and sends one HTTP request. Properties of T marked APIQueryValueAttribute become
    /// query parameters, and those marked APIHeaderValueAttribute become headers. Strings are taken
    /// as they are and other values as JSON; null values are skipped. The body is either req itself
    /// when it is HttpContent or req as JSON, gzip-compressed and chunked when T has
    /// APIHugePayloadAttribute.
    /// </summary>
    private async Task<CallResult<U>> PerformRequestInt<T, U>(HttpMethod method, string path, IDictionary<string, string> headers, T req, CancellationToken canncellationToken = default)
      where T : class
    {
      var cmdUri = new UriBuilder(new Uri(m_uri).Append(path));
      // Reflection uses the static type T, so properties that exist only on a derived runtime type
      // of req are not mapped.
      foreach (var p in typeof(T).GetProperties())
      {
        var qValue = p.GetCustomAttribute<APIQueryValueAttribute>();
        if (qValue != null)
        {
          var value = p.GetValue(req);
          if (value != null)
          {
            string strValue = null;
            if (p.PropertyType == typeof(string))
              strValue = (string)value;
            else
              strValue = JsonSerializer.Serialize(value, SerializerOptions);

            // UriBuilder.Query returns a leading '?'. Length > 1 means a parameter is already
            // present, and the '?' is stripped before "&" is added. For example, "?a=1" becomes
            // "a=1&b=2" rather than holding a doubled '?'.
            if (cmdUri.Query?.Length > 1)
              cmdUri.Query = cmdUri.Query.Substring(1) + "&" + qValue.Name + "=" + WebUtility.UrlEncode(strValue);
            else
              cmdUri.Query = qValue.Name + "=" + WebUtility.UrlEncode(strValue);
          }
        }
      }

      HttpRequestMessage request = new HttpRequestMessage(method, cmdUri.ToString());

      if (headers != null)
      {
        foreach (var h in headers)
        {
          // Caller headers such as Authorization and SecondFactor are added before the
          // attribute-driven ones.
          request.Headers.Add(h.Key, h.Value);
        }
      }

      foreach (var p in typeof(T).GetProperties())
      {
        var hValue = p.GetCustomAttribute<APIHeaderValueAttribute>();
        if (hValue != null)
        {
          var value = p.GetValue(req);
          if (value != null)
          {
            if (p.PropertyType == typeof(string))
              request.Headers.Add(hValue.Name, ((string)value).HeaderEncode());
            else
              request.Headers.Add(hValue.Name, JsonSerializer.Serialize(value, SerializerOptions).HeaderEncode());
          }
        }
      }

      HttpContent content = null;
      HttpResponseMessage response = null;

      try
      {

        // A null req, as for plain GET calls, sends no content at all.
        if (req != null)
        {
          var c = req as HttpContent;
          if (c != null)
          {
            content = c;
            request.Content = c;
          }
          else
          {
            content = new JsonContent<T>(req, SerializerOptions);
            if (typeof(T).GetCustomAttribute<APIHugePayloadAttribute>() != null)
            {
              request.Content = new CompressedContent(content, "gzip");
              request.Headers.TransferEncodingChunked = true;
            }
            else
            {
              request.Content = content;
            }
          }
        }

        // ResponseHeadersRead returns as soon as the headers arrive, so the outcome can be judged
        // before the body is read.
        response = await HttpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, canncellationToken).
          ConfigureAwait(false);

        // A 400 is passed on to header parsing. Any other non-success status throws
        // HttpRequestException here.
        if (response.StatusCode != HttpStatusCode.BadRequest)
          response.EnsureSuccessStatusCode();

        var rv = HandleServerResult<U>(response);

        // For InitializeError the body is still read and attached to a BAFInitException; the cast
        // yields null when U is not InitializeResult.
        if (rv.Type == ServerV1.RequestResultType.InitializeError)
        {
          var res = await JsonSerializer.DeserializeAsync<U>(await response.Content.ReadAsStreamAsync(), 
            SerializerOptions, canncellationToken);
          rv.Response = res;
          rv.Exception = new BAFInitException(rv.Response as ServerV1.InitializeResult, rv.Code, rv.Message, null);
          return rv;
        }
        else if (rv)
        {
          var resStr = await response.Content.ReadAsStringAsync();
          rv.Response = JsonSerializer.Deserialize<U>(resStr, SerializerOptions);
        }

        if (response.StatusCode != HttpStatusCode.BadRequest && rv.Type == ServerV1.RequestResultType.Ok)
          rv.Type = ServerV1.RequestResultType.Ok;

        return rv;
      }
      finally
      {
        // Caller-supplied HttpContent passed as req is disposed here too, so it cannot be sent a
        // second time.
        response?.Dispose();
        request?.Dispose();
        content?.Dispose();
      }
    }

    /// <summary>
    /// Builds a CallResult from response headers. ResultType is required; Enum.TryParse accepts
    /// names and numeric strings, and a missing or unknown value gives InternalError -100 while
    /// Type stays Failed. Message, code (default 0), call ID, job ID and server timestamp are read
    /// only when present, and any non-Ok type gets a BAFException.
    /// </summary>
    private CallResult<T> HandleServerResult<T>(HttpResponseMessage res)
    {
      var result = new CallResult<T>
      {
        Type = ServerV1.RequestResultType.Failed,
        Code = 0,
        CallId = 0,
        Message = null
      };

      if (!res.Headers.Contains("ResultType") ||
        !Enum.TryParse(res.Headers.GetValues("ResultType").First(), out ServerV1.RequestResultType resType))
      {
        result.Exception = new BAFException(RequestResultType.InternalError, -100);
        return result;
      }
      result.Type = resType;

      string message = null;
      if (res.Headers.Contains("ResultMessage"))
        message = res.Headers.GetValues("ResultMessage").First();
      result.Message = message;

      int code = 0;
      if (res.Headers.Contains("ResultCode"))
        int.TryParse(res.Headers.GetValues("ResultCode").First(), out code);
      result.Code = code;

      uint callID = 0;
      if (res.Headers.Contains("ResultCallID"))
        uint.TryParse(res.Headers.GetValues("ResultCallID").First(), out callID);
      result.CallId = callID;

      if (res.Headers.Contains("ResultJobID"))
        result.JobId = res.Headers.GetValues("ResultJobID").First();

      if (res.Headers.Contains("ServerTimestamp") &&
        DateTime.TryParse(res.Headers.GetValues("ServerTimestamp").First(), out DateTime time))
      {
        if (m_serverTimestamp == null || (time > m_serverTimestamp))
          m_serverTimestamp = time;
      }

      if (resType == ServerV1.RequestResultType.Ok)
        return result;

      result.Exception = new BAFException(result.Type.ToLib(), result.Code, result.Message);
      return result;
    }

    /// <summary>
    /// One client per connection, created in the constructor and set to null by Dispose.
    /// </summary>
    private HttpClient HttpClient { get; set; }

    /// <summary>
    /// Creates a new BAF connection.
    /// </summary>
    /// <param name="uri">The URI of the server.</param>
    /// <param name="sessionId">The session ID.</param>
    /// <param name="token">The session token.</param>
    public BAFServerRESTConnection(string uri, string sessionId, string token)
      : base()
    {
      m_uri = uri;
      m_sessionId = sessionId;
      m_token = token;
      // TimeoutHandler wraps the platform handler, which unpacks gzip and deflate responses
      // automatically.
      HttpClient = new HttpClient(new TimeoutHandler(new HttpClientHandler()
      {
        AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
      }));
      // The version is read once here, so changing LibraryVersion later does not change the
      // User-Agent of this connection.
      HttpClient.DefaultRequestHeaders.Add("User-Agent", "MelnoTec.BAF " + LibraryVersion);
    }

    protected override void Dispose(bool disposing)
    {
      // Setting the property to null makes a repeated Dispose a no-op through the ?. operator.
      HttpClient?.Dispose();
      HttpClient = null;
    }

    /// <summary>
    /// Negotiated API version, 0 until InitializeSession sets it; application conversions below
    /// pass it to ToLib.
    /// </summary>
    public uint ServerAPI
    {
      get;
      private set;
    }

    public static string LibraryVersion
    {
      set
      {
        m_libVersionOverride = value;
      }
      get
      {
        // A blank override, or one that CKVersion reports as zero, is ignored in favor of the
        // assembly's file version.
        if (!string.IsNullOrWhiteSpace(m_libVersionOverride) && !new CKVersion(m_libVersionOverride).IsZero)
          return m_libVersionOverride;
        var attributes = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
        if (attributes.Length == 0)
          return "0.0.0.0";
        return ((AssemblyFileVersionAttribute)attributes[0]).Version;
      }
    }

    /// <summary>
    /// Offers API versions 1 to 2 and stores the version the server picks along with a copy of its
    /// configuration. A null configuration becomes an empty dictionary, so ServerConfiguration is
    /// never null after success.
    /// </summary>
    public override async Task InitializeSession()
    {
      try 
      {
        var request = new ServerV1.InitializeRequest()
        {
          MinServerAPI = 1,
          MaxServerAPI = 2
        };

        var resp = await PerformRequest<ServerV1.InitializeRequest, ServerV1.InitializeResult>(HttpMethod.Post, "app/core/initialize", request).Throw();
        ServerAPI = resp.ServerAPIVersion;
        ServerConfiguration = resp.Configuration?.ToDictionary(k => k.Key, v => v.Value) ?? new Dictionary<string, string>();
      }
      catch (Exception ex) when (ExceptionHandling.NeedsExceptionTransform(ex))
      {
        // Exceptions that ExceptionHandling selects are rethrown in transformed form; all others
        // pass through unchanged.
        throw ExceptionHandling.TransformException(ex);
      }
    }

    internal override async Task<MainMenuItem[]> GetMenuItemsInternal()
    {
      var resp = await PerformRequest<GetMenuResult>(HttpMethod.Get, "app/core/menu").Throw();
      // A null list from the server gives a null array, not an empty one; the next two getters do
      // the same.
      return resp.MainItems?.Select(i => i.ToLib()).ToArray();
    }

    internal override async Task<ExtAction[]> GetExtActionsInternal()
    {
      var resp = await PerformRequest<GetExtActionsResult>(HttpMethod.Get, "app/core/extactions").Throw();
      return resp.Actions?.Select(i => i.ToLib()).ToArray();
    }

    internal override async Task<ImportDefinition[]> GetImportsInternal()
    {
      var resp = await PerformRequest<GetImportsResult>(HttpMethod.Get, "app/core/imports").Throw();
      return resp.Imports?.Select(i => i.ToLib()).ToArray();
    }

    /// <summary>
    /// Sends an import as multipart form data: ImportFile items become stream parts with key and
    /// file name, and ImportData items become string parts. Any other item type throws before a
    /// request is sent.
    /// </summary>
    internal override async Task PerformImportInternal(string application, string import, IEnumerable<ImportBase> data)
    {
      var cmd = "app/core/import/" + WebUtility.UrlEncode(application) + "/" + WebUtility.UrlEncode(import);

      var content = new MultipartFormDataContent();
      foreach (var d in data)
      {
        if (d is ImportFile fd)
        {
          content.Add(new StreamContent(fd.Stream), fd.Key, fd.Filename);
        } 
        else if (d is ImportData sd)
        {
          content.Add(new StringContent(sd.Data), d.Key);
        } 
        else
        {
          throw new Exception("Invalid import data");
        }
      }

      // The multipart content goes out as the body unchanged. PerformRequestInt disposes it
      // afterwards, which disposes the nested parts and the streams they wrap.
      await PerformRequest<MultipartFormDataContent>(HttpMethod.Post, cmd, content).Throw();
    }

    internal override async Task<ConfApplication[]> GetConfigurationsInternal()
    {
      var resp = await PerformRequest<GetConfigurationsResult>(HttpMethod.Get, "app/config").Throw();
      return resp.Applications?.Select(i => i.ToLib()).ToArray();
    }

    internal override async Task<ConfApplication[]> SaveConfigurationsInternal(ConfApplication[] apps)
    {
      var req = new SaveConfigurationsRequest();
      req.Applications = apps.Select(a => a.ToAPI()).ToArray();
      // Returns the configurations as the server sent them back, not the ones passed in.
      var resp = await PerformRequest<SaveConfigurationsRequest, SaveConfigurationsResult>(HttpMethod.Post, "app/config/save", req).Throw();
      return resp.Applications?.Select(i => i.ToLib()).ToArray();
    }

    /// <summary>
    /// Takes a named lock, shared unless exclusive is set. The returned EntryLock's release
    /// callback fires a background releaselock call that is not awaited, so release returns before
    /// the server has answered.
    /// </summary>
    internal override async Task<EntryLock> AcquireLockInternal(string name, bool exclusive)
    {
      var cmd = "app/core/acquirelock/" + WebUtility.UrlEncode(name);
      if (exclusive)
        cmd += "?exclusive=true";
      await PerformRequest<object>(HttpMethod.Get, cmd).Throw();

      return new EntryLock(() =>
      {
        _ = Task.Run(async () =>
        {
          try
          {
            // The CallResult is not passed through Throw and exceptions are swallowed, so a failed
            // release raises nothing.
            await PerformRequest<object>(HttpMethod.Get, "app/core/releaselock/" + WebUtility.UrlEncode(name));
          }
          catch { }
        });
      });
    }

    internal override async Task<BAFCredRule[]> GetCredRulesInternal(string resource, string[] permissions)
    {
      var req = new GetCredRulesRequest();
      req.Resource = resource;
      req.Permissions = permissions;
      var resp = await PerformRequest<GetCredRulesRequest, GetCredRulesResult>(HttpMethod.Post, "app/core/credrules/get", req).Throw();
      return resp.Rules?.Select(i => i.ToLib()).ToArray();
    }

    internal override async Task SetCredRulesInternal(string resource, string[] permissions, BAFCredRule[] rules)
    {
      var req = new SetCredRulesRequest();
      req.Resource = resource;
      req.Permissions = permissions;
      // Null rules stay null in the request instead of becoming an empty array.
      req.Rules = rules?.Select(r => r.ToAPI()).ToArray();
      await PerformRequest<SetCredRulesRequest>(HttpMethod.Post, "app/core/credrules/set", req).Throw();
    }

    internal override async Task<BAFApplication[]> GetApplicationsInternal()
    {
      var resp = await PerformRequest<GetApplicationsResult>(HttpMethod.Get, "app/apps/list").Throw();
      // ServerAPI is passed so the conversion can follow the negotiated API version.
      return resp.Applications?.Select(i => i.ToLib(ServerAPI)).ToArray();
    }

    internal override async Task StartApplicationInternal(Guid id)
    {
      // The Guid is written in its default hyphenated form.
      await PerformRequest<object>(HttpMethod.Get, "app/apps/start/" + id.ToString()).Throw();
    }

    internal override async Task StopApplicationInternal(Guid id)
    {
      await PerformRequest<object>(HttpMethod.Get, "app/apps/stop/" + id.ToString()).Throw();
    }

    internal override async Task EnableApplicationInternal(Guid id)
    {
      await PerformRequest<object>(HttpMethod.Get, "app/apps/enable/" + id.ToString()).Throw();
    }

    internal override async Task DisableApplicationInternal(Guid id)
    {
      await PerformRequest<object>(HttpMethod.Get, "app/apps/disable/" + id.ToString()).Throw();
    }

    internal override async Task<BAFApplication> SaveApplicationInternal(BAFApplication app)
    {
      var req = new ApplicationRequest();
      req.Application = app.ToAPI();
      var resp = await PerformRequest<ApplicationRequest, ApplicationResult>(HttpMethod.Put, "app/apps", req).Throw();
      return resp.Application?.ToLib(ServerAPI);
    }

    internal override BackgroundTask DeleteApplicationInternal(Guid id)
    {
      // Deletion may run as a server job; if the response carries a job ID, the returned task
      // follows it over the WebSocket.
      return PerformBackgroundRequest(PerformRequest<object>(HttpMethod.Delete, "app/apps/" + id.ToString()));
    }

    internal override async Task<ValidateImportResult> ValidatePackageInternal(string fileId)
    {
      // Converts the server's validation result using the negotiated ServerAPI.
      var resp = await PerformRequest<ServerV1.ValidateImportResult>(HttpMethod.Get, "app/apps/package/validate/" + fileId).Throw();
      return resp.ToLib(ServerAPI);
    }

    internal override BackgroundTask InstallPackageInternal(string fileId, string rootDir)
    {
      // fileId is appended to the path without URL encoding; rootDir is optional and encoded when
      // given.
      var cmd = "app/apps/package/install/" + fileId;
      if (!string.IsNullOrEmpty(rootDir))
        cmd += "?rootDir=" + WebUtility.UrlEncode(rootDir);
      return PerformBackgroundRequest(PerformRequest<object>(HttpMethod.Get, cmd));
    }

    /// <summary>
    /// Posts a multipart request in which a JSON "request" part lists each file and subfile by Id
    /// and each stream follows as part "file_{Id}". A main file with Id 3 and a subfile with Id 7
    /// give parts "file_3" and "file_7". This path sets Authorization itself and takes no
    /// cancellation token, with no second-factor retry.
    /// </summary>
    internal override async Task<ExtActionResult> ExecuteExtActionInternal(string application, 
      string action, ExtActionMainFileData[] files)
    {
      var cmdUri = new UriBuilder(new Uri(m_uri).Append("app/core/execute"));
      var request = new HttpRequestMessage(HttpMethod.Post, cmdUri.ToString());
      request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", m_token);

      var content = new MultipartFormDataContent();
      HttpResponseMessage response = null;

      try
      {
        var requestData = new ExtActionRequest();
        requestData.ApplicationId = application;
        requestData.ActionId = action;
        requestData.Files = files.Select(mf => new ServerV1.ExtActionMainFileData()
        {
          FieldData = mf.FieldData,
          Id = mf.Id,
          SubFiles = mf.SubFiles?.Select(sf => new ServerV1.ExtActionFileData()
          {
            Id = sf.Id
          }).ToArray()
        }).ToArray();
        content.Add(new JsonContent<ExtActionRequest>(requestData, SerializerOptions), "request");
        foreach (var mf in files)
        {
          content.Add(new StreamContent(mf.Stream), "file_" + mf.Id, mf.FileName);
          if (mf.SubFiles != null)
          {
            foreach (var sf in mf.SubFiles)
              content.Add(new StreamContent(sf.Stream), "file_" + sf.Id, sf.FileName);
          }
        }
        request.Content = content;

        response = await HttpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).
          ConfigureAwait(false);

        // Same status handling as PerformRequestInt: a 400 goes on to header parsing, and any
        // other failure status throws.
        if (response.StatusCode != HttpStatusCode.BadRequest)
          response.EnsureSuccessStatusCode();

        var rv = HandleServerResult<ServerV1.ExtActionResult>(response);

        if (rv)
        {
          var resStr = await response.Content.ReadAsStringAsync();
          rv.Response = JsonSerializer.Deserialize<ServerV1.ExtActionResult>(resStr, SerializerOptions);
        }

        if (response.StatusCode != HttpStatusCode.BadRequest && rv.Type == ServerV1.RequestResultType.Ok)
          rv.Type = ServerV1.RequestResultType.Ok;

        rv.Throw();
        return rv.Response?.ToLib();
      }
      finally
      {
        // Disposing the multipart content also disposes every StreamContent part and the file
        // streams taken from files.
        response?.Dispose();
        request?.Dispose();
        content?.Dispose();
      }
    }
  }
}
