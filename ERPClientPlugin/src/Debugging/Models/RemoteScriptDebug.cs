using MelnoTec.Common;
using MelnoTec.ERP.Connection;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MelnoTec.DMS.ClientPlugin.ERP.Debugging.Models;

/// <summary>
/// Does the same job for a debug port reached through IERPDebugPort instead of a local runtime.
/// UpdateState sends a raw HTTP GET for /json over a fresh port connection, gathers the pushed data
/// until an empty chunk or ten seconds pass, strips the headers and keeps the first target.
/// AttachSocketToEngine opens a second connection. Data from the port arrives through
/// ForwardState.DataReceived events, and client data goes to the port through the OnSrcReceive
/// loop. When the port side ends, SetDisconnected also re-reads the target list.
/// </summary>
internal class RemoteScriptDebug : DebugScriptModelBase {
    private MgmtApplication m_app;
    /// <summary>
    /// Owned by this object and disposed in Dispose.
    /// </summary>
    private IERPDebugPort m_port;
    private InspectorTarget m_data;
    private ForwardState m_conn;

    public RemoteScriptDebug(DebugWindowModel parent, string ident, MgmtApplication app, IERPDebugPort port) : base(parent, ident) {
        m_app = app;
        m_port = port;
        UpdateState();
    }

    public override string Id {
        get {
            return m_data?.Id;
        }
    }

    public override bool IsConnected {
        get {
            return m_conn != null;
        }
    }

    public override bool IsReadyForDebug {
        get {
            return m_conn == null && m_data != null && !string.IsNullOrWhiteSpace(m_data.WebSocketDebuggerUrl);
        }
    }

    public override string Title {
        get {
            var title = m_data?.Description ?? tr._("Processname Unknown");
            // When the description begins with the local inspector address, its first 24
            // characters are cut off.
            if (title.StartsWith("http://127.0.0.1:9999")) {
                title = title.Substring(24);
            }
            return title;
        }
    }

    public override void UpdateState() {
        try {
            // "Connection: close" makes the far side end the stream after the response, which
            // arrives as the empty chunk that sets the event.
            var request = "GET /json HTTP/1.1\r\nHost: 127.0.0.1:9999\r\nConnection: close\r\n\r\n";
            var dstSocket = m_port.Connect();
            
            var mre = new ManualResetEvent(false);
            var sink = new List<byte>();
            // A null or empty chunk marks the end of the response; every chunk before it is
            // appended to sink.
            EventHandler<SocketDataEventArgs> packageReceived = delegate(object c, SocketDataEventArgs d) {
                if(d.Data != null)
                    sink.AddRange(d.Data);
                if(d.Data == null || d.Data.Length == 0)
                    mre.Set();
            };
            dstSocket.DataReceived += packageReceived;
            dstSocket.SendData(Encoding.UTF8.GetBytes(request));
            
            // On timeout the socket is released, m_data is cleared and nothing is parsed.
            if(!mre.WaitOne(10000)) {
                dstSocket.DataReceived -= packageReceived;
                dstSocket.Dispose();
                m_data = null;
                return;
            }
            m_data = null;
            dstSocket.DataReceived -= packageReceived;
            dstSocket.Dispose();

            if(sink.Count == 0)
                return;

            var str = Encoding.UTF8.GetString(sink.ToArray());
            
            string seperation = "\r\n\r\n";
            // The JSON body follows the first blank line, so for "HTTP/1.1 200
            // OK\r\n...\r\n\r\n[{...}]" the text after the separator (index plus 4) is parsed; no
            // separator, or one at index 0, leaves m_data null.
            if(str.IndexOf(seperation) <= 0)
                return;
            str = str.Substring(str.IndexOf(seperation) + 4);

            m_data = (JsonConvert.DeserializeObject<InspectorTarget[]>(str))?.FirstOrDefault();
        } catch (Exception exc) {
            Console.WriteLine(exc.Message);
        } finally {
            RaisePropertiesChanged();
        }
    }

