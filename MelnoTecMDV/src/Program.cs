/*
 * Chooses one of several startup modes from the command line: registry setup (optionally via an
 * elevated copy of itself), checking a job protocol or a document hash, a notification tray
 * process, a plugin IPC host, or the normal start. The normal start holds a named startup mutex
 * while it tries to hand its link or document to an already running instance, first over a
 * named-pipe WCF endpoint and then over legacy .NET Remoting. If no instance takes the request, it
 * publishes its own endpoints and a per-process mutex so later starts can find it, connects
 * servers and opens the home view. m_exitThreaded, set when Main ends, quiets certain late
 * unhandled exceptions, and the temp lists are emptied by CleanUpTempFiles. The registry helpers
 * write the URL protocol and uninstall keys and later check them again.
 */
using MelveVo;
using TorroNix.HomeView;
using TorroNix.HomeView.Models;
using TorroNix.IPC;
using TorroNix.Properties;
using MelnoTec.Common;
using MelnoTec.DMS;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.Connection;
using MelnoTec.SME;
using DevExpress.Data;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.ConditionalFormatting.Native;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using DevExpress.Xpf.PivotGrid;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Application = System.Windows.Forms.Application;
using MessageBox = System.Windows.Forms.MessageBox;

namespace TorroNix
{
    public static class Program
    {
        /// <summary>The command-line options the window manager reads (a link to open, a file to open).</summary>
        internal const string CLParamDebug = LaunchOptions.UrlOption;
        internal const string CLParamFiles = LaunchOptions.OpenDocument;

        /// <summary>
        /// Deleted by CleanUpTempFiles; a null or invalid entry there is only logged, so adding a
        /// bad path cannot stop the cleanup of the rest.
        /// </summary>
        public static List<string> TempFiles = new List<string>();
        /// <summary>
        /// Each directory here has its top-level files deleted and is then removed, but only if it
        /// ends up empty; the HashSet keeps a directory from being listed twice.
        /// </summary>
        public static HashSet<string> TempPaths = new HashSet<string>();

        /// <summary>
        /// Set in Main's finally after the chosen mode returns; App_UnhandledException then shows
        /// no dialog for InvalidOperationException, Win32Exception and TaskCanceledException.
        /// </summary>
        private static bool m_exitThreaded;
        private static bool m_documentationLoaded;
        public static bool DocumentationLoaded => m_documentationLoaded;

        private static bool m_firstStepsLoaded;
        public static bool FirstStepsLoaded => m_firstStepsLoaded;

        /// <summary>
        /// Process last started by StartNotificationCenter; it is read and replaced only while
        /// m_notifcationDialogProcessLock is held.
        /// </summary>
        private static Process m_notifcationDialogProcess;
        private static object m_notifcationDialogProcessLock = new object();

        /// <summary>
        /// Null until InstalledWithSetup is first read, then holds the cached registry result for
        /// the rest of the process.
        /// </summary>
        private static bool? m_installedWithSetup = null;

        /// <summary>
        /// Starts a separate notification tray process unless the one started earlier is still
        /// alive or the named mutex shows that another process already hosts it.
        /// </summary>
        public static void StartNotificationCenter()
        {
            lock (m_notifcationDialogProcessLock)
            {
                // IsRunning returns false for null, so the first call always goes on to the mutex
                // probe.
                if (!m_notifcationDialogProcess.IsRunning())
                {
                    bool createdNew;
                    // Probe only: the handle is closed at once, so when no other process holds
                    // this name the mutex disappears again and the child started below can create
                    // it itself in RunAsNotificationCenter.
                    using (new Mutex(true, AppMetaData.IpcMutexID + "_NotifyGui", out createdNew))
                    {
                    }

                    if (createdNew)
                    {
                        // The child reaches RunAsNotificationCenter through Main because of
                        // NotifyOption; a failed start leaves the field null, so the next call
                        // tries again.
                        m_notifcationDialogProcess = OpenDMSInstance(LaunchOptions.NotifyOption);
                    }
                }
            }
        }

