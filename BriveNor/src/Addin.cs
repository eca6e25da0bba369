using MelnoTec.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading;
using System.Windows.Forms;
using NetOffice;
using NetOffice.OfficeApi;
using NetOffice.OfficeApi.Native;
using NetOffice.Tools;
using NetOffice.Tools.Native;
using Microsoft.Win32;

namespace BriveNor
{
    /// <summary>
    /// The COM visible counterpart of the Add-In.
    /// </summary>
    [Guid("D827DDA8-B3F0-11E2-8EB9-C2066188709B"), ProgId("BriveNor"), ComVisible(true)]
    public class Addin : IDTExtensibility2, IRibbonExtensibility
    {
        private static readonly string _progId = "BriveNor";
        private static readonly string _addinFriendlyName = "MelveVo Office AddIn";
        private static readonly string _addinDescription = "MelveVo Office AddIn";

        private ICOMObject _application;
        private String _hostApplicationName;

        #region Events

        /// <summary>
        /// Comes in effect off the host signaling the add-in after instanciation. The host application pass in itself for the first argument (named "Application").
        /// The second argument forwards the mode in which the add-in has been called: 1) by ordinary loading, 2) loading with a specific command line, 3) requesting by the user over own UI
        /// </summary>
        /// <param name="Application">The host application connected</param>
        /// <param name="ConnectMode">The mode in which the add-in has been called</param>
        /// <param name="AddInInst">An add-in specific object as an entry point. In wire specific scenarios you can pass additional object via the application host.</param>
        /// <param name="custom">
        /// A special argument, add-in specific. Set it in the registration if necessary.
        /// <para>If you are in a x64 system and registered the x64 version of the add-in then you find this parameter usually inside the <see cref="custom"/>[0] argument.</para>
        /// </param>
		public void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom)
        {
            try
            {
                // NetOffice wraps the raw COM host object, so the type tests below can pick the
                // matching host-specific add-in.
                _application = Core.Default.CreateObjectFromComProxy(null, Application, false);

                if (_application is NetOffice.ExcelApi.Application)
                {
                    _hostApplicationName = "Excel";
                    // The constructed object is not stored. It stays reachable only through
                    // AddInBase.Instance, which its base constructor sets.
                    new ExcelAddIn((NetOffice.ExcelApi.Application)_application);
                }
                else if (_application is NetOffice.WordApi.Application)
                {
                    _hostApplicationName = "Word";
                    new WordAddIn((NetOffice.WordApi.Application)_application);
                }
                else if (_application is NetOffice.PowerPointApi.Application)
                {
                    _hostApplicationName = "PowerPoint";
                    new PowerPointAddIn((NetOffice.PowerPointApi.Application)_application);
                }
                else if (_application is NetOffice.OutlookApi.Application)
                {
                    _hostApplicationName = "Outlook";
                    new OutlookAddIn((NetOffice.OutlookApi.Application)_application);
                }

                // Attach event from host plugin
                if (AddInBase.Instance != null)
                {
                    AddInBase.Instance.UpdateRibbon += (s, a) =>
                    {
                        // The host may raise an update before Ribbon_Load has delivered the ribbon
                        // object, so a null ribbon is skipped.
                        if (this.ribbon != null)
                        {
                            this.ribbon.Invalidate();
                        }
                    };
                }
            }
            catch (Exception exception)
            {
                // An error that happens before the host is recognised is swallowed without being
                // logged.
                if (_hostApplicationName != null)
                {
                    OfficeRegistry.LogErrorMessage(_hostApplicationName, _progId, "Error occured in OnConnection. ", exception);
                }
            }

        }

        /// <summary>
        /// Comes in effect off the host signaling the add-in after instance destruction. The host application pass an argument describing the reason for disconnection (user close, host shutdown, add-in removed).
        /// </summary>
        /// <param name="RemoveMode">An argument describing the reason for the add-in disconnection</param>
        /// <param name="custom">A special argument, add-in specific. Set it in the registration if necessary.</param>
        public void OnDisconnection(ext_DisconnectMode RemoveMode, ref Array custom)
        {
            Logging.WriteInfo("EXIT");

            try
            {
                if (_application != null)
                    _application.Dispose();
            }
            catch (Exception exception)
            {
                OfficeRegistry.LogErrorMessage(_hostApplicationName, _progId, "Error occured in OnDisconnection. ", exception);
            }
        }

        /// <summary>
        /// Comes in effect off the host signaling the add-in after the host finish loading of all add-ins. The host application has only notificity function in this case.
        /// </summary>
        /// <param name="custom">A special argument, add-in specific. Set it in the registration if necessary.</param>
        public void OnStartupComplete(ref Array custom)
        {  }