    public override void AttachSocketToEngine(Socket socket, byte[] initialData) {
        try {
            var dstSocket = m_port.Connect();
            var state = new ForwardState(this);
            state.DstSocket = dstSocket;
            state.SrcSocket = socket;

            // The handler is attached before the initial bytes are sent, so the reply to them is
            // not missed.
            dstSocket.DataReceived += state.DataReceived;
            dstSocket.SendData(initialData);
            
            state.SrcSocket.BeginReceive(state.SrcBuffer, 0, ForwardState.BufferSize, SocketFlags.None, OnSrcReceive, state);
            m_conn = state;
        } catch (Exception exc) {
            Logging.WriteException(exc);
            m_conn = null;
        } finally {
            RaisePropertiesChanged();
        }
    }
    
    /// <summary>
    /// Only a client-side buffer is needed because port data comes as ready-made arrays in
    /// DataReceived events.
    /// </summary>
    public class ForwardState {
        internal const int BufferSize = 4096;

        private RemoteScriptDebug m_parent;
        private IERPDebugSocket m_dstSocket;
        private Socket m_srcSocket;
        private readonly byte[] m_srcBuffer = new byte[BufferSize];

        public ForwardState(RemoteScriptDebug parent) {
            m_parent = parent;
        }

        public byte[] SrcBuffer {
            get {
                return m_srcBuffer;
            }
        }

        public IERPDebugSocket DstSocket {
            get {
                return m_dstSocket;
            }
            set {
                m_dstSocket = value;
            }
        }

        public Socket SrcSocket {
            get {
                return m_srcSocket;
            }
            set {
                m_srcSocket = value;
            }
        }

        /// <summary>
        /// Passes each port chunk to the client; an empty or null chunk, or a send failure, unhooks
        /// and disposes the port socket, closes the client and reports the disconnect.
        /// </summary>
        public void DataReceived(object source, SocketDataEventArgs data) {
            try {
                if(data.Data != null && data.Data.Length > 0) {
                    SrcSocket.Send(data.Data, data.Data.Length, SocketFlags.None);
                } else {
                    DstSocket.DataReceived -= DataReceived;
                    DstSocket.Dispose();
                    SrcSocket.Close();
                    m_parent.SetDisconnected();
                }
            } catch {
                m_parent.SetDisconnected();
                DstSocket.DataReceived -= DataReceived;
                DstSocket.Dispose();
                SrcSocket.Close();
            }
        }
    }

    private void OnSrcReceive(IAsyncResult result) {
        ForwardState state = (ForwardState)result.AsyncState;
        try {
            int bytesRead = state.SrcSocket.EndReceive(result);
            if (bytesRead > 0) {
                // Take copies exactly the bytes read, because SendData takes a whole array.
                state.DstSocket.SendData(state.SrcBuffer.Take(bytesRead).ToArray());
                state.SrcSocket.BeginReceive(state.SrcBuffer, 0, ForwardState.BufferSize, SocketFlags.None, OnSrcReceive, state);
            } else {
                // A client-side close clears m_conn without re-reading targets, unlike
                // SetDisconnected.
                m_conn = null;
                state.DstSocket.DataReceived -= state.DataReceived;
                state.DstSocket.Dispose();
                state.SrcSocket.Close();
                RaisePropertiesChanged();
            }
        } catch {
            m_conn = null;
            state.DstSocket.DataReceived -= state.DataReceived;
            state.DstSocket.Dispose();
            state.SrcSocket.Close();
            RaisePropertiesChanged();
        }
    }

    /// <summary>
    /// Called from ForwardState when the port side ends; UpdateState then opens a new connection to
    /// refresh the target list.
    /// </summary>
    internal void SetDisconnected() {
        m_conn = null;
        RaisePropertiesChanged();
        UpdateState();
    }

    public override string IconFile => "pack://application:,,,/Asset/Image/firsttime.png";

    /// <summary>
    /// Tears down an open relay in the same order as the handlers; a failing port-socket dispose is
    /// logged so the client socket is still closed before the port itself is disposed.
    /// </summary>
    protected override void Dispose(bool disposing) {
        if(m_conn != null) {
            m_conn.DstSocket.DataReceived -= m_conn.DataReceived;
            try {
                m_conn.DstSocket.Dispose();
            } catch (Exception exc) {
                Logging.WriteException(exc);
            }
            m_conn.SrcSocket.Close();
            m_conn = null;
        }
        if(m_port != null) {
            m_port.Dispose();
        }
    }
}
