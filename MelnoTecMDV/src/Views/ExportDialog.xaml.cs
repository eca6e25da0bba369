/*
 * Shows a window where the user picks a target folder and an export mode, then runs a
 * DirectoryExport or RepositoryExport on a thread-pool thread. The export reports back through
 * this window's IProgressReceiver members, and each of these hands its UI work to the dispatcher
 * through CheckDispatcher. The fields m_Running and m_Cancel are shared between the UI and the
 * worker; Start sets m_Running, and ExportFinished clears both flags on the UI thread. While an
 * export runs, the Start command is disabled, the close button becomes a cancel request and the
 * window refuses to close.
 */
using System;
using System.ComponentModel;
using System.Windows;
using MelnoTec.DMS.Connection;
using System.Threading;
using MelnoTec.Common;
using System.IO;
using System.Windows.Controls;
using DevExpress.Mvvm;
using MelnoTec.DMS.Connection.Types;

namespace TorroNix.Views
{
    /// <summary>
    /// Interaction logic for ExportDialog.xaml
    /// </summary>
    public partial class ExportDialog : DevExpress.Xpf.Core.ThemedWindow, IProgressReceiver, IExportHandler, INotifyPropertyChanged
    {
        /// <summary>
        /// True from the moment an export is queued until ExportFinished; CanStart,
        /// buttonCancel_Click and Window_Closing all check it.
        /// </summary>
        private bool m_Running;
        /// <summary>
        /// Set by a cancel request while running and exposed through Cancel; CanCancel disables the
        /// command once it is set, and ExportFinished clears it.
        /// </summary>
        private bool m_Cancel;
        private string m_CancelCaption = string.Empty;
        /// <summary>
        /// When true, InitControls forces directory export and disables the radioButtonDMSXExport
        /// option.
        /// </summary>
        private bool m_DirectoryOnly;
        private DMSConnection m_Connection;
        /// <summary>
        /// Folder path within the connection; "/" stands for the connection root (see
        /// GetFullDirectoryName).
        /// </summary>
        private string m_Root;

        /// <summary>
        /// Runs once, before the first dialog is built, so an empty ExportPath setting becomes the
        /// user's Personal folder and every dialog starts with a target.
        /// </summary>
        static ExportDialog()
        {
            if (string.IsNullOrEmpty(Properties.Settings.Default.ExportPath))
                Properties.Settings.Default.ExportPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }

        public ExportDialog(DMSConnection connection, string root, bool directoryOnly)
        {
            this.m_Connection = connection;
            m_Root = root;
            m_DirectoryOnly = directoryOnly;

            // InitializeComponent must come first because InitControls and the command predicates
            // use named controls; DataContext = this lets the XAML bind to this window's
            // properties.
            InitializeComponent();
            DataContext = this;
            CancelCaption = tr._("Close");
            // Writes the backing field, not the property, because the setter calls
            // StartCommand.RaiseCanExecuteChanged and StartCommand is still null here.
            m_TargetDirectory = Properties.Settings.Default.ExportPath;

            StartCommand = new DelegateCommand(buttonOk_Click, CanStart);
            CancelCommand = new DelegateCommand(buttonCancel_Click, CanCancel);
            SelectTargetDirectoryCommand = new DelegateCommand(SelectTargetFolder, CanSelectTargetFolder);
            InitControls();
        }

        public int ButtonHeight => 25;

        public string SourceDirectory { get; set; }

        private string m_TargetDirectory;

        public string TargetDirectory
        {
            get => m_TargetDirectory;

            // Acts only on a real (case-sensitive) change: it notifies the bindings, re-evaluates
            // CanStart, since an empty path disables Start, and stores the path in the ExportPath
            // setting.
            set
            {
                if (string.Compare(m_TargetDirectory, value) != 0)
                {
                    m_TargetDirectory = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("TargetDirectory"));
                    StartCommand.RaiseCanExecuteChanged();
                    Properties.Settings.Default.ExportPath = value;
                }
            }
        }

