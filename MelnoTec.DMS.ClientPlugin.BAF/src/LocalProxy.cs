/*
 * Runs a loopback TCP relay that forwards raw bytes between local clients and the BAF server. The
 * listener binds to a port chosen by the OS, and GetProxyUrl gives the server URI with its host
 * set to localhost and its port set to that one. An accept loop starts a task for each client. The
 * task opens its own connection to the real server and copies bytes both ways until either side
 * stops. Dispose cancels the shared token and stops the listener.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.BAF;
using System;
using System.Buffers;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

sealed class LocalProxy : IDisposable
{
    private ConnectionAddon _connectionAddon = null;
    /// <summary>
    /// Shared by every connection's copy loops, so Dispose ends all relays at once.
    /// </summary>
    private CancellationTokenSource _cancelToken = new CancellationTokenSource();
    private TcpListener _server = null;
    private Uri _serverURI;
    private bool _isDisposed;

    /// <summary>
    /// Stays null when the listener fails to start, because only the try block sets it.
    /// </summary>
    string _url;

    public LocalProxy(ConnectionAddon addon)
    {
        _connectionAddon = addon;

        //Create listener
        _server = new TcpListener(IPAddress.Loopback, 0);
        _serverURI = new Uri(_connectionAddon.ServerURI);

        try
        {
            _server.Start();

            var builder = new UriBuilder(_connectionAddon.ServerURI);
            builder.Host = "localhost";
            // Keeps the scheme and path of the server URI but swaps in the assigned port; for
            // example, server port 8443 and assigned port 51234 give a localhost URL on 51234.
            builder.Port = ((IPEndPoint)_server.LocalEndpoint).Port;
            URL(builder.ToString());
        }
        catch (SocketException e)
        {
            Logging.WriteException(e);
        }

        Task.Run(StartServerProcess);
    }

    public string GetProxyUrl()
    {
        return _url;
    }

    private void URL(string url)
    {
        _url = url;
    }

	#region Task Methods
    private async Task StartServerProcess()
    {
        while (true)
        {
            try
            {
                TcpClient client = await _server.AcceptTcpClientAsync().ConfigureAwait(false);
                // Each client is served on its own task without being awaited, so the loop returns
                // to accepting right away.
                _ = Task.Run(() => ProcessConnection(client));
            }
            catch (ObjectDisposedException)
            {
                break; // Server was stopped/disposed
            }
            catch (SocketException e)
            {
                Logging.WriteException(e);
            }
        }
    }

    private async Task ProcessConnection(TcpClient client)
    {
        using (client)
        {
            try
            {
                // Each local client gets its own new outbound connection to the server host and
                // port.
                using (TcpClient serverClient = new TcpClient(_serverURI.Host, _serverURI.Port))
                using (NetworkStream serverStream = serverClient.GetStream())
                using (NetworkStream clientStream = client.GetStream())
                {
                    //For bidirectional streaming, we pass the streams as parameters
                    await Task.WhenAny(
                        PassChunks(clientStream, serverStream, 81920, _cancelToken.Token),
                        PassChunks(serverStream, clientStream, 81920, _cancelToken.Token)).ConfigureAwait(false);

                    clientStream.Close();
                    serverStream.Close();
                    serverClient.Close();
                }
            }
            catch (SocketException)
            {
                
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
            }
        }
    }

    private async Task PassChunks(Stream src, Stream dest, int bufferSize, CancellationToken cancellationToken)
    {
        // The pooled array may be larger than bufferSize, but reads only ever use the first
        // bufferSize bytes.
        byte[] buffer = ArrayPool<byte>.Shared.Rent(bufferSize);
        try
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                var bytesRead = await src.ReadAsync(buffer, 0, bufferSize, cancellationToken).ConfigureAwait(false);
                // A read of zero bytes means the sender closed its side, so copying in this
                // direction stops.
                if (bytesRead == 0)
                    break;

                await dest.WriteAsync(buffer, 0, bytesRead, cancellationToken).ConfigureAwait(false);
            }
        }
        catch(ObjectDisposedException) { /* Ignore this exception */}
        finally
        {
            ArrayPool<byte>.Shared.Return(buffer);
        }
    }
	#endregion

	#region Dispose pattern
    
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected void Dispose(bool disposing)
    {
        if (_isDisposed)
            return;

        // A second call does nothing because of _isDisposed. The token is cancelled before it is
        // disposed, so running copy loops see the cancellation.
        if (disposing && _server != null)
        {
            _cancelToken.Cancel();
            _cancelToken.Dispose();
            _cancelToken = null;

            try
            {
                _server.Stop();
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
            }
            _server = null;
        }

        _isDisposed = true;
    }

    #endregion
}
