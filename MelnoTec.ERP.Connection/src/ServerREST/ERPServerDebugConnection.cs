/*
 * Carries debugging traffic for a session over WebSockets alongside the REST connection.
 * ERPServerRESTDebugConnection connects a "debug" socket when it is built. A background loop then
 * reads JSON envelopes from it and raises DebugMessage, reconnecting after 5-second pauses until
 * Dispose cancels it. RequestPostOpDebugging asks the server for a port id and wraps it in
 * ERPServerRESTDebugPort. Each Connect on that port opens an ERPServerDebugSocket that exchanges
 * raw binary frames. Disposing a port disposes its sockets, then asks the owning connection to
 * dismiss the port on the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using MelnoTec.Common;
using System.Text.Json;
using System.Text.Json.Serialization;
using si = MelnoTec.ERP.Connection.ServerV2;
using System.Reflection;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.ServerREST
{
    /// <summary>
    /// Incoming envelope. Data stays an unparsed JsonElement so the payload type can be chosen
    /// after Type has been read; GetData re-reads the raw JSON text into T.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal class WebSocketMessage
    {
        [JsonPropertyName("type")]
        public string Type { get; set; }

        [JsonPropertyName("data")]
        public JsonElement Data { get; set; }

        public T GetData<T>()
        {
            return JsonSerializer.Deserialize<T>(Data.GetRawText(), ERPServerRESTConnection.SerializerOptions);
        }
    }

    /// <summary>
    /// Outgoing envelope with a typed payload. Serialize produces the UTF-8 JSON bytes sent as one
    /// text frame.
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class WebSocketMessage<T>
    {
        [JsonPropertyName("type")]
        public string Type { get; set; }

        [JsonPropertyName("data")]
        public T Data { get; set; }

        public ArraySegment<byte> Serialize()
        {
            return new ArraySegment<byte>(System.Text.Encoding.UTF8.GetBytes(JsonSerializer.Serialize<WebSocketMessage<T>>(this, ERPServerRESTConnection.SerializerOptions)));
        }
    }

    internal class ERPServerRESTDebugPort : IERPDebugPort
    {
        /// <summary>
        /// Holds the sockets opened through this port. Connect adds to it, SocketDisposed removes
        /// from it, and Dispose empties it.
        /// </summary>
        List<ERPServerDebugSocket> m_connections = new List<ERPServerDebugSocket>();

        public ERPServerRESTDebugPort(ERPServerRESTDebugConnection conn, string portId)
        {
            Parent = conn;
            PortId = portId;
        }

        internal ERPServerRESTDebugConnection Parent { get; private set; }

        internal string PortId { get; private set; }

        public IERPDebugSocket Connect()
        {
            try
            {
                // The session id and port id are URL-encoded as path segments under ConnectionUri.
                // The scheme is then switched: "https" becomes "wss", and any other scheme, such
                // as "http", becomes "ws".
                var ub = new UriBuilder(new Uri(Parent.Parent.Info.ConnectionUri).Append($"sme/Core/socket/{System.Net.WebUtility.UrlEncode(Parent.Parent.Info.SessionID)}/{System.Net.WebUtility.UrlEncode(PortId)}"));
                if (ub.Scheme == "https")
                    ub.Scheme = "wss";
                else
                    ub.Scheme = "ws";
                // The socket constructor blocks until the connection opens, so Connect returns a
                // connected socket or throws.
                var connection = new ERPServerDebugSocket(this, ub.Uri);
                lock (m_connections)
                    m_connections.Add(connection);
                return connection;
            }
            catch (Exception ex) when (ExceptionHandling.NeedsExceptionTransform(ex))
            {
                // Only exceptions accepted by NeedsExceptionTransform reach this point; all others
                // propagate as thrown.
                throw ExceptionHandling.TransformException(ex);
            }
        }

        internal void SocketDisposed(ERPServerDebugSocket socket)
        {
            m_connections.Remove(socket);
        }

        public void Dispose()
        {
            // The loop iterates a snapshot because each socket's Dispose calls SocketDisposed,
            // which removes it from m_connections while the loop is running.
            foreach (var conn in m_connections.ToArray())
            {
                try
                {
                    conn.Dispose();
                }
                catch (Exception ex)
                {
                    // A failure is logged so the remaining sockets are still disposed and the port
                    // is still dismissed.
                    Logging.WriteException(ex);
                }
            }

            m_connections.Clear();

            try
            {
                // Dismissal comes after the sockets are closed. Any failure is only logged, so
                // Dispose itself does not throw.
                Parent.DismissPostOpDebugging(this);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }
    }

    internal class ERPServerRESTDebugConnection : IERPDebugConnection
    {
        public event EventHandler<DebugMessageEventArgs> DebugMessage;

        ERPServerRESTConnection m_parent;

        List<ERPServerRESTDebugPort> m_ports = new List<ERPServerRESTDebugPort>();

        /// <summary>
        /// Replaced by ProcessNotifications whenever it has to reconnect. PerformCommand sends on
        /// whichever instance is current.
        /// </summary>
        ClientWebSocket m_webSocket;
        /// <summary>
        /// Cancelling this ends the notification loop and aborts any pending connect, receive or
        /// send that uses its token.
        /// </summary>
        CancellationTokenSource m_cancellationToken = new CancellationTokenSource();

        public ERPServerRESTDebugConnection(ERPServerRESTConnection parent)
        {
            m_parent = parent;
            var ub = new UriBuilder(new Uri(m_parent.Info.ConnectionUri).Append($"sme/Core/socket/{System.Net.WebUtility.UrlEncode(m_parent.Info.SessionID)}/debug"));
            if (ub.Scheme == "https")
                ub.Scheme = "wss";
            else
                ub.Scheme = "ws";

            // The first connect is waited on, so the constructor throws (wrapped in an
            // AggregateException) if the socket cannot open. Reading then runs fire-and-forget.
            Task.Run(async () =>
            {
                m_webSocket = new ClientWebSocket();
                await m_webSocket.ConnectAsync(ub.Uri, m_cancellationToken.Token);
            }).Wait();

            _ = Task.Run(async () =>
            {
                await ProcessNotifications(ub.Uri);
            });
        }

        internal ERPServerRESTConnection Parent => m_parent;

        async Task ProcessNotifications(Uri uri)
        {
            while (!m_cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // Reconnects when the socket is not open, for example after the server sent a
                    // Close frame.
                    if (m_webSocket == null || m_webSocket.State != WebSocketState.Open)
                    {
                        m_webSocket = new ClientWebSocket();
                        await m_webSocket.ConnectAsync(uri, m_cancellationToken.Token);
                    }

                    // The 8192-byte buffer is reused, and chunks accumulate in ms until
                    // EndOfMessage. A 20000-byte message arrives as 8192 + 8192 + 3616.
                    var buffer = new ArraySegment<byte>(new byte[8192]);
                    while (m_webSocket.State == WebSocketState.Open)
                    {

                        using (var ms = new System.IO.MemoryStream())
                        {
                            WebSocketReceiveResult result;
                            do
                            {
                                result = await m_webSocket.ReceiveAsync(buffer, m_cancellationToken.Token);

                                // After a Close frame the socket is no longer Open. The inner loop
                                // ends, and the outer loop reconnects after this 5-second pause.
                                if (result.MessageType == WebSocketMessageType.Close)
                                {
                                    await Task.Delay(5000);
                                    break;
                                }

                                ms.Write(buffer.Array, buffer.Offset, result.Count);
                            }

                            while (!result.EndOfMessage);

                            ms.Seek(0, System.IO.SeekOrigin.Begin);
                            // Only text frames are parsed, and binary frames are dropped. Only the
                            // "DebugMessage" type is dispatched; other types are logged.
                            if (result.MessageType == WebSocketMessageType.Text)
                            {
                                var data = await JsonSerializer.DeserializeAsync<WebSocketMessage>(ms, ERPServerRESTConnection.SerializerOptions);
                                if (data.Type == "DebugMessage")
                                    Message(data.GetData<si.DebugMessage>());
                                else
                                    Logging.WriteError($"Ignoring invalid message '{data.Type}'.");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Cancellation from Dispose also lands here. After the pause, the outer loop
                    // sees the cancelled token and exits.
                    Logging.WriteException(ex);
                    await Task.Delay(5000);
                }
            }

            try
            {
                // Once the loop ends, a still-open socket is closed normally, and errors during
                // the close are ignored.
                if (m_webSocket.State == WebSocketState.Open)
                    await m_webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
            }
            catch { }
        }

        private void Message(si::DebugMessage message)
        {
            // Handlers run inside the receive loop, so a slow handler delays reading the next
            // message.
            DebugMessage?.Invoke(this, m_parent.MapTo<si::DebugMessage, DebugMessageEventArgs>(message, false));
        }

        public void Dispose()
        {
            try
            {
                // This only signals the loop. The loop closes the socket itself, and exceptions
                // from Cancel are swallowed.
                m_cancellationToken.Cancel();
            }
            catch (Exception)
            { }
        }

        public IERPDebugPort RequestPostOpDebugging(int applicationId)
        {
            try
            {
                var req = new si::RequestPostOpDebugRequest();
                req.ApplicationId = applicationId;
                // The request is blocked on with .Result. Throw() rethrows a server error stored
                // in the CallResult, and the returned DebugPort becomes the port id.
                var res = Task.Run(async () =>
                {
                    return await m_parent.PerformRequest<si::RequestPostOpDebugRequest, si::RequestPostOpDebugResult>(HttpMethod.Post, "sme/Debug/RequestPostOpDebug", req);
                }).Result.Throw();

                var port = new ERPServerRESTDebugPort(this, res.DebugPort);
                lock (m_ports)
                    m_ports.Add(port);

                return port;
            }
            catch (Exception ex) when (ExceptionHandling.NeedsExceptionTransform(ex))
            {
                throw ExceptionHandling.TransformException(ex);
            }
        }

        internal void DismissPostOpDebugging(ERPServerRESTDebugPort port)
        {
            try
            {
                // The port is removed locally before the server call, so it is dropped even if the
                // dismiss request fails.
                lock (m_ports)
                    m_ports.Remove(port);

                var req = new si::DismissPostOpDebugRequest();
                req.DebugPort = port.PortId;
                Task.Run(async () =>
                {
                    return await m_parent.PerformRequest<si::DismissPostOpDebugRequest>(HttpMethod.Post, "sme/Debug/DismissPostOpDebug", req);
                }).Result.Throw();
            }
            catch (Exception ex) when (ExceptionHandling.NeedsExceptionTransform(ex))
            {
                throw ExceptionHandling.TransformException(ex);
            }
        }

        /// <summary>
        /// The command is sent as a "PerformCommand" envelope in one text frame on the current
        /// debug socket. Because the method is async void, failures are only logged.
        /// </summary>
        public async void PerformCommand(string command)
        {
            try
            {
                var commandMessage = new si::DebugPerformCommandMessage();
                commandMessage.Command = command;
                var message = new WebSocketMessage<si::DebugPerformCommandMessage>();
                message.Data = commandMessage;
                message.Type = "PerformCommand";
                await m_webSocket.SendAsync(message.Serialize(), WebSocketMessageType.Text, true, m_cancellationToken.Token);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }
    }

    internal class ERPServerDebugSocket : IERPDebugSocket
    {
        public event EventHandler<SocketDataEventArgs> DataReceived;

        public ERPServerRESTDebugPort Parent { get; }

        public ClientWebSocket WebSocket { get; private set; }

        CancellationTokenSource m_cancellationToken = new CancellationTokenSource();

        /// <summary>
        /// Blocks until the socket is connected, then starts ReceiveData in the background.
        /// </summary>
        internal ERPServerDebugSocket(ERPServerRESTDebugPort parent, Uri uri)
        {
            Parent = parent;
            WebSocket = new ClientWebSocket();
            Task.Run(async () =>
            {
                await WebSocket.ConnectAsync(uri, m_cancellationToken.Token);
            }).Wait();

            _ = Task.Run(async () =>
            {
                await ReceiveData();
            });
        }

        public void Dispose()
        {
            // Cancelling aborts the pending ReceiveAsync, which ends ReceiveData through its empty
            // catch. The socket is then unregistered from its port.
            m_cancellationToken.Cancel();
            Parent.SocketDisposed(this);
        }

        public void SendData(byte[] data)
        {
            // After Dispose, calls do nothing. Otherwise the call blocks until the frame is sent,
            // and a send failure surfaces as an AggregateException from Wait.
            if (!m_cancellationToken.IsCancellationRequested)
                Task.Run(async () =>
                {
                    await WebSocket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Binary, endOfMessage: true, m_cancellationToken.Token);
                }).Wait();
        }

        async Task ReceiveData()
        {
            // Any exception, including the cancellation from Dispose, ends the receive loop
            // silently.
            try
            {
                var buffer = new ArraySegment<byte>(new byte[8192]);
                while (WebSocket.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult result = null;
                    using (var ms = new System.IO.MemoryStream())
                    {
                        do
                        {
                            result = await WebSocket.ReceiveAsync(buffer, m_cancellationToken.Token);
                            // A Close frame ends receiving without a reply. Each binary chunk is
                            // raised immediately as a copy of result.Count bytes, so a 10000-byte
                            // binary message arrives as events of 8192 and 1808 bytes.
                            if (result.MessageType == WebSocketMessageType.Close)
                                return;
                            if (result.MessageType == WebSocketMessageType.Binary)
                                DataReceived?.Invoke(this, new SocketDataEventArgs { Data = new ArraySegment<byte>(buffer.Array, 0, result.Count).ToArray() });
                            else
                                ms.Write(buffer.Array, buffer.Offset, result.Count);
                        }

                        while (!result.EndOfMessage);

                        ms.Seek(0, System.IO.SeekOrigin.Begin);
                        // Text messages are parsed only so their type can be logged; none of them
                        // is acted on.
                        if (result.MessageType == WebSocketMessageType.Text)
                        {
                            var data = await JsonSerializer.DeserializeAsync<WebSocketMessage>(ms, ERPServerRESTConnection.SerializerOptions);

                            Logging.WriteError($"Ignoring invalid message '{data.Type}'.");
                        }
                    }
                }
            }
            catch
            { }
        }
    }
}
