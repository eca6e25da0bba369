/*
 * Runs a V8 script engine with debugging turned on, listening on a loopback port, and relays a
 * debugger client's socket to that port. The constructor picks the port and creates the runtime.
 * UpdateState reads the inspector's target list. IsReadyForDebug is true only while a target with
 * a WebSocket URL exists and no relay is open. AcquireDebugEngine hands out one shared engine at a
 * time and rebuilds it when the dialog's script data changes. AttachSocketToEngine opens a TCP
 * connection to the port and starts two async read loops, one per direction; either side closing
 * clears m_conn.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Scripting;
using MelnoTec.ERP.Connection;
using MelnoTec.Reporting;
using Microsoft.ClearScript;
using Microsoft.ClearScript.V8;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace MelnoTec.DMS.ClientPlugin.ERP.Debugging.Models;

internal class LocalScriptDebug : DebugScriptModelBase {
    private MgmtApplication m_app;
    private MgmtDialog m_dlg;
    private V8Runtime m_runtime;
    private V8ScriptEngine m_engine;
    /// <summary>
    /// SHA-256 hex of the dialog data the current engine was built from, compared in
    /// AcquireDebugEngine to decide on a rebuild.
    /// </summary>
    private string m_engineDataHash;
    private int m_port;
    private InspectorTarget m_data;
    /// <summary>
    /// True from the moment an engine is handed out until its release callback runs; while set,
    /// further requests get null.
    /// </summary>
    private bool m_onUse;
    /// <summary>
    /// Relay state while a debugger client is attached, null otherwise; IsConnected and
    /// IsReadyForDebug both read it.
    /// </summary>
    private ForwardState m_conn;

    public LocalScriptDebug(DebugWindowModel parent, string ident, MgmtApplication app, MgmtDialog dlg) : base(parent, ident) {
        m_app = app;
        m_dlg = dlg;
        // The port is chosen before the runtime is created so the runtime's inspector, UpdateState
        // and AttachSocketToEngine all use the same number.
        m_port = FreeTcpPort();
        m_runtime = new V8Runtime(V8RuntimeFlags.EnableDebugging, m_port);
        m_engine = null;
        UpdateState();
    }

    public override bool IsConnected {
        get {
            return m_conn != null;
        }
    }

    public override string Id {
        get {
            return m_data?.Id;
        }
    }

    public override bool IsReadyForDebug {
        get {
            return m_conn == null && m_data != null && !string.IsNullOrWhiteSpace(m_data.WebSocketDebuggerUrl);
        }
    }

    public override string Title {
        get {
            return tr._("{0} ({1})", m_dlg.Name, m_app.DisplayName);
        }
    }

    /// <summary>
    /// Asks the inspector's /json endpoint for its targets and keeps the first, or null when the
    /// list is empty. A failed request is only printed to the console and leaves m_data as it was,
    /// while the change notification is raised in every case.
    /// </summary>
    public override void UpdateState() {
        try {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create($"http://127.0.0.1:{m_port}/json");
            request.Method = "GET";
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
                using (Stream stream = response.GetResponseStream()) {
                    StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                    string json = reader.ReadToEnd();
                    m_data = (JsonConvert.DeserializeObject<InspectorTarget[]>(json))?.FirstOrDefault();
                    stream.Close();
                    response.Close();
                }
            }
        } catch (Exception exc) {
            Console.WriteLine(exc.Message);
        } finally {
            RaisePropertiesChanged();
        }
    }

    private static int FreeTcpPort() {
        // Binding port 0 makes the OS pick an unused loopback port; the listener is stopped at
        // once and only the number is kept.
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    public override DebugEngine AcquireDebugEngine(EntityEditModel model) {
        // A busy engine or a model belonging to another dialog yields null, and the caller gets no
        // engine.
        if (m_onUse || m_dlg.Id != model.DialogConfig?.Id) {
            return null;
        }

        var hash = CalcDataHash(model);
        // The engine is reused while the hash matches; a changed script, layout or field list
        // replaces it with a new engine from the same runtime, so the debug port stays the same.
        if (m_engine == null || m_engineDataHash != hash) {
            if (m_engine != null) {
                m_engine.GetStackTrace();
                m_engine.Dispose();
            }
            m_engine = m_runtime.CreateScriptEngine(tr._("EntityEdit {0}", model.Title));
            // Caps the script's runtime stack usage at 512000 bytes.
            m_engine.MaxRuntimeStackUsage = (UIntPtr)512000;
            m_engineDataHash = hash;
            ScriptContext.InitializeEngine(m_engine, model);
        }

        m_onUse = true;
        // The release callback clears m_onUse, so the next AcquireDebugEngine call can succeed
        // again.
        return new DebugEngine(m_engine, () => {
            m_onUse = false;
        });
    }
    
    private string CalcDataHash(EntityEditModel model) {
        // Hashes the script (null treated as empty), then the layout config, then the field names
        // joined by "_"; script "a", layout "L" and fields X and Y hash the text "aLX_Y".
        return UtilityFunctions.ToHexString(Hash.CalculateHash((model.DialogConfig.Script ?? string.Empty) + model.DialogConfig.LayoutConfig + string.Join("_", model.DialogConfig.Fields.Select(a => a.FieldName)), HashType.Sha256));
    }

    public override void AttachSocketToEngine(Socket socket, byte[] initialData) {
        try {
            var dstSocket = new TcpClient();
            dstSocket.Connect("127.0.0.1", m_port);
            var dstStream = dstSocket.GetStream();
            
            // Bytes already taken from the client socket are written to the port first, so the
            // inspector receives the request from its start.
            dstStream.Write(initialData, 0, initialData.Length);
            var state = new ForwardState {
                DstStream = dstStream,
                SrcSocket = socket,
            };

            // Two independent loops share one state object: inspector to client here, client to
            // inspector on the next line.
            state.DstStream.BeginRead(state.DstBuffer, 0, ForwardState.BufferSize, OnDstReceive, state);
            state.SrcSocket.BeginReceive(state.SrcBuffer, 0, ForwardState.BufferSize, SocketFlags.None, OnSrcReceive, state);
            // m_conn is set only after both reads have started; on any failure it is left null.
            m_conn = state;
        } catch (Exception exc) {
            Logging.WriteException(exc);
            m_conn = null;
        } finally {
            RaisePropertiesChanged();
        }
    }
    
    /// <summary>
    /// Each direction has its own buffer so the two concurrent reads never write into the same
    /// array.
    /// </summary>
    public class ForwardState {
        internal const int BufferSize = 4096;

        private NetworkStream m_dstStream;
        private Socket m_srcSocket;
        private readonly byte[] m_srcBuffer = new byte[BufferSize];
        private readonly byte[] m_dstBuffer = new byte[BufferSize];

        public byte[] SrcBuffer {
            get {
                return m_srcBuffer;
            }
        }

        public byte[] DstBuffer {
            get {
                return m_dstBuffer;
            }
        }

        public NetworkStream DstStream {
            get {
                return m_dstStream;
            }
            set {
                m_dstStream = value;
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
    }

    /// <summary>
    /// Sends each chunk from the inspector to the client, then rearms the read; zero bytes means
    /// the port closed, and then both ends are closed and m_conn is cleared.
    /// </summary>
    private void OnDstReceive(IAsyncResult result) {
        ForwardState state = (ForwardState)result.AsyncState;
        try {
            int bytesRead = state?.DstStream?.EndRead(result) ?? 0;
            
            if (bytesRead > 0) {
                state.SrcSocket.Send(state.DstBuffer, bytesRead, SocketFlags.None);
                state.DstStream.BeginRead(state.DstBuffer, 0, ForwardState.BufferSize, OnDstReceive, state);
            } else {
                m_conn = null;
                state?.DstStream?.Close();
                state?.SrcSocket?.Close();
                RaisePropertiesChanged();
            }
        } catch {
            m_conn = null;
            state.DstStream.Close();
            state.SrcSocket.Close();
            RaisePropertiesChanged();
        }
    }

    /// <summary>
    /// Mirrors OnDstReceive for client-to-inspector data; an exception in either direction tears
    /// down both sockets.
    /// </summary>
    private void OnSrcReceive(IAsyncResult result) {
        ForwardState state = (ForwardState)result.AsyncState;
        try {
            int bytesRead = state.SrcSocket.EndReceive(result);
            if (bytesRead > 0) {
                state.DstStream.Write(state.SrcBuffer, 0, bytesRead);
                state.SrcSocket.BeginReceive(state.SrcBuffer, 0, ForwardState.BufferSize, SocketFlags.None, OnSrcReceive, state);
            } else {
                m_conn = null;
                state.DstStream.Close();
                state.SrcSocket.Close();
                RaisePropertiesChanged();
            }
        } catch {
            m_conn = null;
            state.DstStream.Close();
            state.SrcSocket.Close();
            RaisePropertiesChanged();
        }
    }

    public override string IconFile => "pack://application:,,,/Asset/Image/firsttime.png";
}
