namespace TorroNix
{
    /// <summary>
    /// The client's command-line options (compared whole with the arguments).
    /// </summary>
    internal static class LaunchOptions
    {
        /// <summary>Open a dms: link in the running or a new instance: the dms: protocol hands it bare ("dms://..."), the notification centre as "dms &lt;link&gt;".</summary>
        public const string UrlOption = "dms";
        /// <summary>Open a document (a PAC archive file).</summary>
        public const string OpenDocument = "/open";
        /// <summary>Connect to this server address at start (the server's desktop shortcut starts the client with it).</summary>
        public const string ConnectOption = "-server";
        /// <summary>Start without loading data (empty home view).</summary>
        public const string NoDataOption = "/nodata";
        /// <summary>Run as the notification center (the option the autostart entry of the registry set-up gives).</summary>
        public const string NotifyOption = "-notifyqxaq";
        /// <summary>Verify the journal of a PAC archive (file).</summary>
        public const string PacVerifyProo = "/pacverifyproof";
        /// <summary>Verify the hash of an export report (file).</summary>
        public const string PacVerifyHash = "/pacverifyhash";
        /// <summary>Write the registry entries (current user / with elevated rights).</summary>
        public const string SetupRegOption = "/setupreg";
        public const string SetupRegHightOption = "/setupreghigh";
        /// <summary>Run as the instance an application reaches over the app-connect pipe (025 starts the client with it).</summary>
        public const string SmePluginSpecial = "appconnect";
    }

    /// <summary>
    /// Names of the client's inter-process channels: 025's app-connect pipe is
    /// PipeName_Interface2 + IpcChannelName + pid + IpcChannelName, its session mutex IpcChannelName + pid.
    /// </summary>
    internal static class AppMetaData
    {
        public const string IpcChannelName = "CPKDMS-";
        public const string IpcMutexID = "CPKDMS-Notify";
        /// <summary>The Office add-in's (BriveNor) names: mutex OfficeIpcName + pid, pipe net.pipe://localhost/OfficeIpcName + pid/MainService.</summary>
        public const string OfficeIpcName = "com.melnotec.melvevo-ipc-";
    }
}
