/*
 * Drives a two-page wizard that installs a package: the user picks a local file, it is uploaded as
 * a temporary file through the DMS connection and validated by the BAF connection, then installed
 * into an optional root folder while progress is shown. SelectFile clears the previous package
 * state, removes any earlier upload and runs Validate, which fills RootDir, RootDirSuggestion,
 * ApplicationId and PackageName from the validation result. Whether Next is enabled on the start
 * page is recomputed when the selected package or root folder changes. OnNextPage runs Install on
 * a worker thread, which reports progress through Status and applies its final page state through
 * the helper service. TempFileId is shared state: Validate sets it, while SelectFile, Install and
 * Dispose each delete the upload and clear the id.
 */
using MelnoTec.BAF.Connection;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.SME.GUI;
using DevExpress.Mvvm;
using DevExpress.Xpf.Controls;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;

namespace MelnoTec.DMS.ClientPlugin.BAF.Models;

internal class ImportDialogModel : ViewModelBase, 
    IProgressStatus, 
    IWindow, 
    IDisposable
{
    /// <summary>
    /// Path of the chosen local file, read by GetPackageStream; it is set together with the
    /// bindable Filename.
    /// </summary>
    private string m_filename;
    /// <summary>
    /// Set once the user confirms the change-root-folder warning, so later changes or resets in the
    /// same dialog skip the prompt.
    /// </summary>
    private bool m_rootDirWarnShown = false;

    public ObservableCollection<WizardPage> WizardPages { get; } = [];

    /// <summary>
    /// Both pages get this model as DataContext, so their bindings read its properties; Next on the
    /// start page stays disabled until a package validates.
    /// </summary>
    public ImportDialogModel(ConnectionAddon addon)
    {
        Addon = addon;
        SelectFileCommand = new DelegateCommand(SelectFile);
        PackageSelected = false;

        SelectRootDirCommand = new DelegateCommand(SelectFolder);
        // Reset is only executable while a root folder is set.
        ResetRootDirCommand = new DelegateCommand(ClearRootdir, () => !string.IsNullOrEmpty(RootDir));

        StartPage = new WelcomeWizardPage
        {
            Title = tr._("BAF.title"),
            Header = tr._("BAF.selectfile"),
            Content = new ImportWizardPage { DataContext = this },
            AllowNext = false
        };

        ProgressPage = new WizardPage
        {
            Title = tr._("BAF.title"),
            Header = tr._("BAF.installing"),
            Content = new ImportWizardPageProgress { DataContext = this },
            ShowBack = false,
            ShowCancel = false,
            ShowFinish = true,
            AllowFinish = false,
            AllowNext = false
        };

        WizardPages.Add(StartPage);
        WizardPages.Add(ProgressPage);
    }

    
    public DelegateCommand SelectRootDirCommand { get; }
    public DelegateCommand ResetRootDirCommand { get; }
    public WizardPage StartPage { get; }
    public WizardPage ProgressPage { get; }
    public WizardPage CurrentPage { get => GetValue<WizardPage>(); set => SetValue(value); }
    public ConnectionAddon Addon { get; }
    public DelegateCommand SelectFileCommand { get; private set; }
    private IOpenFileDialogService OpenFileDialog => GetService<IOpenFileDialogService>();
    public SME.GUI.ISMEHelperService HelperService => GetService<ISMEHelperService>();

    /// <summary>
    /// Only the start page triggers installation; Install runs on the thread pool so the UI keeps
    /// responding, and any exception that escapes it is logged and shown here instead of
    /// propagating.
    /// </summary>
    public async Task OnNextPage()
    {
        if (CurrentPage == StartPage)
        {
            try {
                await Task.Run(() => Install());
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
                this.HelperService.ShowMessage(e.Message, tr._("UI.Error"), MessageButton.OK, MessageIcon.Error);
            }
        }
    }


    /// <summary>
    /// Finish goes through the same path, so it installs only while the current page is still the
    /// start page; on the progress page it does nothing.
    /// </summary>
    public async Task OnFinish()
    {
        await OnNextPage();
    }

    public string RootDir
    {
        get => GetValue<string>();
        // Only an actual change refreshes RootDirMissing, the Next state and the displayed folder
        // name.
        private set
        {
            if (SetValue(value))
            {
                RaisePropertyChanged(nameof(RootDirMissing));
                AllowNextChanged();
                UpdateFolder();
            }
        }
    }

    public string RootDirName { get => GetValue<string>(); private set => SetValue(value); }


    public string ApplicationId
    {
        get => GetValue<string>();
        set => SetValue(value);
    }

    public string RootDirSuggestion
    {
        get => GetValue<string>();
        set => SetValue(value);
    }

    public string PackageName
    {
        get => GetValue<string>();
        set => SetValue(value);
    }

    public bool NeedsRootDir
    {
        get => GetValue<bool>();
        private set
        {
            if (SetValue(value))
            {
                // Both derived flags depend on NeedsRootDir, so the bindings must be told when it
                // changes.
                RaisePropertiesChanged(nameof(ShowRootDirSuggestion), nameof(RootDirMissing));
            }
        }
    }

    public bool AllowChangeRootDir
    {
        get => GetValue<bool>();
        private set => SetValue(value);
    }

    public bool ShowRootDirSuggestion => NeedsRootDir && !string.IsNullOrWhiteSpace(RootDirSuggestion);

    public string Filename
    {
        get => GetValue<string>();
        private set => SetValue(value);
    }
    /// <summary>
    /// Id of the package uploaded to the DMS temp folder; it is null when nothing is uploaded or
    /// after the upload has been removed.
    /// </summary>
    private string TempFileId { get; set; }

    public ValidateImportResult SelectedPackage
    {
        get => GetValue<ValidateImportResult>();
        set
        {
            // Unlike the other setters, the Next state and derived flags are recomputed even when
            // the value is unchanged.
            SetValue(value);
            SelectedPackageChanged();
        }
    }

    private void SelectedPackageChanged()
    {
        AllowNextChanged();
        RaisePropertiesChanged(nameof(ShowRootDirSuggestion), nameof(RootDirMissing));
    }

    private void AllowNextChanged()
    {
        // Next requires a validated package and, if that package needs a root folder, either a
        // chosen folder or a suggestion.
        StartPage.AllowNext = this.SelectedPackage != null && !RootDirMissing;
    }

    /// <summary>
    /// Example: NeedsRootDir true, RootDir null and a blank suggestion give true, which disables
    /// Next; a non-blank suggestion alone is enough to make it false.
    /// </summary>
    public bool RootDirMissing => NeedsRootDir && RootDir == null && string.IsNullOrWhiteSpace(RootDirSuggestion);

    public double ProgressValue
    {
        get => GetValue<double>();
        set => SetValue(value);
    }

    public string ProgressMessage1
    {
        get => GetValue<string>();
        set => SetValue(value);
    }

    public string ProgressMessage2
    {
        get => GetValue<string>();
        set => SetValue(value);
    }

    public bool PackageSelected
    {
        get => GetValue<bool>();
        private set => SetValue(value);
    }

    /// <summary>
    /// Of the window members, only the handle is real; Cancel is always false, and Handle and
    /// InvokeRequired throw NotSupportedException.
    /// </summary>
    public nint WindowHandle => HelperService.Handle;
    public bool Cancel => false;
    public nint Handle => throw new NotSupportedException();
    public bool InvokeRequired => throw new NotSupportedException();

    /// <summary>
    /// Returns an empty stream when no file has been chosen; the caller owns and disposes the
    /// returned stream, as Validate does with using.
    /// </summary>
    public System.IO.Stream GetPackageStream()
    {
        if (string.IsNullOrEmpty(m_filename))
        {
            return System.IO.Stream.Null;
        }

        return new System.IO.FileStream(m_filename,
            System.IO.FileMode.Open,
            System.IO.FileAccess.Read,
            System.IO.FileShare.Read);
    }

    private void SelectFile()
    {
        // A canceled dialog leaves the current selection and its upload untouched.
        if (this.OpenFileDialog.ShowDialog())
        {
            // Previous package state is cleared before validating, so a failed validation cannot
            // leave an earlier package enabled.
            NeedsRootDir = false;
            AllowChangeRootDir = false;
            SelectedPackage = null;
            m_filename = Filename = OpenFileDialog.File.GetFullName();

            // A failed removal is only logged; the id is cleared either way so the same upload is
            // not deleted again later.
            if (!string.IsNullOrEmpty(TempFileId))
            {
                try
                {
                    Addon.DMSConnection.RemoveFile(TempFileId, true);
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
                finally
                {
                    TempFileId = null;
                }
            }

            try
            {
                Validate();
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
                HelperService.ShowMessage(e.Message, tr._("UI.Error"), MessageButton.OK, MessageIcon.Error);
            }
        }
    }

    private void Validate()
    {
        ValidateImportResult result = null;

        string errStr = String.Empty;
        try
        {
            // Upload and validation run in one task; an upload failure is only logged, and
            // validation is still called with whatever TempFileId holds.
            Task validationTask = Task.Run(async () =>
            {
                try
                {
                    using var stream = this.GetPackageStream();
                    TempFileId = Addon.DMSConnection.CreateFile("Temp/BAF", Guid.NewGuid().ToString() + ".tmp", stream);
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }

                result = await Addon.BAFConnection.ValidatePackage(TempFileId);
            });
            // result is assigned inside the task, and the lines below read it after this call.
            WaitWindow.Show(tr._("BAF.validating"), validationTask, HelperService);

            // A non-empty suggestion means the package needs a root folder, and an existing
            // installation's folder becomes the preselected RootDir.
            NeedsRootDir = !string.IsNullOrEmpty(result.RootDirSuggestion);
            RootDir = result.CurrentInstallation?.RootDir;
            RootDirSuggestion = result.RootDirSuggestion;
            ApplicationId = result.ApplicationId;
            PackageName = result.DisplayName;

            // A package with an error is not selected, so Next stays disabled, and the error text
            // is shown as a warning after this block.
            if (result.Error != null)
            {
                errStr = result.Error.ToString();
            }
            else
            {
                this.SelectedPackage = result;
            }
        }
        catch (Exception e)
        {
            Logging.WriteException(e);
            HelperService.ShowMessage(e.Unwrap().Message, tr._("UI.Error"), MessageButton.OK, MessageIcon.Error);
            return;
        }

        if (!string.IsNullOrWhiteSpace(errStr))
        {
            var msg = tr._("BAF.ValidationFailed");
            msg += Environment.NewLine + Environment.NewLine + errStr;
            HelperService.ShowMessage(msg, tr._("UI.Error"), MessageButton.OK, MessageIcon.Warning);
        }
        else
        {
            // The root folder may be changed only for a new installation or one that has no
            // recorded root folder.
            AllowChangeRootDir =
                        this.SelectedPackage.CurrentInstallation == null ||
                        string.IsNullOrEmpty(this.SelectedPackage.CurrentInstallation?.RootDir);
            this.PackageSelected = true;
        }
    }

    /// <summary>
    /// Copies a progress report into the bound properties of the progress page; Install's progress
    /// event feeds it.
    /// </summary>
    public void Status(double val, string line1, string line2, bool force)
    {
        this.ProgressValue = val;
        this.ProgressMessage1 = line1;
        this.ProgressMessage2 = line2;
    }

    /// <summary>
    /// These forward to the helper service, which performs the dispatch.
    /// </summary>
    public void Invoke(Action action)
    {
        this.HelperService.Invoke(action);
    }

    public T Invoke<T>(Func<T> action)
    {
        return this.HelperService.Invoke(action);
    }

    public Task InvokeAsync(Action action)
    {
        return this.HelperService.InvokeAsync(action);
    }

    public Task<T> InvokeAsync<T>(Func<T> action)
    {
        return this.HelperService.InvokeAsync(action);
    }

    private async Task Install()
    {
        // RootDir is read once here and that value is passed to the server for the whole
        // installation.
        var rootDir = RootDir;

        try
        {
            var task = this.Addon.BAFConnection.InstallPackage(TempFileId, rootDir);
            // Each progress event maps its percentage and status text into the progress page; the
            // second line is cleared.
            task.Progress += (s, a) => { this.Status(a.Progress, a.Status, null, false); };
            await task;

            // On success the bar shows 100 and both Finish and Next are enabled.
            this.HelperService.Invoke(() =>
            {
                this.ProgressValue = 100;
                this.ProgressMessage1 = tr._("BAF.installed");
                this.ProgressMessage2 = string.Empty;
                ProgressPage.AllowFinish = true;
                ProgressPage.AllowNext = true;
            });
        }
        catch (Exception e)
        {
            // On failure the bar resets to 0; Finish is enabled so the dialog can be closed, while
            // Next stays disabled.
            this.HelperService.ShowMessage(e.Unwrap().Message, tr._("UI.Error"), MessageButton.OK, MessageIcon.Error);
            this.HelperService.Invoke(() =>
            {
                this.ProgressValue = 0;
                this.ProgressMessage1 = tr._("BAF.installationFailed");
                this.ProgressMessage2 = string.Empty;
                ProgressPage.AllowFinish = true;
                ProgressPage.AllowNext = false;
            });
        }
        finally
        {
            // The upload is removed after either outcome, so another installation requires
            // selecting the file again, which uploads it anew.
            if (!string.IsNullOrEmpty(TempFileId))
            {
                try
                {
                    Addon.DMSConnection.RemoveFile(TempFileId, true);
                }
                catch(Exception e)
                {
                    Logging.WriteException(e);
                }
                finally
                {
                    TempFileId = null;
                }
            }
        }
    }

    /// <summary>
    /// Asks for confirmation when a folder is already set, then opens a single-folder picker on the
    /// DMS connection starting at the current folder.
    /// </summary>
    private void SelectFolder()
    {
        if (ShowWarnMessageRootDir()) {
            string selectedURI = Addon.DMSConnection.ToValidLink(this.RootDir);
            OpenFileResult result = MelveVoHolder.GetMelveVo().OpenFile(new OpenFileRequest
            {
                MultiSelection = false,
                RootConnection = Addon.DMSConnection.URI.ToString(),
                InitialDirectory = selectedURI,
                SelectFolder = true,
                ParentWindow = HelperService
            });
            // A null selection leaves RootDir as it is.
            if (result.SelectedFiles != null)
            {
                string selected = result.SelectedFiles.FirstOrDefault().FileId;
                // The picker's marker value is treated as no folder, which clears RootDir.
                if (selected == "INVALID-URI")
                {
                    selected = null;
                }
                RootDir = selected; // if directory selection is canceled, this does not clear a previous selection
                UpdateFolder();
            }
        }
    }

    /// <summary>
    /// Returns true without asking when no folder is set or the warning was already confirmed;
    /// answering No returns false and the prompt appears again on the next attempt.
    /// </summary>
    private bool ShowWarnMessageRootDir() {
        if (m_rootDirWarnShown || String.IsNullOrEmpty(RootDir)) {
            return true;
        }
        bool result = HelperService.ShowMessage(tr._("BAF.rootDirChangeWarn"), tr._("UI.Warning"), MessageButton.YesNo, MessageIcon.Warning) == MessageResult.Yes;
        if (result == true) {
            m_rootDirWarnShown = true;
        }
        return result;
    }

    /// <summary>
    /// Joins the folder's path and name with "/", e.g. path "/Apps" and name "Tools" give
    /// "/Apps/Tools"; an empty RootDir gives an empty name, and an id with no matching folder shows
    /// the localized undefined text.
    /// </summary>
    private void UpdateFolder()
    {
        if (String.IsNullOrEmpty(RootDir)) {
            this.RootDirName = string.Empty;
            return;
        }
        var info = Addon.DMSConnection.GetFolders(new[] { RootDir }).FirstOrDefault();
        if (info != null)
        {
            this.RootDirName = info.Path + "/" + info.Name;
        }
        else
        {
            this.RootDirName = tr._("UI.undefined");
        }
    }

    private void ClearRootdir() {
        if (ShowWarnMessageRootDir()) {
            this.RootDir = null;
            this.RootDirName = null;
        }
    }

    /// <summary>
    /// Deletes an upload that was validated but never installed, e.g. when the dialog closes before
    /// Next.
    /// </summary>
    public void Dispose()
    {
        if (!string.IsNullOrEmpty(TempFileId))
        {
            try
            {
                Addon.DMSConnection.RemoveFile(TempFileId, true);
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
            }
            finally
            {
                TempFileId = null;
            }
        }
    }
}
