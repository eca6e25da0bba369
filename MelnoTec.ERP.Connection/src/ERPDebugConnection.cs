using System;
using System.Reflection;

namespace MelnoTec.ERP.Connection
{
    /// <summary>
    /// Defines the severity of the debug message
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public enum DebugMessageLevel
    {
        /// <summary>
        /// Normal application information
        /// </summary>
        Info,
        /// <summary>
        /// Debugging information
        /// </summary>
        Debug,
        /// <summary>
        /// Warning, indicates that something unexpected (but not necessarily
        /// an error) occured
        /// </summary>
        Warning,
        /// <summary>
        /// Some kind of error, but execution can still continue
        /// </summary>
        Error,
        // Names the ERP plug-in uses (the same as the members above, then new ones)
        Information = Info, Warn = Warning, Fatal = 4, Trace = 5,
    }

    /// <summary>
    /// Represents a TCP-socket on the Management Server over which debugging
    /// output of application scripts is delivered.
    /// 
    /// Needs to be disposed after use.
    /// </summary>
    public interface IERPDebugSocket : IDisposable
    {
        /// <summary>
        /// New socket data was received.
        /// Can be raised outside the actual socket connection thread,
        /// so listeners need to be careful when accessing any shared data.
        /// </summary>
        event EventHandler<SocketDataEventArgs> DataReceived;

        /// <summary>
        /// Send data over the TCP socket
        /// </summary>
        /// <param name="data">The data to send</param>
        void SendData(Byte[] data);
    }

    /// <summary>
    /// Represents a generic port on the Management Server
    /// Needs to be disposed after use.
    /// </summary>
    public interface IERPDebugPort : IDisposable
    {
        /// <summary>
        /// Connect to the server
        /// </summary>
        /// <returns>The socket to the server port</returns>
        IERPDebugSocket Connect();
    }

    /// <summary>
    /// Connection to the Debugging service on the Management Server.
    /// Needs to be disposed after use.
    /// </summary>
    public interface IERPDebugConnection : IDisposable
    {
        /// <summary>
        /// New debug output was received.
        /// Can be raised outside the actual socket connection thread,
        /// so listeners need to be careful when accessing any shared data.
        /// </summary>
        event EventHandler<DebugMessageEventArgs> DebugMessage;

        /// <summary>
        /// Request a debug port for post-operation scripts
        /// </summary>
        /// <param name="applicationId">The application ID which post operation
        /// scripts should be debugged</param>
        /// <returns>The debug port</returns>
        IERPDebugPort RequestPostOpDebugging(Int32 applicationId);

        /// <summary>
        /// Perform a given debug command on the debug interface.
        /// Allowed commands are:
        /// 
        /// * stop
        /// * kill
        /// 
        /// </summary>
        void PerformCommand(String command);
    }
}