        /// <summary>
        /// Looks the process up again by its Id; a lookup that throws counts as not running.
        /// </summary>
        private static bool IsRunning(this Process process)
        {
            if (process == null)
            {
                return false;
            }

            try
            {
                // GetProcessById throws ArgumentException when no process has this Id, and reading
                // Id throws InvalidOperationException when the Process object has no associated
                // process.
                _ = Process.GetProcessById(process.Id);
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (InvalidOperationException)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Runs before Main, so the WPF compatibility flag is in place before any dispatcher or
        /// synchronization context is created.
        /// </summary>
        static Program()
        {
            BaseCompatibilityPreferences.ReuseDispatcherSynchronizationContextInstance = true;
            
        }


        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            ConfigurationManager.AppSettings.Set("_##UseNonconsumablePointers##", "1");
            // Turns off the DevExpress checks that report data controllers being touched from the
            // wrong thread, for both tree list and grid controllers.
            TreeListDataController.DisableThreadingProblemsDetection = true;
            CurrencyDataController.DisableThreadingProblemsDetection = true;
            DevExpress.Xpf.Core.CompatibilitySettings.RenderPDFPageContentWithDirectX = true;
            // The theme name is assigned first and then applied with UpdateApplicationThemeName,
            // so windows created later use the common theme.
            ApplicationThemeHelper.ApplicationThemeName = MelnoTec.Common.WPF.ThemeManager.CommonThemeName;
            ApplicationThemeHelper.UpdateApplicationThemeName();

            // Called before the try blocks in Main, so an exception thrown here ends the process
            // before any message box or log entry.
            AssignEmptyResourcesToApplicationThemeManager();
            SetupWindows11Features();

            try
            {
                #region Close application if wrong framework version is installed
                // These checks run before Helper.InitLog, so their failures are shown in a message
                // box only and never written to the log.
                if (!FrameworkCheck.RunningFullTrust)
                {
                    MessageBox.Show(tr.
                            _("Set the AppSettings setting \"legacyCasPolicy\" to \"true\" or remove it from your app.config, or use the generated app.manifest file to restore full-trust mode."));
                    return;
                }
                else if (!FrameworkCheck.HasFrameworkVersion(FrameworkVersion.Net48))
                {
                    MessageBox.Show(tr._("The ‎.NET Framework 4.8 is required for running DMS."));
                    return;
                }
                #endregion
            }
            catch (Exception e)
            {
                // Any exception thrown by the framework checks is shown with its bare message and
                // the process exits without further setup.
                MessageBox.Show(e.Message);
                return;
            }



            // Every return below still passes through the finally block, so the exit flag is set
            // and the phone manager disposed in every mode.
            try
            {
                #region Init common settings and start mutex check
                // Logging is set up first so that the later steps and the start banner below can
                // write to the log.
                Helper.InitLog();
                Helper.CheckAndMoveConfigAndLog();
                Helper.InitEvents();
                Helper.HasWebView();
                OfficeAddinConfigMigration.DoMigration();

                Logging.WriteInfo("- Program start -", Application.ProductName, Application.ProductVersion);
                Logging.WriteInfo(Environment.OSVersion.ToString());
                Logging.WriteInfo("CLR Version: " + Environment.Version.ToString());

                // MachineId feststellen oder generieren
                if (string.IsNullOrEmpty(Settings.Default.MachineId))
                {
                    // Generated once and saved at once, so the same identifier is read on every
                    // later start.
                    Settings.Default.MachineId = Guid.NewGuid().ToString();
                    Settings.Default.Save();
                }

                // Collection Feststellen oder generieren
                if (Settings.Default.IgnoredServerIds == null)
                {
                    // Created empty and saved so later code can read the setting without a null
                    // check.
                    Settings.Default.IgnoredServerIds = new StringCollection();
                    Settings.Default.Save();
                }

                try
                {
                    // Native libraries are looked up in DLL64 or DLL32 under the application
                    // folder, picked by process bitness; e.g. a 64-bit process with base directory
                    // C:\App\ gets C:\App\DLL64.
                    var dllDir = AppDomain.CurrentDomain.BaseDirectory;
                    if (!string.IsNullOrWhiteSpace(dllDir))
                    {
                        dllDir = UtilityFunctions.PathCombine(dllDir, Environment.Is64BitProcess ? "DLL64" : "DLL32");
                        if (Directory.Exists(dllDir))
                        {
                            // SetDllDirectory only changes the native DLL search path of this
                            // process and is skipped when the folder is missing; any error is
                            // logged and startup continues.
                            Win32.SetDllDirectory(dllDir);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }

                // Enable software rendering?
                if (Helper.SoftwareRendering || Singleton<ConfigManager, ConfigManager>.Instance.General.SoftwareRendering.Value)
                {
                    RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
                }


                LogArguments();


                // Handle commands which are setting up registry entries before running the first instance
                if (CommandLineHelper.AnyDefined(new string[] { LaunchOptions.SetupRegOption, LaunchOptions.SetupRegHightOption }))
                {
                    // The elevated option marks the copy started by SetupRegistryEntries with the
                    // runas verb, so it must not try to elevate again.
                    var runas = CommandLineHelper.IsDefined(LaunchOptions.SetupRegHightOption);
                    SetupRegistryEntries(null, runas);
                    if (runas)
                    {
                        Logging.WriteInfo("- Program end (Success) -");
                        return;
                    }
                }

                // Handle command for the PAC function 'Checking a Job Protokoll'
                if (CommandLineHelper.HasValue(LaunchOptions.PacVerifyProo))
                {
                    try
                    {
                        // The job protocol check ends the process after one result dialog, whether
                        // the check passed, failed or threw.
                        if (PACConnection.VerifyJournal(CommandLineHelper.GetValue(LaunchOptions.PacVerifyProo)))
                        {
                            Message.Info(null, tr.
                                _("The Job Protokoll is confirmed as genuine"));
                        }
                        else
                        {
                            Message.Info(null, tr.
                                _("The Job Protokoll is not confirmed as genuine"));
                        }
                    }
                    catch (Exception e)
                    {
                        Message.ErrorBox(null, tr.
                            _("Error during protocol check: {0}", e.Unwrap().Message));
                    }

                    Logging.WriteInfo("- Program end (Success) -");
                    return;
                }

                // Handle command for the PAC function 'Checking a PDF certificate'
                if (CommandLineHelper.HasValue(LaunchOptions.PacVerifyHash))
                {
                    try
                    {
                        // Same flow as the protocol check above, but the value is checked by
                        // ExportReport.VerifyHash; both paths show the same result texts.
                        if (ExportReport.VerifyHash(CommandLineHelper.GetValue(LaunchOptions.PacVerifyHash)))
                        {
                            Message.Info(null, tr.
                                _("The Job Protokoll is confirmed as genuine"));
                        }
                        else
                        {
                            Message.Info(null, tr.
                                _("The Job Protokoll is not confirmed as genuine"));
                        }
                    }
                    catch (Exception e)
                    {
                        Message.ErrorBox(null, tr.
                            _("Error during protocol check: {0}", e.Unwrap().Message));
                    }

                    Logging.WriteInfo("- Program end (Success) -");
                    return;
                }
                #endregion



                // Runs the tray notification process instead of the main window;
                // StartNotificationCenter starts copies with this option.
                if (CommandLineHelper.IsDefined(LaunchOptions.NotifyOption))
                {
                    RunAsNotificationCenter();
                    return;
                }


                // Runs only the plugin IPC host; the normal start is never reached in this mode.
                if (CommandLineHelper.IsDefined(LaunchOptions.SmePluginSpecial))
                {
                    RunSmePluginIPCInstance();
                    return;
                }

                // Reached only when no earlier option ended Main.
                RunAsNormalStart();
            }
            finally
            {
                // From here on, App_UnhandledException treats the three shutdown-related exception
                // types as expected and shows no dialog.
                m_exitThreaded = true;
                PhoneManager.DisposeInstance();
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AssignEmptyResourcesToApplicationThemeManager()
        {
            // A fresh Style supplies an empty resource dictionary whose ICollection.SyncRoot
            // becomes the lock object below.
            var source = new Style();

            var syncRoot = (source.Resources as ICollection).SyncRoot;
            // Replaces the DevExpress ThemeManager's private static lock for built-in styles by
            // reflection; a missing field makes GetField return null and SetValue throw.
            typeof(DevExpress.Xpf.Core.ThemeManager).GetField("buildInStylesLock", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, syncRoot);
        }

        private static void SetupWindows11Features()
        {
            // Rounded corners for themed windows are switched on only on Windows 11 or later;
            // older systems keep the default.
            if (OSVersionHelper.IsWindows11OrGreater())
            {
                ThemedWindow.RoundCorners = true;
            }
        }


        private static void LogArguments()
        {
            CommandLineHelper.WriteRawArgsToLog();
            CommandLineHelper.WriteDefinedArgsToLogDebug();
            CommandLineHelper.WriteFoundWrappedArgsToLogDebug();
        }


        /// <summary>
        /// Normal start: serialize with other starting instances, hand the request to a running
        /// instance if possible, publish this instance's IPC endpoints, then run the home view
        /// until it returns.
        /// </summary>
        private static void RunAsNormalStart()
        {
            // The window manager is started before the startup mutex, so it already runs when the
            // dialogs below are shown.
            Singleton<WindowManager, WindowManager>.Instance.Start();

            IpcServerChannel remotingChannel = null;
            Mutex remoteObjectMutex = null, officeMutex = null;
            ServiceHost baseServiceHost = null;
            var otherInstanceResult = 0;

            // All starting instances share this name, so only one of them at a time looks for
            // another instance and publishes its own endpoints.
            var startupMutex = new Mutex(false, AppMetaData.IpcChannelName);
            // After five seconds of waiting the start gives up with an error instead of risking
            // two instances that cannot see each other.
            if (!startupMutex.WaitOne(5000))
            {
                Message.Error(null, 86, null, null, tr
                    ._("Timeout while waiting for another DMS instance."));
                Logging.WriteInfo("- Program end (Timeout) -");
                return;
            }

            // IPC Server
            try
            {
                // Pass the command line to an already running instance
                otherInstanceResult = TryToFindOtherInstance();
                // 1 means the link or document was handed to the running instance, so this process
                // ends; the finally block still releases the startup mutex.
                if (otherInstanceResult == 1)
                {
                    Logging.WriteInfo("- Program end (Passed to other instance) -");
                    return;
                }

                #region SpawnIPCServer
                // The per-process name, e.g. the channel name followed by 4321 for process Id
                // 4321; FindOtherSession and the legacy client build the same string from the
                // other process's Id.
                string sessId = AppMetaData.IpcChannelName + Process.GetCurrentProcess().Id;

                // Create the IPC server to accept commands from other DMSs
                // Step 1: Register a new channel type
                remotingChannel = CreateIpcServerChannel(AppMetaData.IpcChannelName, sessId);
                ChannelServices.RegisterChannel(remotingChannel, false);

                // Step 2: Create and register the remote object
                RemotingConfiguration.RegisterWellKnownServiceType(new WellKnownServiceTypeEntry(typeof(LegacyIPCDispatch), "DMS_class", WellKnownObjectMode.Singleton));

                // Owning this named mutex is how FindOtherSession recognises a reachable instance;
                // it is created only after TryToFindOtherInstance ran, so this process never finds
                // itself.
                remoteObjectMutex = new Mutex(true, sessId);

                // Create and add the service to the basic serviceHost
                string baseServiceAddress = IPCGlobals.PipeName_Interface2 + sessId;
                // Hosts IPCInterface on named pipes so later instances can reach this one without
                // remoting.
                baseServiceHost = new ServiceHost(typeof(IPCInterface));
                var di = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                IPCGlobals.SetupBindingLimits(di, false);
                // This address is pipe prefix + sessId + channel name, the same string
                // TryToFindOtherInstance builds for the modern client.
                baseServiceHost.AddServiceEndpoint(typeof(IIPCMainService), di, baseServiceAddress + AppMetaData.IpcChannelName);
                // A second endpoint for the same contract under a per-process name, which the
                // named mutex below also uses.
                baseServiceHost.AddServiceEndpoint(typeof(IIPCMainService), di, "net.pipe://localhost/" + AppMetaData.OfficeIpcName + Process.GetCurrentProcess().Id + "/MainService");
                baseServiceHost.Open();
                // Same per-process name as the second endpoint; owning it marks that this process
                // serves that endpoint.
                officeMutex = new Mutex(true, AppMetaData.OfficeIpcName + Process.GetCurrentProcess().Id);
                #endregion
            }
            catch (AbandonedMutexException)
            {
                // This is raised if the previous
                // DMS did not set the mutex free before finishing...
                // This is no problem since we acquired it now...
            }
            catch (Exception ex)
            {
                // The mutex timed out or there was another error
                // Ask the user to close the instance or kill the process manually.
                Message.Error(null, 56, ex, null,
                        tr._("Unable to connect to end the previous DMS session. Error Message: {0}", ex.Unwrap().Message));

                Logging.WriteInfo("- Program end (Error 1) -");
                return;
            }
            finally
            {
                // Released on every path through the try, including the early return after a
                // hand-off, so the next starting instance stops waiting.
                startupMutex.ReleaseMutex();
            }

            // The running instance could not be contacted
            if (otherInstanceResult == 2)
            {
                // Result 2 means another instance was found but could not be reached; the user
                // decides whether a second instance starts, with a different question when a link
                // was given.
                if (CommandLineHelper.IsDefined(LaunchOptions.UrlOption) || CommandLineHelper.HasWrappedValue(LaunchOptions.UrlOption))
                {
                    if (Message.Question(null, tr
                        ._("The link could not be passed to the running DMS instance. Do you want to start a new instance?")) != MessageBoxResult.Yes)
                    {
                        Logging.WriteInfo("- Program end (Cancelled) -");
                        return;
                    }
                }
                else if (Message.Question(null, tr
                    ._("The running DMS instance could not be contacted. Do you want to start a new instance?")) != MessageBoxResult.Yes)
                {
                    Logging.WriteInfo("- Program end (Cancelled) -");
                    return;
                }
            }

            // An empty global checkout path leaves CheckoutManager.CheckoutPath unchanged.
            if (!string.IsNullOrEmpty(Helper.GlobalCheckoutPath))
            {
                try
                {
                    if (!Directory.Exists(Helper.GlobalCheckoutPath))
                    {
                        Directory.CreateDirectory(Helper.GlobalCheckoutPath);
                    }

                    CheckoutManager.CheckoutPath = Helper.GlobalCheckoutPath;
                    // A trailing separator is ensured, e.g. C:\Checkout becomes C:\Checkout\ while
                    // C:\Checkout\ stays as is.
                    if (!CheckoutManager.CheckoutPath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    {
                        CheckoutManager.CheckoutPath = CheckoutManager.CheckoutPath + Path.DirectorySeparatorChar.ToString();
                    }
                }
                catch
                {
                    // Any failure to create or assign the folder ends the start, since nothing can
                    // be checked out without it.
                    Message.ErrorBox(null, tr
                        ._("The checkout path '{0}' could not be created.", Helper.GlobalCheckoutPath));
                    Logging.WriteInfo("- Program end (Error 2) -");
                    return;
                }
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // With ThrowException, Windows Forms does not handle UI-thread exceptions itself, and
            // they reach the AppDomain handler registered next.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);
            // From here on every unhandled exception is logged and, except for the quiet cases
            // after exit, shown in a dialog.
            AppDomain.CurrentDomain.UnhandledException += App_UnhandledException;

            // F5 does nothing in the grid views
            var tableViewType = typeof(TableView);
            // Runs the grid view type's static constructor now, so its own class setup is complete
            // before the F5 binding is added.
            RuntimeHelpers.RunClassConstructor(tableViewType.TypeHandle);
            // Binding F5 to NotACommand makes the key match a class binding that runs no command.
            CommandManager.RegisterClassInputBinding(tableViewType, new InputBinding(ApplicationCommands.NotACommand, new KeyGesture(Key.F5)));

            var treeListViewType = typeof(TreeListView);
            RuntimeHelpers.RunClassConstructor(treeListViewType.TypeHandle);
            CommandManager.RegisterClassInputBinding(treeListViewType, new InputBinding(ApplicationCommands.NotACommand, new KeyGesture(Key.F5)));

            if (System.Windows.Application.Current == null)
            {
                // Creating App sets Application.Current; OnExplicitShutdown keeps WPF from
                // shutting down when a window such as the splash closes.
                _ = new App();
                System.Windows.Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            }

            try
            {
                // The splash screen is hidden on both the success and the error path.
                StartHomeView();
                SplashScreen.Hide();
            }
            catch (Exception ex)
            {
                SplashScreen.Hide();
                Logging.WriteException(ex);
                Message.Error(Singleton<WindowManager, WindowManager>.Instance.GetAppWindow(), 72, ex, null, tr
                    ._("General fault. Error Message: {0}", ex.Unwrap().Message));
            }

            Logging.WriteInfo("- DMS.exe has finished -");

            // These references keep the mutexes, channel and service host alive until the home
            // view has returned; a collected mutex would close its handle and hide this instance
            // from FindOtherSession.
            GC.KeepAlive(remoteObjectMutex);
            GC.KeepAlive(officeMutex);
            GC.KeepAlive(remotingChannel);
            GC.KeepAlive(baseServiceHost);
        }


        /// <summary>
        /// Prepares grid controls, translations, connections and configuration, connects the
        /// requested servers with the splash showing progress, then hands the connections and a
        /// home view model to the window manager.
        /// </summary>
        private static void StartHomeView()
        {
            // Warm up the grid controls
            try
            {
                // Reflection warm-up of DevExpress internals; GetMethod returning null is skipped
                // by ?. and any error is ignored, so each call is independent.
                typeof(LightweightCellEditor).GetMethod("StaticInit", BindingFlags.NonPublic | BindingFlags.Static)?.Invoke(null, new object[0]);
            }
            catch
            {
            }

            try
            {
                // new object[1] passes a single null argument to RegisterProperties; the row
                // control call below passes the Background property instead.
                typeof(ConditionalFormattingHelper<LightweightCellEditor>).GetMethod("RegisterProperties", BindingFlags.NonPublic | BindingFlags.Static)?.Invoke(null, new object[1]);
            }
            catch
            {
            }

            try
            {
                typeof(ConditionalFormattingHelper<RowControl>).GetMethod("RegisterProperties", BindingFlags.NonPublic | BindingFlags.Static)?.Invoke(null, new object[] { System.Windows.Controls.Control.BackgroundProperty });
            }
            catch
            {
            }

            try
            {
                typeof(ConditionalFormattingHelper<DataAreaElement>).GetMethod("RegisterProperties", BindingFlags.NonPublic | BindingFlags.Static)?.Invoke(null, new object[1]);
            }
            catch
            {
            }

            // Translations come first so the status texts on the splash are already translated.
            Singleton<TranslationManager, TranslationManager>.Instance.Initialize();
            ConnectionManager.InitConnections();
            SplashScreen.Show();

            // Both preloads run in the background and are never awaited; their failures are
            // swallowed inside the methods.
            Task.Run(() => PreloadConnectionPlugins());
            Task.Run(() => PreloadReferencedAssemblies());

            Singleton<ConfigManager, ConfigManager>.Instance.Initialize();
            AdditionalIcons.RegisterIcons();
            CheckoutManager.Initialize();
            BackgroundImageManager.Initialize();

            var connected = new List<SystemConnection>();
            // A connect option on the command line replaces all auto-connect servers with exactly
            // that one server.
            if (CommandLineHelper.HasValue(LaunchOptions.ConnectOption))
            {
                // Relative or malformed addresses are rejected before any lookup; the return skips
                // the home view, and RunAsNormalStart then ends.
                if (!Uri.IsWellFormedUriString(CommandLineHelper.GetValue(LaunchOptions.ConnectOption), UriKind.Absolute))
                {
                    Message.Error(SplashScreen.Window, 103, null, null, tr
                        ._("The server address on the command line is invalid."));
                    return;
                }

                // The error text returned here is not used; a null connection alone decides the
                // message below.
                var connection = ConnectionManager.ConnectionForUri(new Uri(CommandLineHelper.GetValue(LaunchOptions.ConnectOption)), out string error);
                if (connection == null)
                {
                    Message.Error(SplashScreen.Window, 104, null, null, tr
                        ._("No connection was found for the server address on the command line."));
                    return;
                }

                SplashScreen.Status.Status(-1d, tr._("Connecting to {0}...", connection.Name));
                // A failed or cancelled connect ends the start without opening the home view.
                if (!connection.Connect(SplashScreen.Window, false, false, false))
                {
                    return;
                }

                connected.Add(connection);
            }
            else
            {
                // Snapshots of servers and cloud connections flagged AutoConnect; Union also
                // removes duplicates by default equality.
                var autoConnections = ConnectionManager.GetServers().ToArray().Where(c => c.AutoConnect)
                    .Union(ConnectionManager.GetCloudConnections().ToArray().Where(c => c.AutoConnect));
                foreach (var connection in autoConnections)
                {
                    // Connections that are already connected are skipped and not added to the
                    // list, and failed connects are just left out.
                    if (!connection.Connected)
                    {
                        SplashScreen.Status.Status(-1d, tr._("Connecting to {0}...", connection.Name));
                        if (connection.Connect(SplashScreen.Window, false, true, false))
                        {
                            connected.Add(connection);
                        }
                    }
                }
            }

            // First connected entry that is the global settings connection, taken only if its
            // content connection is a ServerConnection; otherwise language changes are disabled.
            var globalSettingsConnection = connected.Where(c => ConnectionManager.IsGlobalSettingsConnection(c)).FirstOrDefault()?.ContentConnection as ServerConnection;
            if (globalSettingsConnection != null)
            {
                Singleton<TranslationManager, TranslationManager>.Instance.RefreshLanguage(globalSettingsConnection.ClientConfiguration);
                Singleton<ConfigManager, ConfigManager>.Instance.LoadConfigurationString(globalSettingsConnection.ClientConfiguration);
            }
            else
            {
                Singleton<TranslationManager, TranslationManager>.Instance.DisableLanguageChange();
            }

            var homeViewModel = new HomeViewModel();
            if (connected.Count > 0)
            {
                SplashScreen.Status.Status(-1d, tr._("Loading plugins..."));
                // Waits for plugin loading of every connected server, then for the selected one,
                // before data loading starts.
                Task[] pluginTasks = connected.Select(c => c.PluginLoadingTask).ToArray();
                Task.WaitAll(pluginTasks);
                homeViewModel.SelectedConnection?.Connection.PluginLoadingTask.Wait();

                SplashScreen.Status.Status(-1d, tr._("Loading data..."));
                // Blocks until every server that is connected in the new view model has finished
                // its loading task.
                Task.WaitAll(homeViewModel.Servers.Where(s => s.Connection.Connected).Select(s => s.LoadingTask).ToArray());
            }

            // Called whether or not any server connected, so the view model always has a selection
            // state before it is shown.
            homeViewModel.EnsureSelection(true);

            SplashScreen.Status.Status(-1d, tr._("Preparing documentation..."));
            // Extraction runs first so the existence check below also sees a file written just
            // now.
            ExtractDocumentation();
            try
            {
                // The flag only records that the help file exists next to the executable; errors
                // leave it false.
                if (File.Exists(Path.GetDirectoryName(Application.ExecutablePath) + @"\MelveVo Help.chm"))
                {
                    m_documentationLoaded = true;
                }
            }
            catch (Exception)
            {
            }

            SplashScreen.Status.Status(-1d, tr._("Starting..."));
            // The factory lets the window manager create further home view models later.
            Singleton<WindowManager, WindowManager>.Instance.RunHomeView(connected, homeViewModel, () => new HomeViewModel());
        }


        /// <summary>
        /// Reads each plugin's Value only for its side effect of creating or loading it on a
        /// background thread; the string is discarded.
        /// </summary>
        private static void PreloadConnectionPlugins()
        {
            foreach (var plugin in Singleton<PluginManager, PluginManager>.Instance.ConnectionPlugins)
            {
                plugin.Value?.ToString();
            }
        }

        /// <summary>
        /// Loads the assemblies referenced by this executable and by each connection plugin ahead
        /// of use; the first exception stops the rest and is swallowed.
        /// </summary>
        private static void PreloadReferencedAssemblies()
        {
            try
            {
                _ = Singleton<PluginManager, PluginManager>.Instance.ToString();
                // The PluginManager singleton is touched first so it exists before its plugin list
                // is read below.
                PreloadAssemblies(Assembly.GetExecutingAssembly().GetReferencedAssemblies());

                foreach (var plugin in Singleton<PluginManager, PluginManager>.Instance.ConnectionPlugins)
                {
                    PreloadAssemblies(plugin.Value?.GetType().Assembly.GetReferencedAssemblies());
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// For each name not yet loaded, loads the assembly and touches all its types; a type load
        /// error propagates to the caller's catch.
        /// </summary>
        private static void PreloadAssemblies(AssemblyName[] assemblyNames)
        {
            foreach (var assemblyName in assemblyNames)
            {
                // Skips names that match an assembly already in the AppDomain, so nothing is
                // loaded twice.
                if (AppDomain.CurrentDomain.GetAssemblies().Any(a => AssemblyName.ReferenceMatchesDefinition(assemblyName, a.GetName())))
                {
                    continue;
                }

                var assembly = AppDomain.CurrentDomain.Load(assemblyName);
                if (assembly != null)
                {
                    // Enumerating GetTypes forces the runtime to load every type of the assembly
                    // now rather than on first use.
                    foreach (var type in assembly.GetTypes())
                    {
                        type.ToString();
                    }
                }
            }
        }


        /// <summary>
        /// Runs the tray notification process; the named mutex is held for the whole lifetime of
        /// the tray, so only one such process per mutex name exists.
        /// </summary>
        private static void RunAsNotificationCenter()
        {
            bool createNew;
            Logging.WriteInfo("-Run as Notification Center-");
            bool emptyData = CommandLineHelper.IsDefined(LaunchOptions.NoDataOption);
            Logging.WriteInfo("Notification Center loads data: {0}", !emptyData);

            // StartNotificationCenter probes the same name; while this using block runs, its probe
            // sees createdNew as false and starts nothing.
            using (new Mutex(true, AppMetaData.IpcMutexID + "_NotifyGui", out createNew))
            {
                // A second notification process reports the conflict and exits without touching
                // IPC.
                if (createNew == false)
                {
                    Logging.WriteError("NotificationCenter Instanz existiert bereits");
                    Message.ErrorBox(null, tr
                        ._("NotificationCenter Instanz existiert bereits"));
                    return;
                }

                NotificationTrayItem m_TrayItem = null;

                // IPC Server
                try
                {
                    #region SpawnIPCServer
                    // Keyed by Windows session, not process, e.g. session 1 gives
                    // _NotifyGui_Session1, so senders in the same session find the tray process.
                    string sessId = "_NotifyGui_Session" + Process.GetCurrentProcess().SessionId;

                    // Create the IPC server to accept commands from other DMSs
                    // Step 1: Register a new channel type
                    IpcServerChannel ipcChannel = CreateIpcServerChannel(AppMetaData.IpcChannelName, sessId);
                    // Registers the channel with the same name as the main instance but a
                    // different port, the session key above.
                    ChannelServices.RegisterChannel(ipcChannel, false);

                    var m_RemoteObjectMutex = new Mutex(true, sessId);

                    // Create and add the service to the basic serviceHost
                    var baseServiceHost = new ServiceHost(typeof(IPCNotificationInterface));
                    var di = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                    IPCGlobals.SetupBindingLimits(di, false);
                    var baseServiceAddress = IPCGlobals.PipeName_NotificationInterface1 + sessId;
                    // The pipe address is notification prefix + session key + mutex id.
                    baseServiceHost.AddServiceEndpoint(typeof(IIPCNotificationService), di, baseServiceAddress + AppMetaData.IpcMutexID);
                    baseServiceHost.Open();

                    #endregion
                }
#pragma warning disable S2221 
                catch (AbandonedMutexException)
                {
#pragma warning restore S2221 
                    // This is raised if the previous
                    // DMS did not set the mutex free before finishing...
                    // This is no problem since we acquired it now...
                }

                catch (Exception ex)
                {
                    // The mutex timed out or there was another error
                    // Ask the user to close the instance or kill the process manually.
                    Message.Error(null, 56, ex, null, tr
                        ._("Unable to connect to end the previous DMS session. Error Message: {0}",
                       ex.Unwrap().Message));

                    Logging.WriteInfo("- Program end (Error 1) -");
                    return;
                }


                // Same App creation as the normal start, with OnExplicitShutdown so closing a
                // window does not end the tray process.
                if (System.Windows.Application.Current == null)
                {
                    _ = new App();
                    System.Windows.Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                }

                // Create the PhoneManager to display phone notifications
                PhoneManager.CreateInstance(true);
                // Reading the singleton forces PhoneNotifications to be created before the tray
                // item starts.
                _ = Singleton<PhoneNotifications, PhoneNotifications>.Instance.ToString();

                // NoDataOption on the command line makes the tray item start without loading data.
                m_TrayItem = new NotificationTrayItem(emptyData);

                try
                {
                    // Show it to the user
                    _ = Screen.AllScreens.Any(); // make sure class is loaded
                    // Blocks in the Windows Forms message loop until the tray item ends it.
                    Application.Run(m_TrayItem);
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                    if (m_TrayItem != null)
                    {
                        // On a failure the tray item is told to exit before the error is shown.
                        m_TrayItem.Exit();
                    }

                    Message.Error(null, 72, ex, null, tr
                        ._("General fault. Error Message: {0}", ex.Unwrap().Message));
                }

                Logging.WriteInfo("- DMS.exe has finished -");
            }
        }

        /// <summary>
        /// Deletes this class's temp files, the checkout manager's temp files, and then each
        /// registered temp directory.
        /// </summary>
        internal static void CleanUpTempFiles()
        {
            // delete temporary files
            CleanUpTempFiles(TempFiles);
            // Each list is processed independently; a file that cannot be deleted is logged and
            // the rest are still tried.
            CleanUpTempFiles(CheckoutManager.TempFiles);

            foreach (var s in TempPaths)
            {
                try
                {
                    // Only top-level files are deleted first, so Directory.Delete with recursive
                    // false can succeed when no subfolders remain.
                    CleanUpTempFiles(Directory.GetFiles(s));
                    // A directory that still holds subfolders or undeleted files throws, and the
                    // catch leaves it in place.
                    Directory.Delete(s, false);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Clears the read-only flag and deletes each file; every failure is logged with a header
        /// naming the file, and the loop goes on.
        /// </summary>
        static void CleanUpTempFiles(IEnumerable<string> tempfiles)
        {
            // delete temporary files
            if (tempfiles != null)
            {
                foreach (var s in tempfiles)
                {
                    try
                    {
                        // File.Delete refuses read-only files, so the flag is cleared first;
                        // errors here are ignored and left to the delete below.
                        FileAttributes attributes = File.GetAttributes(s);
                        attributes &= ~FileAttributes.ReadOnly;
                        File.SetAttributes(s, attributes);
                    }
                    catch
                    {
                    }

                    // A null or blank entry is logged as Invalid file instead of with its path.
                    var logHeader = !string.IsNullOrWhiteSpace(s)
                        ? "File '" + s + "': "
                        : "Invalid file: ";

                    try
                    {
                        // Deleting a missing file does not throw, so files already removed pass
                        // silently.
                        File.Delete(s);
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        // The specific catches must come before IOException, since
                        // DirectoryNotFoundException, FileNotFoundException and
                        // PathTooLongException derive from it.
                        Logging.WriteError(logHeader + "Unauthorized Access while deleting", ex);
                    }
                    catch (NotSupportedException ex)
                    {
                        Logging.WriteError(logHeader + "Not supported", ex);
                    }
                    catch (PathTooLongException ex)
                    {
                        Logging.WriteError(logHeader + "Path too long", ex);
                    }
                    catch (ArgumentException ex)
                    {
                        // A null entry ends up here, since File.Delete(null) throws
                        // ArgumentNullException, an ArgumentException, and is logged as Invalid
                        // file: Invalid argument.
                        Logging.WriteError(logHeader + "Invalid argument", ex);
                    }
                    catch (DirectoryNotFoundException ex)
                    {
                        Logging.WriteError(logHeader + "Directory not found", ex);
                    }
                    catch (FileNotFoundException ex)
                    {
                        Logging.WriteError(logHeader + "File not found", ex);
                    }
                    catch (IOException ex)
                    {
                        Logging.WriteError(logHeader + "IO Error", ex);
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteError(logHeader + "Unhandled Error", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Runs as a plugin IPC host: publishes a remoting channel, a per-process mutex and a pipe
        /// endpoint for IIPCAppAccess, then runs a WPF application until it is shut down
        /// explicitly.
        /// </summary>
        private static void RunSmePluginIPCInstance()
        {
            Logging.WriteInfo("-Run as SMEPlugin IPC 1st Step-");

            IpcServerChannel m_remotingChannel = null;
            Mutex m_RemoteObjectMutex = null;
            ServiceHost m_baseServiceHost = null;

            // IPC Server
            try
            {
                #region SpawnIPCServer
                // Uses the same per-process naming as the normal start, so FindOtherSession in a
                // later start also finds this process.
                string sessId = AppMetaData.IpcChannelName + Process.GetCurrentProcess().Id;

                // Create the IPC server to accept commands from other DMSs
                // Step 1: Register a new channel type
                m_remotingChannel = CreateIpcServerChannel(AppMetaData.IpcChannelName, sessId);
                ChannelServices.RegisterChannel(m_remotingChannel, false);

                // Unlike the normal start there is no startup mutex around this block, so several
                // plugin hosts can publish at the same time.
                m_RemoteObjectMutex = new Mutex(true, sessId);

                // Create and add the service to the basic serviceHost
                string baseServiceAddress = IPCGlobals.PipeName_Interface2 + sessId;
                m_baseServiceHost = new ServiceHost(typeof(IPCAppAccess));
                var di = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);

                IPCGlobals.SetupBindingLimits(di, false);
                // Same address scheme as the normal start's main endpoint, but serving
                // IPCAppAccess under the IIPCAppAccess contract.
                m_baseServiceHost.AddServiceEndpoint(typeof(MelnoTec.DMS.App.Connect.AppAccess.IIPCAppAccess), di, baseServiceAddress + AppMetaData.IpcChannelName);
                m_baseServiceHost.Open();
                #endregion
            }
            catch (AbandonedMutexException)
            {
                // This is raised if the previous
                // DMS did not set the mutex free before finishing...
                // This is no problem since we acquired it now...
            }
            catch (Exception ex)
            {
                // The mutex timed out or there was another error
                // Ask the user to close the instance or kill the process manually.
                Message.Error(null, 56, ex, null, 
                        tr._("Unable to connect to end the previous DMS session. Error Message: {0}", ex.Unwrap().Message));

                Logging.WriteInfo("- Program end (Error 1) -");
                return;
            }

            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                // OnExplicitShutdown means app.Run returns only when the application is shut down
                // explicitly.
                var app = new App { ShutdownMode = ShutdownMode.OnExplicitShutdown };

                // Initialized before Run so the service is ready before the dispatcher loop
                // begins.
                IPCAppAccess.Initialize();
                app.Run();
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }

            Logging.WriteInfo("- DMS.exe has finished -");

            // Kept alive until app.Run has returned, so the mutex handle and endpoints live as
            // long as the host runs.
            GC.KeepAlive(m_RemoteObjectMutex);
            GC.KeepAlive(m_remotingChannel);
            GC.KeepAlive(m_baseServiceHost);
        }


        /// <summary>
        /// Builds an IPC server channel whose name and port name are given, limits connections to
        /// the current Windows account and restricts binary deserialization to Low type filtering.
        /// </summary>
        private static IpcServerChannel CreateIpcServerChannel(string name, string portName)
        {
            IDictionary properties = new Hashtable();
            properties["name"] = name;
            properties["portName"] = portName;
            using (var identity = WindowsIdentity.GetCurrent())
            {
                properties["authorizedGroup"] = identity.User.Translate(typeof(NTAccount)).Value;
            }

            // TypeFilterLevel.Low limits the types that incoming remoting calls may deserialize.
            var provider = new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Low };
            return new IpcServerChannel(properties, provider);
        }


        /// <summary>
        /// Logs every unhandled exception and shows it in an error dialog, except for the three
        /// expected types once Main has finished.
        /// </summary>
        static void App_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            var ex = e.ExceptionObject as Exception;
            if (ex != null)
            {
                Logging.WriteException(ex);

                // After Main has finished, these three types are only logged and shown in no
                // dialog, because the existing comment's case is expected then.
                if (m_exitThreaded)
                {
                    if (ex is InvalidOperationException
                        || ex is Win32Exception
                        || ex is TaskCanceledException)
                    {
                        // usually another instance has been started and tries to communicate with shutting down instance
                        return;
                    }
                }

                Message.Error(Singleton<WindowManager, WindowManager>.Instance.GetAppWindow(), 77,
                    ex, null, tr._("General fault. Error Message: {0}", ex.Unwrap().Message));
            }
            else
            {
                // Non-Exception objects get a separate error number and are shown through their
                // string form.
                Message.Error(Singleton<WindowManager, WindowManager>.Instance.GetAppWindow(), 78,
                    null, null, tr._("General fault. Error Message: {0}", e.ExceptionObject));
            }
        }


        /// <summary>
        /// Hands the command-line link or document to a running instance; returns 0 when there is
        /// nothing to hand over or no instance, 1 when handed over, 2 when sending failed.
        /// </summary>
        private static int TryToFindOtherInstance()
        {
            try
            {
                // We are only doing this when there are commandline arguments
                if (CommandLineHelper.NotDefined(LaunchOptions.UrlOption, LaunchOptions.OpenDocument) && !CommandLineHelper.HasWrappedValue(LaunchOptions.UrlOption))
                {
                    // A start without a link, document or wrapped link never hands over, even if
                    // another instance runs.
                    return 0;
                }

                // An instance is recognised by its per-process mutex, see FindOtherSession.
                var otherProc = FindOtherSession();
                if (otherProc == null)
                {
                    return 0;
                }


                // Same string as sessId in RunAsNormalStart, built from the other process's Id so
                // both ends agree on the address.
                var sessId = AppMetaData.IpcChannelName + otherProc.Id;
                string remotingObjectUrl;
                IIPCInterface dispatch;

                #region Use modern IPC pipes so we can support all cases
                try
                {
                    // Concatenation matches the first endpoint in RunAsNormalStart: pipe prefix +
                    // channel name + process Id + channel name.
                    var baseServiceAddress = IPCGlobals.PipeName_Interface2 + sessId + AppMetaData.IpcChannelName;
                    var binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                    IPCGlobals.SetupBindingLimits(binding, false);
                    ChannelFactory<IIPCMainService> modernDMS = new ChannelFactory<IIPCMainService>(
                        binding,
                        new EndpointAddress(baseServiceAddress));
                    var modernDispatch = modernDMS.CreateChannel();
                    // Asks for API version exactly 2; any result other than Ok falls through to
                    // the legacy remoting path.
                    var ppResult = modernDispatch.Initialize(new InitializeRequest() { MinAPIVersion = 2, MaxAPIVersion = 2 });
                    if (ppResult.Type == RequestResultType.Ok)
                    {
                        if (CommandLineHelper.IsDefined(LaunchOptions.UrlOption))
                        {
                            modernDispatch.GotoLink(new GotoLinkRequest() { Uri = CommandLineHelper.GetValue(LaunchOptions.UrlOption), Action = OpenType.Default });
                        }
                        else if (CommandLineHelper.IsDefined(LaunchOptions.OpenDocument))
                        {
                            // A document path is turned into a link by FilenameToPACLink, so both
                            // branches send GotoLink; the link option wins over the document, and
                            // the wrapped link is used last.
                            modernDispatch.GotoLink(new GotoLinkRequest() { Uri = MainActions.FilenameToPACLink(CommandLineHelper.GetValue(LaunchOptions.OpenDocument)), Action = OpenType.Default });
                        }
                        else
                        {
                            modernDispatch.GotoLink(new GotoLinkRequest() { Uri = CommandLineHelper.GetWrappedValue(LaunchOptions.UrlOption), Action = OpenType.Default });
                        }

                        // Returns 1 after the call; the running instance does the rest.
                        return 1;
                    }
                }
                catch (EndpointNotFoundException) { }
                catch (Exception ex) { Logging.WriteException(ex); }
                #endregion

                // Legacy IPC communication for backwards compatibility
                ChannelServices.RegisterChannel(new IpcClientChannel(), false);
                // Same address as the well-known service type registered in RunAsNormalStart: port
                // name sessId and object URI DMS_class.
                remotingObjectUrl = string.Format("ipc://{0}/DMS_class", sessId);
                // GetObject only creates a proxy; the other process is first contacted by the Link
                // call below.
                dispatch = (IIPCInterface)Activator.GetObject(typeof(IIPCInterface), remotingObjectUrl);
                if (CommandLineHelper.IsDefined(LaunchOptions.UrlOption))
                {
                    dispatch.Link(CommandLineHelper.GetValue(LaunchOptions.UrlOption));
                }
                else if (CommandLineHelper.IsDefined(LaunchOptions.OpenDocument))
                {
                    dispatch.Link(MainActions.FilenameToPACLink(CommandLineHelper.GetValue(LaunchOptions.OpenDocument)));
                }
                else
                {
                    dispatch.Link(CommandLineHelper.GetWrappedValue(LaunchOptions.UrlOption));
                }
                // Reached only when the legacy call did not throw; the order of link, document and
                // wrapped link matches the modern branch.
                return 1;
            }
            catch (Exception ex)
            {
                // Any failure in search or either transport gives 2, which makes RunAsNormalStart
                // ask whether to start another instance.
                Logging.WriteException(ex);
                // Something went wrong. Just run a new instance.
                return 2;
            }
        }


        /// <summary>
        /// Returns false only when the uninstall key points at this executable, its NoModify value
        /// is empty and the class id key with InprocServer32 exists; any failure counts as needing
        /// an update.
        /// </summary>
        public static bool NeedsUpdateRegistry()
        {
            try
            {
                var rootKey64Bit = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                // The executable path is converted to its network form, as UpdateProgId writes it,
                // so both sides compare alike.
                var uniPath = GetUniversalName(System.Windows.Forms.Application.ExecutablePath);

                RegistryKey reg = rootKey64Bit.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\");
                if (reg == null)
                {
                    return true;
                }

                // Compared ignoring case, e.g. a stored \\srv\share\app.exe matches
                // \\SRV\Share\APP.EXE.
                if (!reg.GetValue("AppFileName").ToString().Equals(uniPath, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }

                // UpdateProgId writes NoModify as an empty string, so any non-empty value counts
                // as foreign and triggers an update.
                if (!string.IsNullOrEmpty(reg.GetValue("NoModify").ToString()))
                {
                    return true;
                }

                // The class id key and its InprocServer32 subkey must both exist.
                reg = Registry.ClassesRoot.OpenSubKey(@"CLSID\{CF302663-C351-43c5-877B-CE08B142ADC4}");
                if (reg == null)
                {
                    return true;
                }

                reg = Registry.ClassesRoot.OpenSubKey(@"CLSID\{CF302663-C351-43c5-877B-CE08B142ADC4}\InprocServer32");
                if (reg == null)
                {
                    return true;
                }


                // Reading the default value throws when it is missing, which the catch turns into
                // true.
                _ = reg.GetValue(string.Empty).ToString();

                return false;
            }
            catch (Exception ex)
            {
                // Errors such as a missing value are logged and the method returns true.
                Logging.WriteException(ex);
            }
            return true;
        }

        /// <summary>
        /// Starts this executable again with the given argument; returns null when Start reports no
        /// new process.
        /// </summary>
        public static Process OpenDMSInstance(string arg)
        {
            Process newInstance = null;

            try
            {
                var startInfo = new ProcessStartInfo();
                // The network form of the path is used so the copy starts from the same location
                // as this process.
                startInfo.FileName = GetUniversalName(Application.ExecutablePath);
                startInfo.UseShellExecute = true;
                startInfo.Arguments = arg;

                // Create the new DMS instance
                newInstance = new Process { StartInfo = startInfo };
                // With UseShellExecute, Start returns false when no new process was created, which
                // is treated as an error.
                if (newInstance.Start() == false)
                {
                    Message.Error(null, 57, null, null, tr
                        ._("Unable to start another DMS instance is a subprocess."));
                    return null;
                }
            }
            catch (Exception ex)
            {
                Message.Error(null, 58, ex, null, tr
                    ._("Unable to start another DMS instance in a subprocess. Error Message: {0}",
                    ex.Unwrap().Message));
            }

            return newInstance;
        }


        /// <summary>
        /// Without admin rights and without runas, clears the per-user virtualized keys and runs an
        /// elevated copy that writes the registry, waiting for it; otherwise writes the registry in
        /// this process.
        /// </summary>
        internal static void SetupRegistryEntries(IParentWindow pwin, bool runas)
        {
            // check perms
            var user = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            // The role check reads the current token; a non-elevated token of an admin account
            // does not count as admin.
            var isAdmin = user.IsInRole(WindowsBuiltInRole.Administrator);


            // Not Admin - create new DMS instance in administrator mode
            if (isAdmin == false && runas == false)
            {
                try
                {
                    // Errors here are ignored so the elevated relaunch is still attempted.
                    ResetLocalSettings();
                }
                catch (Exception)
                {
                }

                try
                {
                    var startInfo = new ProcessStartInfo();
                    // The runas verb makes the shell ask for elevation; declining the prompt makes
                    // Start throw, which shows error 58.
                    startInfo.Verb = "runas";
                    startInfo.FileName = GetUniversalName(Application.ExecutablePath);
                    startInfo.UseShellExecute = true;
                    // The copy starts with the elevated setup option, so Main calls
                    // SetupRegistryEntries with runas true and exits after writing.
                    var cmdLine = LaunchOptions.SetupRegHightOption;
                    startInfo.Arguments = cmdLine;

                    // Create the new DMS instance and wait for it to finish
                    var newInstance = new Process { StartInfo = startInfo };
                    if (newInstance.Start() == false)
                    {
                        Message.Error(pwin, 57, null, null, tr
                            ._("Unable to start another DMS instance."));
                        return;
                    }

                    // Waits so the registry is written before this process continues its own
                    // startup.
                    newInstance.WaitForExit();
                }
                catch (Exception ex)
                {
                    Message.Error(pwin, 58, ex, null, tr
                        ._("Unable to start another DMS instance. Error Message: {0}",
                        ex.Unwrap().Message));
                }

                return;
            }

            // We are admin or already restarted with runas so update the registry
            try
            {
                // Also runs when runas is true without admin rights; write failures then appear as
                // error 59.
                UpdateProgId();
            }
            catch (Exception ex)
            {
                Message.Error(pwin, 59, ex, null, tr
                    ._("Unable to update registry. Error Message: {0}",
                    ex.Unwrap().Message));
            }
        }

        /// <summary>
        /// Determine if the application is installed with the setup utility
        /// </summary>
        public static bool InstalledWithSetup
        {
            get
            {
                // Computed on first access and cached in the nullable field for all later reads.
                if (!m_installedWithSetup.HasValue)
                {
                    m_installedWithSetup = CheckInstalledWithSetup();
                }
                return m_installedWithSetup.Value;

            }
        }

        /// <summary>
        /// True only when the uninstall key has both InstallPath and FileName set and FileName
        /// names the same file as the calling assembly; any error gives false.
        /// </summary>
        private static bool CheckInstalledWithSetup()
        {
            try
            {
                var rootKey64Bit = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                var uninstallKey = rootKey64Bit.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\");
                if (uninstallKey == null)
                {
                    return false;
                }

                // GetValue returns null for missing values, so ?. turns a missing value into null
                // and the check below returns false.
                var installPath = uninstallKey.GetValue("InstallPath")?.ToString();
                var fileName = uninstallKey.GetValue("FileName")?.ToString();
                if (string.IsNullOrEmpty(installPath) || string.IsNullOrEmpty(fileName))
                {
                    return false;
                }

                // CodeBase is a file URI; LocalPath turns it into a Windows path before both paths
                // are normalized.
                var exePath = new Uri(Assembly.GetCallingAssembly().CodeBase).LocalPath;
                var path1 = Path.GetFullPath(exePath);
                var path2 = Path.GetFullPath(fileName);
                // Full paths compared ignoring case, e.g. C:\App\.\x.exe and c:\app\X.EXE are
                // equal.
                return string.Equals(path1, path2, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                return false;
            }
        }

        /// <summary>
        /// Registers the URL protocols and the notification center in the registry
        /// </summary>
        private static void UpdateProgId()
        {
            // The path is quoted so a path with spaces stays one argument in the command strings
            // below.
            var progPath = "\"" + GetUniversalName(Application.ExecutablePath) + "\"";

            try
            {
                var classes = Registry.ClassesRoot;
                // CreateSubKey opens the key when it exists, so running this again overwrites the
                // same values.
                var hkcdApplication = classes.CreateSubKey(@"DMSurl\Application");
                hkcdApplication.SetValue(string.Empty, progPath);
                hkcdApplication.SetValue("TargetApplication", string.Empty);
                // %L is replaced by the shell with the long path or URL being opened, passed as
                // one quoted argument.
                hkcdApplication.CreateSubKey(@"shell\open\command").SetValue(string.Empty, progPath + " \"%L\"");
                hkcdApplication.CreateSubKey(@"shell\open\ddeexec").SetValue(string.Empty, progPath + " \"%L\"");

                var hkcdApplicationHttpsProto = classes.CreateSubKey(@"DmsSSLURL\Application");
                hkcdApplicationHttpsProto.SetValue(string.Empty, progPath);
                hkcdApplicationHttpsProto.SetValue("TargetApplication", string.Empty);
                hkcdApplicationHttpsProto.CreateSubKey(@"shell\open\command").SetValue(string.Empty, progPath + " \"%L\"");
                hkcdApplicationHttpsProto.CreateSubKey(@"shell\open\ddeexec").SetValue(string.Empty, progPath + " \"%L\"");


                // The 64-bit view is forced so 32- and 64-bit processes write to the same
                // uninstall key that NeedsUpdateRegistry and CheckInstalledWithSetup read.
                var rootKey64Bit = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                var uninstallKey = rootKey64Bit.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\");
                uninstallKey.SetValue(string.Empty, "MelveVoNotifyGui");
                uninstallKey.SetValue("NoModify", string.Empty);
                uninstallKey.SetValue("InstallPath", Process.GetCurrentProcess().ProcessName);
                // NeedsUpdateRegistry compares this value with the current executable, so a moved
                // executable triggers a new update.
                uninstallKey.SetValue("AppFileName", GetUniversalName(Application.ExecutablePath));

                // add dms: protocol
                var kcdUrl = classes.CreateSubKey("dms");
                kcdUrl.CreateSubKey(@"shell\open\command").SetValue(string.Empty, progPath + " \"%L\"");
                kcdUrl.CreateSubKey(@"shell\open\ddeexec").SetValue(string.Empty, progPath + " \"%L\"");

                // Associates the shortcut file extension with the same class as the protocol key
                // above.
                classes.CreateSubKey(@".dmsshortcut").SetValue(string.Empty, "dms");

                var explorerRunApp = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true);
                // Only an existing autostart entry is rewritten to the current path with the fixed
                // argument shown; none is added.
                if (explorerRunApp.GetValue(NotificationTrayItem.RegName) != null)
                {
                    explorerRunApp.SetValue(NotificationTrayItem.RegName, Application.ExecutablePath + " -notifyqxaq");
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Deletes two per-user VirtualStore subtrees, the per-user copies of machine registry keys
        /// kept by Windows registry virtualization; errors propagate to the caller, which ignores
        /// them.
        /// </summary>
        private static void ResetLocalSettings()
        {
            var classes = Registry.CurrentUser;
            try
            {

                // Both keys are looked up first, and each subtree is deleted only when it exists.
                const string l_DeleteSubPath = @"Software\Classes\VirtualStore\MACHINE\SOFTWARE\";

                var isPresent = classes.OpenSubKey(l_DeleteSubPath + "DMSurl");
                if (isPresent != null)
                {
                    classes.DeleteSubKeyTree(l_DeleteSubPath + "DMSurl");
                }

                var isPresent2 = classes.OpenSubKey(l_DeleteSubPath + "DalleDor");
                if (isPresent2 != null)
                {
                    classes.DeleteSubKeyTree(l_DeleteSubPath + "DalleDor");
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Turns a path on a mapped network drive into its UNC form and returns any other path
        /// unchanged.
        /// </summary>
        public static string GetUniversalName(string originalPath)
        {
            var stringbuilder = new StringBuilder(512);
            var size = stringbuilder.Capacity;

            // Handle drive names of a regular path
            if (originalPath.Length > 2
                && originalPath[1] == ':'
                && ((originalPath[0] >= 'a' && originalPath[0] <= 'z') || (originalPath[0] >= 'A' && originalPath[0] <= 'Z')))
            {

                // Only the drive part, e.g. Z:, is looked up; on a local drive the call fails and
                // the original path is returned.
                var networkResult = Win32.WNetGetConnection(originalPath.Substring(0, 2), stringbuilder, ref size);
                if (networkResult == Win32.NO_ERROR)
                {
                    var dInfo = new DirectoryInfo(originalPath);
                    // The part after the root, e.g. apps\x.exe for Z:\apps\x.exe.
                    var networkRelativePath = Path.GetFullPath(originalPath).Substring(Path.GetPathRoot(originalPath).Length);
                    // TrimEnd with an empty array trims white space; e.g. Z: mapped to
                    // \\server\share gives \\server\share\apps\x.exe.
                    return Path.Combine(stringbuilder.ToString().TrimEnd(Array.Empty<char>()), networkRelativePath);
                }
            }

            // UNC paths and paths without a drive letter come back as given.
            return originalPath;
        }

        /// <summary>
        /// Returns the first process with the same name that owns the per-process mutex of
        /// RunAsNormalStart; null when none does.
        /// </summary>
        public static Process FindOtherSession()
        {
            using (var currProc = Process.GetCurrentProcess())
            {
                // All processes with the same executable name, this one included.
                Process[] renlarelAppTask = Process.GetProcessesByName(currProc.ProcessName);
                foreach (Process proc in renlarelAppTask)
                {
                    Mutex proccessMutex = null;
                    try
                    {
                        // OpenExisting throws when the mutex does not exist, so processes without
                        // it are skipped.
                        proccessMutex = Mutex.OpenExisting(AppMetaData.IpcChannelName + proc.Id);
                    }
                    catch
                    {
                        continue;
                    }
                    // Only the existence of the mutex matters; the handle is closed at once.
                    proccessMutex.Close();
                    return proc;
                }
                return null;
            }
        }

        /// <summary>
        /// Restores the other instance's main window if it is minimized and brings it to the
        /// foreground; always returns true.
        /// </summary>
        public static bool ShowOtherInstance(Process otherproc)
        {
            // IsIconic tests whether the window is minimized; only then is it restored.
            if (Win32.IsIconic(otherproc.MainWindowHandle))
            {
                _ = Win32.ShowWindowAsync(otherproc.MainWindowHandle, Win32.SW_RESTORE);
            }

            _ = Win32.SetForegroundWindow(otherproc.MainWindowHandle);
            return true;
        }

        /// <summary>
        /// Extracts the documentation if is not already existent or differs in size.
        /// </summary>
        public static void ExtractDocumentation()
        {
            // Extract documentation into Program folder
            try
            {
                // Uses the same file name and folder that StartHomeView checks when setting
                // DocumentationLoaded.
                var docFilePath = Path.GetDirectoryName(Application.ExecutablePath) + @"\MelveVo Help.chm";
                var docFileContent = Helper.GetResourceFileAsByteArray("MelveVo_Help.chm", null);

                // Differenz ?
                if (!File.Exists(docFilePath) || new FileInfo(docFilePath).Length != docFileContent.Length)
                {
                    // Compares only size: e.g. a file of 1,000 bytes against a 1,200-byte resource
                    // is rewritten, while same size with other content is kept.
                    File.WriteAllBytes(docFilePath, docFileContent);
                }
            }
            catch (Exception e)
            {
                // Failures such as a read-only program folder are logged; the file is then missing
                // or old, and startup continues.
                Logging.WriteError("Error while extracting chm resources Header", e);
            }

        }
    }
}
