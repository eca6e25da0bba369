// Stand-in for NetOffice (core): the wrapper base of every Office object and the factory that wraps
// the host's COM proxy. There is no COM here: the host hands in stand-in objects, which are their own
// wrappers.
using System;

namespace NetOffice
{
    public interface ICOMObject : IDisposable
    {
        object UnderlyingObject { get; }
    }

    public class COMObject : ICOMObject
    {
        /// <summary>The object behind the wrapper; for a stand-in, the stand-in itself.</summary>
        public virtual object UnderlyingObject { get { return this; } }

        public virtual void Dispose() { }
    }

    public class Core
    {
        static readonly Core s_default = new Core();

        public static Core Default { get { return s_default; } }

        /// <summary>
        /// Wraps a host object. A stand-in object is already wrapped and comes back as it is;
        /// anything else would need Office's COM type information, which is not here.
        /// </summary>
        public ICOMObject CreateObjectFromComProxy(ICOMObject caller, object comProxy, bool isEnumerator)
        {
            var obj = comProxy as ICOMObject;
            if (obj == null)
                throw new ArgumentException("Not an Office object of the NetOffice stand-in: " + (comProxy?.GetType().FullName ?? "null"), "comProxy");
            return obj;
        }
    }
}

namespace NetOffice.Tools
{
    /// <summary>How the host loaded the add-in.</summary>
    public enum ext_ConnectMode
    {
        ext_cm_AfterStartup = 0,
        ext_cm_Startup = 1,
        ext_cm_External = 2,
        ext_cm_CommandLine = 3,
    }

    /// <summary>Why the host unloads the add-in.</summary>
    public enum ext_DisconnectMode
    {
        ext_dm_HostShutdown = 0,
        ext_dm_UserClosed = 1,
    }
}

namespace NetOffice.Tools.Native
{
    /// <summary>The calls an Office host makes on a COM add-in over its lifetime.</summary>
    public interface IDTExtensibility2
    {
        void OnConnection(object Application, NetOffice.Tools.ext_ConnectMode ConnectMode, object AddInInst, ref Array custom);
        void OnDisconnection(NetOffice.Tools.ext_DisconnectMode RemoveMode, ref Array custom);
        void OnAddInsUpdate(ref Array custom);
        void OnStartupComplete(ref Array custom);
        void OnBeginShutdown(ref Array custom);
    }
}
