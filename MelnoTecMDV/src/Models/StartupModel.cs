/*
 * Drives a startup dialog that shows text loaded from "Resources/patches.txt" and tracks whether
 * the user accepted it. Accepting only changes the button label. Commands open the text in an
 * external application, print it with the shell "print" verb, copy the selection to the clipboard,
 * or close the window. Opening and printing share one path: write EULA to a new temporary .rtf
 * file, record it in Program.TempFiles, then start the process on a thread-pool thread.
 */
using TorroNix.Mail;
using TorroNix.Views;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Models;
using MelnoTec.DMS;
using MelnoTec.DMS.ClientPlugin.API;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.ModuleInjection;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using tr = MelnoTec.Common.tr;

namespace TorroNix.Models
{
    class StartupModel : ViewModelBase
    {
        IParentWindow m_ParentWindow;


        /// <summary>
        /// Starts unaccepted, and the text is loaded once at construction.
        /// </summary>
        internal StartupModel(IParentWindow parentWindow)
        {
            this.m_ParentWindow = parentWindow;
            this.Accepted = false;
            this.EULA = Helper.GetContentOfResourceFile("Resources/patches.txt", true);
        }

        public IHelperService HelperService => this.GetService<IHelperService>();


        public string EULA
        {
            get => GetValue<string>();
            set => SetValue<string>(value);
        }

        public string SelectedText
        {
            get => GetValue<string>();
            set => SetValue<string>(value);
        }

        /// <summary>
        /// ButtonText is computed from Accepted, so each change also raises ButtonText's change
        /// notification.
        /// </summary>
        public bool Accepted
        {
            get => GetValue<bool>();
            set
            {
                SetValue<bool>(value);
                RaisePropertyChanged("ButtonText");
            }
        }

        public string ButtonText
        {
            get
            {
                if (!this.Accepted)
                    return tr._("&Quit Setup");
                else
                    return tr._("&Go");
            }
        }

        [Command]
        public void OpenExternal()
        {
            string filename;
            // Next excludes its upper bound, so the suffix ranges from 0000 to fffe; for example,
            // 300 gives "~_light_012c.rtf". Names are drawn again until none exists in the temp
            // folder.
            do
            {
                filename = @"~_light_" + string.Format("{0:x4}", new Random().Next(0, UInt16.MaxValue)) + ".rtf";
            } while (File.Exists(Path.GetTempPath() + filename));
            var path = Path.GetTempPath() + filename;

            System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo(path);
            info.UseShellExecute = true;

            try
            {
                // FileMode.Create overwrites any file created after the existence check. With
                // Encoding.UTF8 the writer puts a byte order mark first.
                using (var fOut = new FileStream(path, FileMode.Create))
                using (var sw = new StreamWriter(fOut, Encoding.UTF8))
                {
                    sw.Write(this.EULA);
                }
            }
            catch (System.Exception ex)
            {
                // On a write failure the error is shown and the method returns before the path is
                // recorded or opened.
                Message.Error(m_ParentWindow, 79, ex, null, tr._("Working with the file \"{0}\" failed.\n{1}", filename, ex.Unwrap().Message));
                return;
            }

            // The path is recorded once in Program.TempFiles.
            if (!Program.TempFiles.Contains(path))
                Program.TempFiles.Add(path);

            // The process starts off the calling thread. Start errors are reported from the worker
            // thread.
            ThreadPool.QueueUserWorkItem(new WaitCallback((a) =>
                                            {
                                                System.Diagnostics.Process process = new System.Diagnostics.Process();
                                                try
                                                {
                                                    process.StartInfo = info;
                                                    process.Start();
                                                }
                                                catch (Exception ex)
                                                {
                                                    Message.Error(m_ParentWindow, 20, ex, null, tr._("Starting the application for the file \"{0}\" failed.\n{1}", filename, ex.Unwrap().Message));
                                                }
                                            }));

        }
        public bool CanOpenExternal()
        {
            return true;
        }

        [Command]
        public void Copy()
        {
            // Both Text and UnicodeText receive the selection. The true argument keeps the data on
            // the clipboard after the application exits.
            string selectedText = this.SelectedText;

            DataObject dobjData = new DataObject();

            dobjData.SetData(DataFormats.Text, selectedText);
            dobjData.SetData(DataFormats.UnicodeText, selectedText);

            Clipboard.SetDataObject(dobjData, true);
        }
        public bool CanCopy()
        {
            return !string.IsNullOrEmpty(this.SelectedText);
        }


        [Command]
        public void Print()
        {
            string filename;
            do
            {
                filename = @"~_light_" + string.Format("{0:x4}", new Random().Next(0, UInt16.MaxValue)) + ".rtf";
            } while (File.Exists(Path.GetTempPath() + filename));
            var path = Path.GetTempPath() + filename;

            // The print verb is looked up for the temp path before anything is written. Without it
            // an error is shown and no file is created.
            var verbs = ShellExecuteVerbs.GetVerbsForFile(path);
            if (!verbs.Contains("print"))
            {
                Message.ErrorBox(m_ParentWindow, tr._("Für den Dateityp \"{0}\" ist die Funktion Drucken nicht verfügbar", filename));
                return;
            }

            ProcessStartInfo info = new ProcessStartInfo(path);
            info.UseShellExecute = true;
            // With this verb the shell asks the registered application to print the file rather
            // than open it.
            info.Verb = "print";

            try
            {
                using (var fOut = new FileStream(path, FileMode.Create))
                using (var sw = new StreamWriter(fOut, Encoding.UTF8))
                {
                    sw.Write(this.EULA);
                }
            }
            catch (System.Exception ex)
            {
                Message.Error(m_ParentWindow, 79, ex, null, tr._("Working with the file \"{0}\" failed.\n{1}", filename, ex.Unwrap().Message));
                return;
            }

            if (!Program.TempFiles.Contains(path))
                Program.TempFiles.Add(path);

            ThreadPool.QueueUserWorkItem(new WaitCallback((a) =>
            {
                Process process = new Process();
                try
                {
                    process.StartInfo = info;
                    process.Start();
                }
                catch (Exception ex)
                {
                    Message.Error(m_ParentWindow, 20, ex, null, tr._("Starten der Datei \"{0}\" ist fehlgeschlagen.\n{1}", filename, ex.Unwrap().Message));
                }

            }));
        }
        public bool CanPrint()
        {
            // A fixed "~.rtf" name is enough to decide whether Print is enabled, so no temporary
            // file is needed.
            var verbs = ShellExecuteVerbs.GetVerbsForFile("~.rtf");
            return verbs.Contains("print");
        }

        [Command]
        public void Close()
        {
            // Closes only when an IHelperService is available.
            this.HelperService?.CloseWindow();
        }

        public bool CanClose()
        {
            return true;
        }


    }
}