        /// <summary>
        /// Comes in effect off the host signaling the add-in after the host add-ins collection updated, usually a new add-in was added or removed, then host collection need to become updated. The host only updates the collection after OnAddInsUpdate message for better performance.
        /// </summary>
        /// <param name="custom">A special argument, add-in specific. Set it in the registration if necessary.</param>
        public void OnAddInsUpdate(ref Array custom)
        {  }

        /// <summary>
        /// Comes in effect off the host signaling the add-in before the host shutdown the application. The host application has only notificity function in this case.
        /// </summary>
        /// <param name="custom">A special argument, add-in specific. Set it in the registration if necessary.</param>
        public void OnBeginShutdown(ref Array custom)
        {
            if (AddInBase.Instance != null)
                AddInBase.Instance.Shutdown();
        }
        
        #endregion


        #region Register/Unregister

        /// <summary>
        /// Requirement method by COM interface [ComRegisterFunction]
        /// </summary>
        [ComRegisterFunction]
        public static void RegisterFunction(Type type)
        {
            try
            {
                Assembly assembly = Assembly.GetAssembly(typeof(Addin));
                RegistryKey key;

                // The CodeBase is written under both the versioned and the unversioned
                // InprocServer32 key, so the assembly can be found either way.
                key = Registry.ClassesRoot.CreateSubKey(@"CLSID\{" + type.GUID.ToString().ToUpper() + @"}\InprocServer32\1.0.0.0");
                key.SetValue("CodeBase", assembly.CodeBase);
                key.Close();

                key = Registry.ClassesRoot.CreateSubKey(@"CLSID\{" + type.GUID.ToString().ToUpper() + @"}\InprocServer32");
                key.SetValue("CodeBase", assembly.CodeBase);
                key.Close();

                key = Registry.ClassesRoot.CreateSubKey(@"Interface\{000C0601-0000-0000-C000-000000000046}");
                var value = key.GetValue("") as string;
                // An existing default value is kept. The key is only written when it has no
                // default value.
                if (value == null)
                    key.SetValue("", "Office .NET Framework Lockback Bypass Key");
                key.Close();

                Registry.ClassesRoot.CreateSubKey(@"CLSID\{" + type.GUID.ToString().ToUpper() + @"}\Programmable");

                // Each host gets its own add-in key under the same ProgId, so one registration
                // serves all four hosts.
                OfficeRegistry.CreateAddinKey("Excel", _progId, _addinFriendlyName, _addinDescription);
                OfficeRegistry.CreateAddinKey("Word", _progId, _addinFriendlyName, _addinDescription);
                OfficeRegistry.CreateAddinKey("PowerPoint", _progId, _addinFriendlyName, _addinDescription);
                OfficeRegistry.CreateAddinKey("Outlook", _progId, _addinFriendlyName, _addinDescription);
            }
            catch (Exception unknown)
            {
                MessageBox.Show(string.Format("An error occured.{0}{0}{1}", Environment.NewLine, unknown.Message), _progId, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Requirement method by COM interface [ComUnregisterFunction]
        /// </summary>
        [ComUnregisterFunction]
        public static void UnregisterFunction(Type type)
        {
            try
            {
                // Passing false means a key that is already missing does not raise an error during
                // unregistration.
                Registry.ClassesRoot.DeleteSubKey(@"CLSID\{" + type.GUID.ToString().ToUpper() + @"}\Programmable", false);

                OfficeRegistry.DeleteAddinKey(OfficeRegistry.Excel + _progId);
                OfficeRegistry.DeleteAddinKey(OfficeRegistry.Word + _progId);
                OfficeRegistry.DeleteAddinKey(OfficeRegistry.PowerPoint + _progId);
                OfficeRegistry.DeleteAddinKey(OfficeRegistry.Outlook + _progId);
            }
            catch (Exception unknown)
            {
                MessageBox.Show(string.Format("An error occured.{0}{0}{1}", Environment.NewLine, unknown.Message), _progId, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }
        #endregion

		/// <summary>
		/// Read resource text file from "Resources" folder
		/// </summary>
		/// <param name="fileName">Filename inside resouces folder</param>
		/// <returns>Textual information</returns>
        private static string ReadTextFileFromRessource(String fileName)
        {
            var assembly = typeof(Addin).Assembly;

            Stream stream = assembly.GetManifestResourceStream(assembly.GetName().Name + "." + fileName);
            if (stream == null)
                throw new IOException("Error accessing resource Stream.");

            // The StreamReader constructor never returns null, so the null check that follows can
            // never be true.
            var reader = new StreamReader(stream);
            if (reader == null)
                throw new IOException("Error accessing resource File.");

            string text = reader.ReadToEnd();
            stream.Close();
            reader.Close();

            return text;
        }

        public string GetCustomUI(string ribbonID)
        {
            // Unlike the other callbacks, this one is not wrapped in try/catch. An exception, or a
            // null Instance, goes straight back to the host.
            return AddInBase.Instance.GetCustomUI(ribbonID);
        }

        NetOffice.OfficeApi.Native.IRibbonUI ribbon;

        public void Ribbon_Load(NetOffice.OfficeApi.Native.IRibbonUI ribbonUI)
        {
            this.ribbon = ribbonUI;
        }

        public System.Drawing.Bitmap GetImage(IRibbonControl control)
        {
            try
            {
                return AddInBase.Instance.RibbonGetImage(control);
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
            }

            return null;
        }

        public bool GetEnabled(IRibbonControl control)
        {
            try
            {
                return AddInBase.Instance.RibbonIsEnabled(control);
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
            }

            return false;
        }

        public bool GetVisible(IRibbonControl control)
        {
            try
            {
                return AddInBase.Instance.RibbonIsVisible(control);
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
            }

            return false;
        }

        public void OnAction(IRibbonControl control)
        {
            try
            {
                AddInBase.Instance.RibbonOnAction(control);
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
            }

            // The ribbon is invalidated even when the action threw, so enabled states and labels
            // are always queried again.
            ribbon.Invalidate();
        }

        public String GetContent(IRibbonControl control)
        {
            try
            {
                return AddInBase.Instance.RibbonGetContent(control);
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
            }

            return null;
        }

        public String GetLabel(IRibbonControl control)
        {
            try
            {
                return AddInBase.Instance.RibbonGetLabel(control);
            }
            catch(Exception e)
            {
                Logging.WriteException(e);
            }

            return null;
        }

        public String GetDescription(IRibbonControl control)
        {
            try
            {
                return AddInBase.Instance.RibbonGetDescription(control);
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
            }

            return null;
        }

        /// <summary>
        /// Handles the backstage show event.
        /// </summary>
        /// <param name="contextObject">The context object.</param>
        public void Backstage_Show(object contextObject)
        {
            try
            {
                AddInBase.Instance.BackstageShow();
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
            }
        }

        internal static string GetResourceText(String resourceName)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            string[] names = asm.GetManifestResourceNames();

            for (int i = 0; i < names.Length; ++i)
            {
                // Resource names are matched case-insensitively, and the whole manifest name must
                // match, namespace prefix included.
                if (String.Compare(resourceName, names[i], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    using (StreamReader sr = new StreamReader(asm.GetManifestResourceStream(names[i])))
                    {
                        if (sr != null)
                            return sr.ReadToEnd();
                    }
                }
            }

            return null;
        }
    }

    public abstract class AddInBase
    {
        public event EventHandler UpdateRibbon;

        IntPtr m_hinstance = IntPtr.Zero;

        protected AddInBase()
        {
            // These calls affect the whole Windows Forms application.
            // SetCompatibleTextRenderingDefault throws once any window has been created in the
            // process, so its failure is ignored.
            Application.EnableVisualStyles();
            try
            {
                Application.SetCompatibleTextRenderingDefault(false);
            }
            catch (Exception) { }

            try
            {
                m_listener = new AppTraceListener("MelveVo");
                m_listener.LogPath = MelnoTec.DMS.Globals.ConfigFilePath;
                m_listener.UserLogfile = false;
                Logging.Listeners.Add(m_listener);
            }
            catch (Exception) { }

            // In the format string, {2} is the subclass name and {1} is the version, so the
            // argument order does not match the placeholder order.
            Logging.WriteInfo("START: {0} ({2}) Version: {1}", Application.ProductName, Application.ProductVersion, GetType().Name);

            // The most recently constructed subclass becomes the single instance that every ribbon
            // callback in Addin forwards to.
            Instance = this;

            tr.Instance = TranslationInstance.Instance;
        }

        public static void Fini()
        {
            // Fini assumes Instance is not null. Calling it twice throws a NullReferenceException.
            if (Instance.m_listener != null)
            {
                Logging.Listeners.Remove(Instance.m_listener);
            }

            Instance = null;
        }

        public static AddInBase Instance { get; private set; }

        public abstract string GetCustomUI(string ribbonID);

        protected void OnUpdateRibbon()
        {
            var handler = UpdateRibbon;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        public virtual void Shutdown() { }

        #region IRibbonExtensibility

        public virtual System.Drawing.Bitmap RibbonGetImage(IRibbonControl control)
        {
            return null;
        }

        public virtual bool RibbonIsEnabled(IRibbonControl control)
        {
            return false;
        }

        public virtual bool RibbonIsVisible(IRibbonControl control)
        {
            return true;
        }

        public virtual void RibbonOnAction(IRibbonControl control)
        {

        }

        public virtual string RibbonGetContent(IRibbonControl control)
        {
            return null;
        }

        public virtual string RibbonGetLabel(IRibbonControl control)
        {
            return null;
        }

        public virtual string RibbonGetDescription(IRibbonControl control)
        {
            return null;
        }

        #endregion

        #region IRibbonBackstage

        public virtual void BackstageShow()
        {
        }

        #endregion

        #region MelveVo COM

        [DllImport("user32.dll", SetLastError = true)]
        protected static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        public static bool HasValidMelveVoConfig
        {
            get
            {
                try
                {
                    // The 64-bit registry view is read explicitly, so a 32-bit Office host sees
                    // the same key as a 64-bit one.
                    var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"SOFTWARE\PelvoNo Dokument Management GmbH\MelveVo");
                    // Path must name an existing file, not just be set. If a value is missing,
                    // GetValue returns null and ToString throws, which the catch turns into false.
                    if (key == null
                        || string.IsNullOrEmpty(key.GetValue("ProcessName").ToString())
                        || string.IsNullOrEmpty(key.GetValue("Path").ToString())
                        || !File.Exists(key.GetValue("Path").ToString())
                        )
                        return false;
                }
                catch (Exception e)
                {
                    Logging.WriteException(e);
                    return false;
                }

                return true;
            }
        }

        public static string MelveVoProcessName
        {
            get
            {
                try
                {
                    var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"SOFTWARE\PelvoNo Dokument Management GmbH\MelveVo");
                    // As above, a missing value makes ToString throw, and the catch returns null
                    // after logging the exception.
                    if (key == null || string.IsNullOrEmpty(key.GetValue("ProcessName").ToString()))
                        return null;

                    return key.GetValue("ProcessName").ToString();
                }
                catch (Exception e)
                {
                    Logging.WriteException(e);
                    return null;
                }
            }
        }

        public static string MelveVoExePath
        {
            get
            {
                try
                {
                    var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"SOFTWARE\PelvoNo Dokument Management GmbH\MelveVo");
                    if (key == null || string.IsNullOrEmpty(key.GetValue("Path").ToString()))
                        return null;

                    return key.GetValue("Path").ToString();
                }
                catch (Exception e)
                {
                    Logging.WriteException(e);
                    return null;
                }
            }
        }

        /// <summary>
        /// Looks for an existing MelveVo process in the same session. 
        /// </summary>
        internal static SMEConnection FindDMSSession()
        {
            using (var proc = Process.GetCurrentProcess())
            {
                // Process names are given without the .exe extension. If MelveVoProcessName
                // returns null, GetProcessesByName throws here, so callers rely on
                // HasValidMelveVoConfig having been checked first.
                foreach (var dms in Process.GetProcessesByName(MelveVoProcessName))
                {
                    // Only an instance in the caller's Windows session is accepted, so instances
                    // from other logged-in users on the same machine are skipped.
                    if (proc.SessionId != dms.SessionId)
                        continue;  // compare apples to apples

                    // The application is expected to create a named mutex carrying its process id.
                    // A process without it is treated as not ready for IPC, for example one still
                    // starting up.
                    var semaphoreName = "com.melnotec.melvevo-ipc-" + dms.Id;

                    Mutex mtx;
                    try
                    {
                        mtx = Mutex.OpenExisting(semaphoreName);
                    }
                    catch
                    {
                        continue;
                    }
                    // The handle is only used to prove the mutex exists. It is closed at once, and
                    // the mutex is never waited on or owned.
                    mtx.Close();    // don't take ownership

                    // try to connect to the remote process
                    try
                    {
                        var conn = new SMEConnection(dms.Id);
                        if (conn.Initialize())
                            return conn;

                        Logging.WriteError("Office AddIn: Unable to initialize DMS connection.");
                    }
                    catch (Exception e)
                    {
                        Logging.WriteError("Office AddIn: Unable to initialize DMS connection.", e.Unwrap());
                    }

                    // The search stops at the first process in this session that has the mutex,
                    // even if initializing the connection failed. Any further matching processes
                    // are not tried.
                    return null;
                }
            }

            return null;
        }

        public static string AddInVersion
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
                if (attributes.Length == 0)
                    return "0.0.0.0";

                return ((AssemblyFileVersionAttribute)attributes[0]).Version;
            }
        }

        static SMEConnection StartDMSSession(IntPtr parentWnd)
        {
            Logging.WriteInfo("Office AddIn: Starting new MelveVo session.");

            // find the binary and start it.
            var exe = MelveVoExePath;

            var dmsVer = new CKVersion(FileVersionInfo.GetVersionInfo(exe).ProductVersion);
            var addInVer = new CKVersion(AddInVersion);

            // Only an application older than the add-in is refused. A newer application is
            // accepted without further checks.
            if (new CKVersion(addInVer.Major, addInVer.Minor, addInVer.Patch, 0).IsHigher(dmsVer))
            {
                Logging.WriteInfo("Office AddIn: Incompatible version {0} of MelveVo found.", dmsVer.ToString(0));

                System.Windows.Forms.MessageBox.Show(tr._("Die installierte Version ({0}) von MelveVo ist nicht kompatibel zu dieser Version des MelveVo Office Plugins. Bitte laden Sie die aktuelle Version von MelveVo von http://www.dms-vendor.example herunter.", dmsVer.ToString(0)), tr._("MelveVo"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);

                return null;
            }

            var info = new ProcessStartInfo(exe);
            info.UseShellExecute = true;
            info.WorkingDirectory = System.IO.Path.GetDirectoryName(exe);


            // Start MelveVo in its own task to avoid blocking the supsension counter for DMS. Otherwise,
            // no response would arrive via IPC thread. [PROCESS]
            Func<SMEConnection> cbStart = () =>
            {
                Logging.WriteInfo("Office AddIn: Starting MelveVo ('" + exe + "')...");
                try
                {
                    using (var proc = new Process())
                    {
                        proc.StartInfo = info;
                        proc.Start();

                        // The deadline is checked only after a poll and a 200 ms sleep, so the
                        // wait can run slightly past 30 seconds. If the started process exits
                        // first, the loop ends silently and no message box is shown.
                        var start = DateTime.Now;
                        // HasExited becomes true if the executable hands off to another process
                        // and exits. The loop then ends without connecting, even if that other
                        // instance comes up later.
                        while (!proc.HasExited)
                        {
                            // try to find the server session once in a while
                            var conn = FindDMSSession();
                            if (conn != null)
                                return conn;

                            System.Threading.Thread.Sleep(200);

                            // cancel if this somehow take to long
                            if ((DateTime.Now - start).TotalSeconds > 30)
                            {
                                Logging.WriteError("Office AddIn: DMS connection retries exceeded.");
                                System.Windows.Forms.MessageBox.Show(tr._("Es konnte keine Verbindung zu MelveVo hergestellt werden."), tr._("MelveVo"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                                break;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Logging.WriteError("Office AddIn: Unable to start MelveVo.", e.Unwrap());
                }

                // A null result covers every failure: timeout, early exit, or an exception on
                // start. Callers only see a null connection.
                return default(SMEConnection);
            };

            // create the window template for the progress dialog
            NativeWindow win = null;
            // A parent handle of zero leaves win null, and the dialog is then run without an owner
            // window.
            if (parentWnd != IntPtr.Zero)
            {
                win = new NativeWindow();
                // The handle is only borrowed so the dialog can be owned by the host window. The
                // finally block releases it without destroying it, because the host window still
                // owns it.
                win.AssignHandle(parentWnd);
            }

            try
            {
                // busy dialog
                using (var progress = new MelveVoProgress(tr._("Starte MelveVo...")))
                {
                    return progress.RunJob(win, 0, cbStart) as SMEConnection;
                }
            }
            finally
            {
                if (win != null)
                    win.ReleaseHandle();
            }
        }

        /// <summary>
        /// This returns null after showing a message box if the registry configuration is invalid.
        /// Otherwise it reuses an existing instance before starting a new one.
        /// </summary>
        internal static SMEConnection FindOrStartMelveVo(IntPtr parentWnd)
        {
            Logging.WriteInfo("Office AddIn: Connecting to MelveVo instance...");

            // don't bother if we don't have a valid DMS installation.
            if (!HasValidMelveVoConfig)
            {
                Logging.WriteError("Office AddIn: MelveVo installation not found.");
                System.Windows.Forms.MessageBox.Show(tr._("Keine oder ungültige MelveVo Einträge in der Registrierungsdatenbank. Der Vorgang wird abgebrochen!"), tr._("MelveVo"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                return null;
            }

            // if MelveVo is already running in the same Windows session, connect to it instead
            var conn = FindDMSSession();
            if (conn != null)
                return conn;

            return StartDMSSession(parentWnd);
        }

        const int NumLogFiles = 10;
        AppTraceListener m_listener;

        #endregion
    }
}
