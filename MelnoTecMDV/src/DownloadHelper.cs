/*
 * Downloads an MSI update package to a temp file, checks its Authenticode signature, writes an
 * embedded installer executable beside it, and starts that executable against the package when the
 * application exits. The constructor reserves two unused temp names that share one random number.
 * DownloadAndPrepareUpdate must run before ProcessUpdate so that both files exist when StartMSI
 * fires. DownloadInternal blocks on an AutoResetEvent that the WebClient completion handler sets.
 * The progress handlers report through m_progress, which DownloadAndPrepareUpdate assigns before
 * the download starts.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.IO;
using System.ComponentModel;

using MelnoTec.Common;
using MelnoTec.SME.GUI.Progress;
using System.Threading.Tasks;
using System.Net;

namespace TorroNix
{
    class DownloadHelper
    {
        /// <summary>
        /// Temp path of the downloaded MSI package, which StartMSI passes after -i.
        /// </summary>
        private string fn;
        /// <summary>
        /// Temp path where the embedded installer.exe is written and later started.
        /// </summary>
        private string uninstall;
        private AutoResetEvent m_WaitEvent;
        private Exception m_DownloadException;
        private ParentWindowEx parent;
        private string runInstallerArgs;
        private IProgressStatus m_progress;

        public DownloadHelper(ParentWindowEx mainWnd, string updateParams)
        {
            runInstallerArgs = updateParams;
            parent = mainWnd;

            // Draws a random number up to 1000 times until both derived temp names are free. Files
            // left from earlier use are deleted first, and a delete that fails just leads to
            // another draw.
            int tries = 0;
            while (true)
            {
                tries++;
                // Random.Next excludes its upper bound, so draws run from 0 to 65534; a draw of
                // 517 gives condmsClient517.msi and undmsClient517.msi in the temp folder.
                string fname = string.Format("dmsClient{0}.msi", new Random().Next(0, ushort.MaxValue));
                fn = UtilityFunctions.PathFileCombine(Path.GetTempPath(), "con" + fname);
                // deliberately malformed to prevent file association issues
                uninstall = UtilityFunctions.PathFileCombine(Path.GetTempPath(), "un" + fname);
                try
                {
                    if (File.Exists(fn))
                        File.Delete(fn);
                    if (File.Exists(uninstall))
                        File.Delete(uninstall);
                }
                catch { }
                if (!File.Exists(fn) && !File.Exists(uninstall))
                    break;
                if (tries >= 1000)
                    break;
            }
            // Reached either with a free pair or after 1000 tries; only the second case can leave
            // a file in place, and construction then fails.
            if (File.Exists(fn) || File.Exists(uninstall))
            {
                throw new Exception(tr._("DownloadHelper.Ctor.tmpFileOpenFailed"));
            }
        }

        public void DownloadAndPrepareUpdate(IProgressParentWindow pwin, string download_uri)
        {
            // The signature is checked only after the download has fully completed, and the
            // installer is written only after that check passes; any exception goes to the caller.
            m_progress = pwin.Progress;
            DownloadInternal(new Uri(download_uri));
            CheckDownloadedInstaller();
            PrepareUninstaller();
            m_progress = null;
        }

        private void PrepareUninstaller()
        {
            try
            {
                // FileMode.Create truncates any existing file. Any failure while creating the file
                // or copying the resource is rethrown as a localized error carrying the original
                // exception.
                using (FileStream fs = new FileStream(uninstall, FileMode.Create))
                {
                    using (var stream = Helper.GetResourceFileAsStream("installer.exe"))
                    {
                        stream.CopyTo(fs);
                    }
                }
            }
            catch(Exception ex)
            {
                throw new Exception(tr._("DownloadHelper.PrepareUninstaller.Failed", ex));
            }
        }

        public async Task ProcessUpdate()
        {
            // Subscribes before asking the window manager to close, so StartMSI runs on exit. If
            // Close returns false, the handler is removed again so that a later exit does not
            // launch the installer.
            Singleton<WindowManager, WindowManager>.Instance.ApplicationExit += StartMSI;
            if (!await Singleton<WindowManager, WindowManager>.Instance.Close())
                Singleton<WindowManager, WindowManager>.Instance.ApplicationExit -= StartMSI;
        }

        void StartMSI(object sender, EventArgs e)
        {
            string assemblyFileName = Path.GetFullPath(System.Windows.Forms.Application.ExecutablePath);
            try
            {
                // Starts the extracted executable directly, without the shell and without a
                // window. A typical argument string is -i "<temp>\condmsClient517.msi" -s followed
                // by runInstallerArgs as given. Failures are shown with no owner window.
                Process process = new Process
                {
                    StartInfo =
                    {
                        FileName        = uninstall ,
                        Arguments       = "-i \"" + fn + "\" -s " + runInstallerArgs,
                        UseShellExecute = false,
                        CreateNoWindow  = true,
                        RedirectStandardOutput = false
                    }
                };
                if (!process.Start())
                    Message.ErrorBox(null, tr._("DownloadHelper.StartMSI.startFailed"));
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                Message.ErrorBox(null, tr._("DownloadHelper.StartMSI.startFailed"));
            }
        }

        void DownloadInternal(Uri uri)
        {
            var webClient = new WebClient();
            // The AutoResetEvent makes this call synchronous: WaitOne blocks the caller until
            // webClient_DownloadFileCompleted sets it, whether the download succeeded or failed.
            m_WaitEvent = new AutoResetEvent(false);
            webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(webClient_DownloadProgressChanged);
            webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(webClient_DownloadFileCompleted);
            webClient.DownloadFileAsync(uri, fn);
            m_WaitEvent.WaitOne();
            // A failure recorded by the completion handler is rethrown with the same message and
            // the original as inner exception.
            if (m_DownloadException != null)
                throw new Exception(m_DownloadException.Message, m_DownloadException);
        }

        private void CheckDownloadedInstaller()
        {
            // A package that fails the trust check stops the update before the installer
            // executable is extracted.
            if (!AuthenticodeTools.IsTrusted(fn))
                throw new Exception(tr._("DownloadHelper.CheckDownloadedInstaller.signingInvalid"));
        }

        void webClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Reports 100 percent even on error. The error must be stored before Set, because the
            // waiting thread reads it as soon as it wakes.
            m_progress?.Status(100, tr._("DownloadHelper.webClient_DownloadFileCompleted.downloadComplete"));
            m_DownloadException = e.Error;
            m_WaitEvent.Set();
        }

        void webClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            m_progress?.Status(e.ProgressPercentage, tr._("DownloadHelper.webClient_DownloadProgressChanged.downloadProgress"));
        }
    }
}
