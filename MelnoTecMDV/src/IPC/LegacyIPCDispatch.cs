using System;

namespace TorroNix.IPC
{
    /// <summary>
    /// The first IPC generation (.NET Remoting "ipc://CPKDMS-&lt;pid&gt;/DMS_class"): a client started with a
    /// link hands it to the running one. Kept for programs that still use it.
    /// </summary>
    public interface IIPCInterface
    {
        void Link(string link);
    }

    /// <summary>The running client's end of the first IPC generation.</summary>
    public class LegacyIPCDispatch : MarshalByRefObject, IIPCInterface
    {
        /// <summary>The installed Office add-in is too old or too new for this client (shown to it, so it can warn).</summary>
        public static bool IncompatiblePluginVersion { get; set; }

        public void Link(string link) => MainService.GotoLink(link, OpenType.Default);

        /// <summary>The object lives as long as the client (no remoting lease).</summary>
        public override object InitializeLifetimeService() => null;
    }
}