        public DelegateCommand StartCommand { get; private set; }
        public DelegateCommand CancelCommand { get; private set; }
        public DelegateCommand SelectTargetDirectoryCommand { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public string CancelCaption
        {
            get => m_CancelCaption;

            // Switches between the translated "Close" when idle and "Cancel" while an export runs.
            private set
            {
                if (string.Compare(m_CancelCaption, value) != 0)
                {
                    m_CancelCaption = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CancelCaption"));
                }
            }
        }

        private void SelectTargetFolder()
        {
            using (System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog())
            {
                fbd.ShowNewFolderButton = true;
                fbd.Description = tr._("Select Export Target Directory");
                fbd.SelectedPath = TargetDirectory;
                // Only an OK result changes TargetDirectory, and it goes through the setter so the
                // setting and the Start state follow.
                if (fbd.ShowDialog(GetParentWindow()) == System.Windows.Forms.DialogResult.OK)
                {
                    TargetDirectory = fbd.SelectedPath;
                }
            }
        }
        private bool CanSelectTargetFolder()
        {
            return true;
        }
        private bool CanStart()
        {
            // Start needs a non-empty target, no export in progress and an enabled input grid.
            return !string.IsNullOrEmpty(TargetDirectory) && !m_Running && inputGrid.IsEnabled;
        }
        private bool CanCancel()
        {
            return !m_Cancel;
        }

        private void buttonOk_Click()
        {
            try
            {
                if (!Directory.Exists(TargetDirectory))
                {
                    Directory.CreateDirectory(TargetDirectory);
                    return;
                }

                ExportBase export = null;

                if (radioButtonDirectoryExport.IsChecked == true)
                {
                    // Mode choice, e.g. directory export with "latest" chosen and metadata checked
                    // gives ExportLatestIncludingHistory; "latest" without metadata gives
                    // ExportLatest; otherwise ExportAll.
                    DirectoryExportMode exportMode = DirectoryExportMode.ExportAll;

                    if (radioButtonDirExportLatest.IsChecked == true)
                    {
                        if (checkBoxMetaData.IsChecked == true)
                            exportMode = DirectoryExportMode.ExportLatestIncludingHistory;
                        else
                            exportMode = DirectoryExportMode.ExportLatest;
                    }

                    export = new DirectoryExport(this, m_Connection, m_Root, TargetDirectory, exportMode, false);
                }
                else
                {
                    // A null radio state counts as false, so the flag is true only when
                    // radioButtonDMSXExportLatest is checked.
                    export = new RepositoryExport(this, m_Connection, m_Root, TargetDirectory, string.Empty, radioButtonDMSXExportLatest.IsChecked.GetValueOrDefault(false));
                }

                if (export != null)
                {
                    // The UI is locked and m_Running set before the work is queued, so a second
                    // Start cannot slip in; RaiseCanExecuteChanged greys out the Start button at
                    // once.
                    inputGrid.IsEnabled = false;
                    CancelCaption = tr._("Cancel");
                    buttonCancel.Focus();
                    m_Running = true;

                    StartCommand.RaiseCanExecuteChanged();
                    AddMessage(tr._("starting export..."));

                    // The export runs off the UI thread so the window stays responsive; from here
                    // on, UI changes arrive through CheckDispatcher.
                    ThreadPool.QueueUserWorkItem(state => DoExport(export));
                }
            }
            catch (Exception ex)
            {
                // Errors while setting up, such as creating the directory or constructing the
                // export, are shown with the unwrapped exception's message.
                Message.ErrorBox(GetParentWindow(), ex.Unwrap().Message);
            }
        }

        private void buttonCancel_Click()
        {
            // One command serves both roles: while running it only requests cancellation and logs
            // it; when idle it closes the window.
            if (m_Running)
            {
                m_Cancel = true;
                CancelCommand.RaiseCanExecuteChanged();
                AddMessage(tr._("cancel job"));
            }
            else
                Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Blocks every way of closing the window while an export runs.
            if (m_Running)
                e.Cancel = true;
        }

        #region IProgressReceiver Members

        public bool Cancel => m_Cancel;

        /// <summary>
        /// The handle must be read on the UI thread; a worker thread gets it through a synchronous
        /// Invoke.
        /// </summary>
        public IntPtr WindowHandle => Dispatcher.CheckAccess()
            ? new System.Windows.Interop.WindowInteropHelper(this).Handle
            : Dispatcher.Invoke(() => new System.Windows.Interop.WindowInteropHelper(this).Handle);

        public void SetProgress(double progress)
        {
            Action action = () =>
            {
                // Progress is scaled by ten and truncated, e.g. 42.57 becomes 425; any negative
                // value switches the bar to indeterminate.
                if (progress >= 0)
                {
                    progressBar1.IsIndeterminate = false;
                    progressBar1.Value = (int)(progress * 10);
                }
                else
                {
                    progressBar1.IsIndeterminate = true;
                }
            };

            CheckDispatcher(progressBar1, action, true);
        }

        public void SetMessage(string line1, string line2)
        {
            Action action = () =>
            {
                // A null or empty line clears its label.
                if (!string.IsNullOrEmpty(line1))
                    labelLine1.Content = line1;
                else
                    labelLine1.Content = string.Empty;

                if (!string.IsNullOrEmpty(line2))
                    labelLine2.Content = line2;
                else
                    labelLine2.Content = string.Empty;
            };

            CheckDispatcher(labelLine1, action, true);
        }

        public void ShowProgress()
        {
            Action action = () =>
            {
                progressBar1.IsIndeterminate = true;
                progressBar1.Value = 0;
            };
            CheckDispatcher(progressBar1, action, true);
        }

        public void HideProgress()
        {
            Action action = () =>
            {
                progressBar1.IsIndeterminate = true;
                progressBar1.Value = 0;
            };
            CheckDispatcher(progressBar1, action, true);
        }

        public void SetJobRunning(bool running)
        {

        }

        public void AddMessage(string message)
        {
            Action action = () =>
            {
                // Posted asynchronously, so the worker does not wait for the text box to update.
                textBoxOutput.AppendText(message + System.Environment.NewLine);
                textBoxOutput.ScrollToEnd();
            };
            CheckDispatcher(textBoxOutput, action, true);
        }

        public void ShowError(string message)
        {
            Action action = () =>
            {
                AddMessage(message);
                Message.ErrorBox(GetParentWindow(), message);
            };
            // Runs synchronously, so the calling thread waits until the error box is dismissed.
            CheckDispatcher(this, action, false);
        }

        #endregion IProgressReceiver Members

        #region Helper

        private void InitControls()
        {
            SetMessage(string.Empty, string.Empty);

            // SourceDirectory is computed once here from the connection name and m_Root.
            SourceDirectory = GetFullDirectoryName();

            if (m_DirectoryOnly)
            {
                radioButtonDirectoryExport.IsChecked = true;
                radioButtonDMSXExport.IsEnabled = false;
                radioButtonDMSXExportAll.Focus();
            }
            else
            {
                radioButtonDMSXExport.Focus();
            }
        }

        private ParentWindow GetParentWindow()
        {
            return Helper.GetParentWindow(this);
        }

        /// <summary>
        /// Runs the action directly on the object's own thread; otherwise it posts it (async) or
        /// waits for it (sync). If the object or its dispatcher is null, the action is skipped.
        /// </summary>
        private void CheckDispatcher(System.Windows.Threading.DispatcherObject dispatcherObject, Action action, bool async)
        {
            if (dispatcherObject != null && dispatcherObject.Dispatcher != null)
            {
                if (dispatcherObject.Dispatcher.CheckAccess() == false)
                {
                    if (async)
                        dispatcherObject.Dispatcher.BeginInvoke(action);
                    else
                        dispatcherObject.Dispatcher.Invoke(action);
                }
                else
                    action();
            }
        }

        /// <summary>
        /// Runs on the thread pool. Export blocks until the job ends, and ExportFinished is then
        /// run synchronously on the UI thread.
        /// </summary>
        private void DoExport(ExportBase export)
        {
            bool success = false;

            try
            {
                if (export != null)
                {
                    MelnoTec.SME.GUI.Progress.ProgressWrapper.ReceiverWrapper receiver = new MelnoTec.SME.GUI.Progress.ProgressWrapper.ReceiverWrapper(GetParentWindow(), this);
                    success = export.Export(new ProgressParentWindow(receiver, GetParentWindow()).Progress);

                    Action action = () =>
                    {
                        ExportFinished(success, export);
                    };
                    CheckDispatcher(this, action, false);
                }
            }
            catch (Exception ex)
            {
                Message.Error(GetParentWindow(), 98, ex, null, tr._("Error while exporting: {0}", ex.Unwrap().Message));
                // The UI is reset with a null export, so no success message follows a failure.
                CheckDispatcher(this, () => ExportFinished(false, null), false);
            }
        }

        /// <summary>
        /// Must run on the UI thread: it clears both flags, re-enables input, re-evaluates both
        /// commands and restores the "Close" caption.
        /// </summary>
        private void ExportFinished(bool success, ExportBase export)
        {
            m_Running = false;
            m_Cancel = false;
            inputGrid.IsEnabled = true;

            CancelCommand.RaiseCanExecuteChanged();
            StartCommand.RaiseCanExecuteChanged();
            CancelCaption = MelnoTec.Common.tr._("Close");
            buttonCancel.Focus();

            if (success && export != null)
            {
                Message.Info(GetParentWindow(), export.GetSuccessMessage());
            }
        }

        private string GetFullDirectoryName()
        {
            // Example: connection "Main" with root "/" gives "/Main"; any other root whose folder
            // has Path "/Projects" and Name "Alpha" gives "/Main/Projects/Alpha".
            string directoryName = "/" + m_Connection.Name;

            if (string.Compare(m_Root, "/") != 0)
            {
                FolderInfo folderInfo = m_Connection.GetFolder(m_Root);
                directoryName += folderInfo.Path + "/" + folderInfo.Name;
            }

            return directoryName;
        }
        #endregion Helper
    }
}
