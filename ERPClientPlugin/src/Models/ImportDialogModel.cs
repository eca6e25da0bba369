/*
 * Runs a two-page import wizard for ERP packages. Selecting a file uploads it as a temporary file
 * and validates it on a worker task. The newest importable version becomes SelectedPackage, and
 * the root-directory properties are filled from the result. Moving past the start page runs
 * ImportPackageAsync, which imports from the temporary file id or a local stream and reports
 * progress through the IProgressStatus members; outside basic mode it then appends one page per
 * affected interface. Interfaces confirmed on those pages collect in m_changedInterfaces and are
 * saved by OnFinish. The temporary upload is removed after an import attempt, on a new file
 * selection or on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Models;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Export.Export.V1;
using MelnoTec.DMS.ClientPlugin.ERP.Properties;
using MelnoTec.DMS.ClientPlugin.ERP.Views;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;
using DevExpress.Mvvm;
using DevExpress.Xpf.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
  using Connection = MelnoTec.DMS.App.Connect.Connection;
  /// <summary>
  /// Acts as the data context of the start and progress pages. It is also the progress sink passed
  /// to the import call, so Status calls land in the bound ProgressValue and message properties.
  /// </summary>
  internal class ImportDialogModel : ViewModelBase, IProgressStatus, MelnoTec.Common.IWindow, IDisposable
  {
    /// <summary>
    /// Import version of an installed application matching the package, or null when none is found.
    /// A value makes CanImportData false and MinVersion that version plus one; for example 4 gives
    /// 5.
    /// </summary>
    private int? m_installedVersion;
    /// <summary>
    /// Passed to every interface page model, and its tree is reloaded in OnFinish; the
    /// null-conditional call there tolerates null.
    /// </summary>
    private AppManagementModel m_parent;
    /// <summary>
    /// Passed to the import call; when true, no interface pages are built after the import.
    /// </summary>
    private bool m_basicMode;
    /// <summary>
    /// Application resolved from ApplicationId after a non-basic import; CurrentPage hands it to
    /// each interface page model as the proposal to preselect.
    /// </summary>
    private MgmtApplication m_importedApp;
    /// <summary>
    /// Local path read by GetPackageStream; the validation failure path clears Filename but leaves
    /// this field set.
    /// </summary>
    private string m_filename;

    /// <summary>
    /// Pages in wizard order: the start and progress pages from the constructor, then interface
    /// pages appended after a successful import.
    /// </summary>
    public ObservableCollection<WizardPage> WizardPages { get; } =
      new ObservableCollection<WizardPage>();

    /// <summary>
    /// Interfaces confirmed on interface pages. It holds one entry per Id because OnNextPage
    /// replaces earlier entries, and OnFinish saves them in one batch.
    /// </summary>
    private List<MgmtInterface> m_changedInterfaces = new List<MgmtInterface>();

    public ImportDialogModel(MgmtCache elementCache, AppManagementModel parent, bool basicMode)
    {
      this.m_parent = parent;
      this.ElementCache = elementCache;
      this.m_basicMode = basicMode;
      this.SelectFileCommand = new DelegateCommand(new Action(this.SelectFile));
      this.PackageSelected = false;
      this.SelectRootDirCommand = new DelegateCommand(new Action(this.SelectFolder));
      // The reset command can run only while RootDir is non-empty, as checked by this predicate.
      this.ResetRootDirCommand = new DelegateCommand(new Action(this.ClearRootdir), () => !string.IsNullOrEmpty(this.RootDir));
      WelcomeWizardPage welcomePage = new WelcomeWizardPage();
      welcomePage.Title = tr._("ImportDialogModelPageTitle1", Array.Empty<object>());
      welcomePage.Header = tr._("ImportDialogModelPageHeader1", Array.Empty<object>());
      welcomePage.Content = new ImportWizardPage()
      {
        DataContext = this
      };
      // Next stays off until AllowNextChanged finds a selected package and no missing root
      // directory.
      welcomePage.AllowNext = false;
      this.StartPage = welcomePage;
      WizardPage progressPage = new WizardPage();
      progressPage.Title = tr._("ImportDialogModelPageTitle1", Array.Empty<object>());
      progressPage.Header = tr._("ImportDialogModelPageHeader2", Array.Empty<object>());
      progressPage.Content = new ImportWizardPageProgress()
      {
        DataContext = this
      };
      // The progress page cannot go back or cancel; Finish and Next are switched on by
      // ImportPackageAsync when it ends.
      progressPage.ShowBack = false;
      progressPage.ShowCancel = false;
      progressPage.ShowFinish = true;
      progressPage.AllowFinish = false;
      progressPage.AllowNext = false;
      this.ProgressPage = progressPage;
      this.WizardPages.Add(this.StartPage);
      this.WizardPages.Add(this.ProgressPage);
    }

    /// <summary>
    /// Checks a package stream against several exported versions. It returns the distinct messages
    /// of versions that cannot be imported and appends the importable ones to validList, newest
    /// first. A null or empty list returns an empty set without touching the stream or the
    /// properties; errors are logged, shown, and the messages gathered so far are returned.
    /// </summary>
    public HashSet<string> Check(
      Stream packStr,
      IEnumerable<ExportMetadataV1> list,
      IList<ImportDialogModel.ImportVersion> validList)
    {
      HashSet<string> messages = new HashSet<string>();
      IEnumerable<ExportMetadataV1> source = list;
      bool nothingToCheck;
      if (source == null)
      {
        nothingToCheck = true;
      }
      else
      {
        nothingToCheck = !source.Any<ExportMetadataV1>();
      }

      if (nothingToCheck)
      {
        return messages;
      }

      try
      {
        List<ExportMetadataV1> exportMetadataV1List = new List<ExportMetadataV1>();
        bool rootDir = false;
        int? appId = new int?();
        // The check runs on a worker task while WaitWindow.Show waits for it; the captured locals
        // are read only after that wait.
        Task task = Task.Run(() =>
        {
          // The range spans every listed version; for example 3, 5 and 4 give 3 to 5. The export
          // id comes from the first entry.
          int minVersion = list.Min<ExportMetadataV1>(a => a.Version);
          int maxVersion = list.Max<ExportMetadataV1>(a => a.Version);
          // Rewinds so the copy in CheckInternal starts at the first byte, even if the stream was
          // read before.
          packStr.Seek(0L, SeekOrigin.Begin);
          CheckImportResult[] checkImportResultArray = this.CheckInternal(packStr, list.FirstOrDefault<ExportMetadataV1>().ExportID, minVersion, maxVersion);
          // Takes the application id from the first importable result in the returned order,
          // before the descending sort below.
          appId = checkImportResultArray.FirstOrDefault<CheckImportResult>(a => a.CanImport)?.ApplicationId;
          foreach (CheckImportResult checkImportResult in checkImportResultArray.OrderByDescending<CheckImportResult, int>(a => a.Version))
          {
            CheckImportResult cir = checkImportResult;
            // One result that needs a root directory is enough to require it.
            rootDir |= cir.NeedsRootDir;
            if (cir.CanImport)
            {
              // Keeps only versions that also appear in list; if list holds a version twice, its
              // first entry is used.
              if (list.Any<ExportMetadataV1>(a => a.Version == cir.Version))
                exportMetadataV1List.Add(list.FirstOrDefault<ExportMetadataV1>(a => a.Version == cir.Version));
            }
            else if (!string.IsNullOrEmpty(cir.Message) && !messages.Contains(cir.Message))
              messages.Add(cir.Message);
          }
        });
        WaitWindow.Show(tr._("ImportDialogModelImportWaitMessage", Array.Empty<object>()), task, this.HelperService);
        foreach (ExportMetadataV1 exportMetadataV1 in exportMetadataV1List)
          validList.Add(this.ToImport(exportMetadataV1));
        // Assigned after the wait, so the change notifications raised by these setters come from
        // the calling thread.
        this.NeedsRootDir = rootDir;
        if (appId.HasValue)
        {
          int? nullable = appId;

          int applicationId = nullable.Value;
          // Presets RootDir from the existing application; it becomes null when the id resolves to
          // no application.
          this.RootDir = this.ElementCache.GetMgmtApplications(new int[1]
          {
            applicationId
          }).FirstOrDefault<MgmtApplication>()?.RootDir;
        }

        return messages;
      }
      catch (Exception ex)
      {
        Logging.WriteException(ex);
        this.HelperService.ShowMessage(ex.Message, tr._("InternalError", Array.Empty<object>()), MessageButton.OK, MessageIcon.Error);
        return messages;
      }
    }

    public DelegateCommand SelectRootDirCommand { get; }

    public DelegateCommand ResetRootDirCommand { get; }

    public WizardPage StartPage { get; }

    public WizardPage ProgressPage { get; }

    /// <summary>
    /// When the wizard moves to an interface page, its model gets every interface changed so far
    /// plus the imported application, so edits from earlier pages show up there. Setting the same
    /// page again makes SetValue return false and skips this.
    /// </summary>
    public WizardPage CurrentPage
    {
      get => this.GetValue<WizardPage>(nameof (CurrentPage));
      set
      {
        if (!this.SetValue<WizardPage>(value, nameof (CurrentPage)) ||
            !(this.CurrentPage.DataContext is MgmtEditInterfaceModel dataContext))
          return;

        List<MgmtInterface> interfaces = this.m_changedInterfaces;
        dataContext.UpdateExtRefList(interfaces);
        dataContext.PreselectProposal(this.m_importedApp);
      }
    }

    /// <summary>
    /// Called on the thread pool from OnNextPage. Bound state and new pages are changed through
    /// HelperService.Invoke. Success ends at progress 100 with Next and Finish enabled; failure
    /// ends at 0 with only Finish enabled.
    /// </summary>
    private async Task ImportPackageAsync()
    {
      string rootDir = this.RootDir;
      // A root directory is created from the suggestion only when one is required, none was chosen
      // and a suggestion exists; a chosen RootDir is used unchanged.
      if (this.NeedsRootDir && string.IsNullOrEmpty(this.RootDir) && !string.IsNullOrEmpty(this.RootDirSuggestion))
      {
        try
        {
          // The folder is created under MAIN. If that fails, the import is not attempted and the
          // page shows the failed state; this return comes before the try whose finally removes
          // the temporary file.
          rootDir = DMSUploadHelper.GetOrCreateDirectory(this.ElementCache.DMSConnection, "MAIN", this.RootDirSuggestion, true);
        }
        catch (Exception ex)
        {
          Logging.WriteException(ex);
          this.HelperService.ShowMessage(tr._("ImportDialogModelCreateRootDirError", new object[] { this.RootDirSuggestion }), tr._("InternalError", Array.Empty<object>()), MessageButton.OK, MessageIcon.Error);
          this.HelperService.Invoke(() =>
          {
            this.ProgressValue = 0.0;
            this.ProgressMessage1 = tr._("ImportDialogModelImportFailed", Array.Empty<object>());
            this.ProgressMessage2 = string.Empty;
            this.ProgressPage.AllowFinish = true;
            this.ProgressPage.AllowNext = false;
          });
          return;
        }
      }

      try
      {
        try
        {
          // With a temporary file id the server uses the uploaded copy; otherwise the local file
          // is streamed again. With no filename, GetPackageStream yields an empty stream.
          if (!string.IsNullOrEmpty(this.TempFileId))
          {
            await this.ElementCache.Addon.ERPConnection.ImportPackage(this.SelectedPackage.Version, this.WithData, this.m_basicMode, rootDir, this.TempFileId, null, this);
          }
          else
          {
            using (Stream packageStream = this.GetPackageStream())
              await this.ElementCache.Addon.ERPConnection.ImportPackage(this.SelectedPackage.Version, this.WithData, this.m_basicMode, rootDir, null, packageStream, this);
          }

          // Refreshes the cache so the lookups below see the newly imported application, tables
          // and interfaces.
          this.ElementCache.Refresh();
          List<MgmtInterface> interfaces = new List<MgmtInterface>();
          if (!this.m_basicMode)
          {
            // In basic mode no interface pages are built and m_importedApp stays unset. An
            // ApplicationId that does not resolve has no interfaces or tables of its own.
            this.m_importedApp = this.ElementCache.GetMgmtApplication(this.ApplicationId);
            if (this.m_importedApp != null)
            {
              // Collects the application's own interfaces, then interfaces reached through its
              // tables' mappings. It skips those with a mapping table or mapping column id, and
              // any Id already collected.
              interfaces.AddRange(this.ElementCache.GetApplicationInterfaces(this.m_importedApp.Id));
              foreach (MgmtTable mgmtTable in this.ElementCache.GetApplicationTables(this.m_importedApp.Id).Where<MgmtTable>(a => a.InterfaceMapping != null && a.InterfaceMapping.Any<MgmtInterfaceMapping>()))
              {
                foreach (MgmtInterfaceMapping mapping in mgmtTable.InterfaceMapping)
                {
                  MgmtInterface mgmtInterface = this.ElementCache.GetInterface(mapping);
                  if (mgmtInterface != null && !mgmtInterface.MappingTableId.HasValue &&
                      !mgmtInterface.MappingTableColumnId.HasValue &&
                      !interfaces.Any<MgmtInterface>(a => a.Id == mgmtInterface.Id))
                    interfaces.Add(mgmtInterface);
                }
              }
            }

            // Also takes interfaces of other applications whose mapping targets ApplicationId.
            // When m_importedApp is null, the filter passes every interface with a non-null
            // ApplicationId.
            foreach (MgmtInterface otherInterface in this.ElementCache.GetInterfaces().Where<MgmtInterface>(i => i.ApplicationId != this.m_importedApp?.Id))
            {
              MgmtInterface mgmtInterface = otherInterface;
              if (mgmtInterface.InterfaceMapping != null && mgmtInterface.InterfaceMapping.ApplicationId == this.ApplicationId &&
                  !mgmtInterface.MappingTableId.HasValue && !mgmtInterface.MappingTableColumnId.HasValue &&
                  !interfaces.Any<MgmtInterface>(a => a.Id == mgmtInterface.Id))
                interfaces.Add(mgmtInterface);
            }
          }

          // Builds the pages through Invoke because it creates controls and changes the bound
          // WizardPages collection.
          this.HelperService.Invoke(() =>
          {
            if (!this.m_basicMode)
            {
              int pageIndex = 0;
              // Import interfaces come first, then export ones; Union also drops repeats, so each
              // interface gets one page.
              foreach (MgmtInterface mgmtInterface in interfaces.Where<MgmtInterface>(a => a.Type == MgmtInterfaceType.Import).ToArray<MgmtInterface>()
                         .Union<MgmtInterface>(interfaces.Where<MgmtInterface>(a => a.Type == MgmtInterfaceType.Export)))
              {
                MgmtApplication application = this.ElementCache.GetMgmtApplications(new int[1]
                {
                  mgmtInterface.ApplicationId
                }).FirstOrDefault<MgmtApplication>();
                MgmtEditInterfaceModel editModel = new MgmtEditInterfaceModel(this.ElementCache, this.m_parent, mgmtInterface, application, null, true);
                WizardPage interfacePage = new WizardPage();
                interfacePage.Title = tr._("ImportDialogModelInterfacePageTitle", new object[] { mgmtInterface.DisplayName });
                interfacePage.Header = tr._("ImportDialogModelInterfacePageHeader", new object[] { application?.DisplayName });
                interfacePage.ShowCancel = false;
                interfacePage.Content = new EditInterfaceFieldsControl()
                {
                  Margin = new Thickness(12.0)
                };
                interfacePage.DataContext = editModel;
                interfacePage.ShowFinish = true;
                interfacePage.AllowFinish = true;
                // The first interface page cannot go back to the progress page; later ones can.
                interfacePage.AllowBack = pageIndex > 0;
                interfacePage.ShowNext = true;
                this.WizardPages.Add(interfacePage);
                pageIndex++;
              }
            }

            this.ProgressValue = 100.0;
            this.ProgressMessage1 = tr._("ImportDialogModelImportFinished", Array.Empty<object>());
            this.ProgressMessage2 = string.Empty;
            this.ProgressPage.AllowFinish = true;
            this.ProgressPage.AllowNext = true;
          });
        }
        catch (Exception ex)
        {
          // Any failure in the import or in building pages shows the message taken from Unwrap and
          // leaves the progress page with only Finish.
          this.HelperService.ShowMessage(ex.Unwrap().Message, tr._("InternalError", Array.Empty<object>()), MessageButton.OK, MessageIcon.Error);
          this.HelperService.Invoke(() =>
          {
            this.ProgressValue = 0.0;
            this.ProgressMessage1 = tr._("ImportDialogModelImportFailed", Array.Empty<object>());
            this.ProgressMessage2 = string.Empty;
            this.ProgressPage.AllowFinish = true;
            this.ProgressPage.AllowNext = false;
          });
        }
      }
      finally
      {
        // Once the import was attempted, the temporary upload is removed whatever the outcome.
        // Removal errors are only logged, and the id is cleared in every case, so Dispose and
        // SelectFile skip it later.
        if (!string.IsNullOrEmpty(this.TempFileId))
        {
          try
          {
            this.Addon.Connection.RemoveFile(this.TempFileId, true);
          }
          catch (Exception ex)
          {
            Logging.WriteException(ex);
          }
          finally
          {
            this.TempFileId = null;
          }
        }
      }
    }

    /// <summary>
    /// Feeds packStr to CheckImportPackage through a PipeStream. A thread-pool item copies the
    /// input into the pipe while the check call consumes the pipe on the current thread. The
    /// finally closes the pipe after a finished or failed copy; a copy error is only logged.
    /// </summary>
    private CheckImportResult[] CheckInternal(
      Stream packStr,
      string exportId,
      int minVersion,
      int maxVersion)
    {
      Stream inStream = packStr;
      using (PipeStream outStream = new PipeStream())
      {
        ThreadPool.QueueUserWorkItem(_ =>
        {
          try
          {
            inStream.CopyTo(outStream);
          }
          catch (Exception ex)
          {
            Logging.WriteException(ex);
          }
          finally
          {
            outStream.Close();
          }
        });
        // The using block disposes the pipe once the check has returned.
        return this.Addon.ERPConnection.CheckImportPackage(exportId, minVersion, maxVersion,
          outStream);
      }
    }

    public ConnectionAddon Addon => this.ElementCache.Addon;

    public MgmtCache ElementCache { get; }

    public DelegateCommand SelectFileCommand { get; private set; }

    private IOpenFileDialogService OpenFileDialog =>
      this.GetService<IOpenFileDialogService>();

    public ISMEHelperService HelperService => this.GetService<ISMEHelperService>();

    /// <summary>
    /// On the start page it runs the import on the thread pool and awaits it. On an interface page
    /// whose model can save, the edited interface replaces any earlier entry with the same Id. On
    /// any other page, including the progress page, nothing happens.
    /// </summary>
    public async Task OnNextPage()
    {
      if (this.CurrentPage == this.StartPage)
      {
        try
        {
          await Task.Run(new Func<Task>(this.ImportPackageAsync));
        }
        catch (Exception ex)
        {
          Logging.WriteException(ex);
          this.HelperService.ShowMessage(ex.Message, tr._("InternalError", Array.Empty<object>()), MessageButton.OK, MessageIcon.Error);
        }
      }
      else if (this.CurrentPage.DataContext is MgmtEditInterfaceModel dataContext &&
               dataContext.CanPerformSave())
      {
        MgmtInterface mgmtInterface = dataContext.GetInterface();
        this.m_changedInterfaces.RemoveAll(a => a.Id == mgmtInterface.Id);
        this.m_changedInterfaces.Add(mgmtInterface);
      }
    }

    /// <summary>
    /// Runs OnNextPage first so the edits on the current interface page are captured. It then saves
    /// all changed interfaces behind a wait window and reloads the parent tree, even when nothing
    /// changed.
    /// </summary>
    public async Task OnFinish()
    {
      await this.OnNextPage();
      if (this.m_changedInterfaces.Any<MgmtInterface>())
      {
        WaitWindowStatus status = new WaitWindowStatus()
        {
          WaitMessage = tr._("ImportDialogModelSavingData", Array.Empty<object>())
        };
        // Saving runs on a worker task; its progress goes into the wait window status shown on the
        // next line.
        Task task = Task.Run((Func<Task>) (async () => await this.ElementCache.SaveInterfaces(this.m_changedInterfaces.ToArray(), new WaitWindowProgressModel(status, this.HelperService))));
        WaitWindow.Show(status, task, this.HelperService);
      }

      this.m_parent?.ReloadTree();
    }

    /// <summary>
    /// A real change re-evaluates RootDirMissing and the start page's Next state, and recomputes
    /// RootDirName.
    /// </summary>
    public string RootDir
    {
      get => this.GetValue<string>(nameof (RootDir));
      private set
      {
        if (!this.SetValue<string>(value, nameof (RootDir)))
          return;

        this.RaisePropertyChanged("RootDirMissing");
        this.AllowNextChanged();
        this.UpdateFolder();
      }
    }

    public string RootDirName
    {
      get => this.GetValue<string>(nameof (RootDirName));
      private set => this.SetValue<string>(value, nameof (RootDirName));
    }

    public string ApplicationId
    {
      get => this.GetValue<string>(nameof (ApplicationId));
      set => this.SetValue<string>(value, nameof (ApplicationId));
    }

    public string RootDirSuggestion
    {
      get => this.GetValue<string>(nameof (RootDirSuggestion));
      set => this.SetValue<string>(value, nameof (RootDirSuggestion));
    }

    public string PackageName
    {
      get => this.GetValue<string>(nameof (PackageName));
      set => this.SetValue<string>(value, nameof (PackageName));
    }

    /// <summary>
    /// Raises notifications for the two computed properties that read this value.
    /// </summary>
    public bool NeedsRootDir
    {
      get => this.GetValue<bool>(nameof (NeedsRootDir));
      private set
      {
        if (!this.SetValue<bool>(value, nameof (NeedsRootDir)))
          return;

        this.RaisePropertiesChanged(new string[2]
        {
          "ShowRootDirSuggestion",
          "RootDirMissing"
        });
      }
    }

    /// <summary>
    /// Set by Validate: true for a new application, or for an installed one that is not read-only
    /// and has no root directory yet.
    /// </summary>
    public bool AllowChangeRootDir
    {
      get => this.GetValue<bool>(nameof (AllowChangeRootDir));
      private set => this.SetValue<bool>(value, nameof (AllowChangeRootDir));
    }

    /// <summary>
    /// Computed on each read; notified through NeedsRootDir and SelectedPackageChanged, not by the
    /// RootDirSuggestion setter.
    /// </summary>
    public bool ShowRootDirSuggestion
    {
      get => this.NeedsRootDir && !string.IsNullOrWhiteSpace(this.RootDirSuggestion);
    }

    public string Filename
    {
      get => this.GetValue<string>(nameof (Filename));
      private set => this.SetValue<string>(value, nameof (Filename));
    }

    /// <summary>
    /// Id of the package copy uploaded in Validate; while non-empty, that server file still exists.
    /// </summary>
    private string TempFileId { get; set; }

    /// <summary>
    /// SelectedPackageChanged runs on every assignment, even when SetValue sees no change.
    /// </summary>
    public ImportDialogModel.ImportVersion SelectedPackage
    {
      get => this.GetValue<ImportDialogModel.ImportVersion>(nameof (SelectedPackage));
      set
      {
        this.SetValue<ImportDialogModel.ImportVersion>(value, nameof (SelectedPackage));
        this.SelectedPackageChanged();
      }
    }

    public bool WithData
    {
      get => this.GetValue<bool>(nameof (WithData));
      set => this.SetValue<bool>(value, nameof (WithData));
    }

    /// <summary>
    /// True only while no installed version is known. Reading it while one is known also sets
    /// WithData to false.
    /// </summary>
    public bool CanImportData
    {
      get
      {
        bool canImportData = !this.m_installedVersion.HasValue;
        if (!canImportData)
          this.WithData = false;
        return canImportData;
      }
    }

    /// <summary>
    /// False when no package is selected.
    /// </summary>
    public bool HasData => this.SelectedPackage?.ContainsData ?? false;

    private void SelectedPackageChanged()
    {
      this.AllowNextChanged();
      this.RaisePropertiesChanged(new string[4]
      {
        "HasData",
        "CanImportData",
        "ShowRootDirSuggestion",
        "RootDirMissing"
      });
      // Data import starts on only for a package with data and no installed version; an update of
      // an installed application starts with it off.
      this.WithData = this.HasData && this.CanImportData;
    }

    private void AllowNextChanged()
    {
      // For example, a selected package with RootDirMissing true keeps Next disabled.
      this.StartPage.AllowNext = this.SelectedPackage != null && !this.RootDirMissing;
    }

    /// <summary>
    /// True only when a root directory is required, RootDir is null and no suggestion exists. For
    /// example, NeedsRootDir true, RootDir null and suggestion "X" gives false, since
    /// ImportPackageAsync can create the folder.
    /// </summary>
    public bool RootDirMissing
    {
      get
      {
        return this.NeedsRootDir && this.RootDir == null &&
               string.IsNullOrWhiteSpace(this.RootDirSuggestion);
      }
    }

    public double ProgressValue
    {
      get => this.GetValue<double>(nameof (ProgressValue));
      set => this.SetValue<double>(value, nameof (ProgressValue));
    }

    public string ProgressMessage1
    {
      get => this.GetValue<string>(nameof (ProgressMessage1));
      set => this.SetValue<string>(value, nameof (ProgressMessage1));
    }

    public string ProgressMessage2
    {
      get => this.GetValue<string>(nameof (ProgressMessage2));
      set => this.SetValue<string>(value, nameof (ProgressMessage2));
    }

    public bool PackageSelected
    {
      get => this.GetValue<bool>(nameof (PackageSelected));
      private set => this.SetValue<bool>(value, nameof (PackageSelected));
    }

    /// <summary>
    /// Null when nothing is installed; otherwise the version after the installed one.
    /// </summary>
    private int? MinVersion
    {
      get
      {
        if (this.m_installedVersion.HasValue)
          return new int?(this.m_installedVersion.Value + 1);
        else return new int?();
      }
    }

    public IntPtr WindowHandle => this.HelperService.Handle;

    /// <summary>
    /// Always false, so the import never sees a cancel request from this sink.
    /// </summary>
    public bool Cancel => false;

    /// <summary>
    /// Reading this property or InvokeRequired throws NotSupportedException.
    /// </summary>
    public IntPtr Handle => throw new NotSupportedException();

    public bool InvokeRequired => throw new NotSupportedException();

    /// <summary>
    /// The caller owns and disposes the returned stream; FileShare.Read lets other readers open the
    /// file at the same time.
    /// </summary>
    public Stream GetPackageStream()
    {
      return string.IsNullOrEmpty(this.m_filename)
        ? Stream.Null
        : new FileStream(this.m_filename, FileMode.Open, FileAccess.Read, FileShare.Read);
    }

    /// <summary>
    /// A cancelled dialog leaves everything as it was. Otherwise state from the previous package is
    /// cleared before the new file is validated.
    /// </summary>
    private void SelectFile()
    {
      if (!OpenFileDialogServiceExtensions.ShowDialog(this.OpenFileDialog))
        return;

      this.NeedsRootDir = false;
      this.AllowChangeRootDir = false;
      this.m_installedVersion = new int?();
      // Clearing the package also disables Next until Validate picks a version.
      this.SelectedPackage = null;
      this.m_filename = this.Filename = FileInfoExtensions.GetFullName(this.OpenFileDialog.File);
      // Removes the previous package's upload before Validate creates a new one; errors are only
      // logged.
      if (!string.IsNullOrEmpty(this.TempFileId))
      {
        try
        {
          this.Addon.Connection.RemoveFile(this.TempFileId, true);
        }
        catch (Exception ex)
        {
          Logging.WriteException(ex);
        }
        finally
        {
          this.TempFileId = null;
        }
      }

      try
      {
        this.Validate();
      }
      catch (Exception ex)
      {
        Logging.WriteException(ex);
        this.HelperService.ShowMessage(ex.Message, tr._("InternalError", Array.Empty<object>()), MessageButton.OK, MessageIcon.Error);
      }
    }

    /// <summary>
    /// Uploads the package and validates it on a worker task behind a wait window, then copies the
    /// result into the bound properties. A failure logs and shows the error and returns before the
    /// package is selected.
    /// </summary>
    private void Validate()
    {
      string message = string.Empty;
      MgmtApplication mgmtApplication = null;
      ImportDialogModel.ImportVersion itemToImport = null;
      try
      {
        ValidateImportResult vir = null;
        Task task = Task.Run(() =>
        {
          try
          {
            // Upload errors are logged, and the validation call below still runs with the current
            // TempFileId.
            using (Stream packageStream = this.GetPackageStream())
              this.TempFileId = this.Addon.Connection.CreateFile("ERP", Guid.NewGuid().ToString() + ".tmp", packageStream);
          }
          catch (Exception ex)
          {
            Logging.WriteException(ex);
          }

          vir = this.Addon.ERPConnection.ValidateImportPackage(this.TempFileId, null);
        });
        WaitWindow.Show(tr._("ImportDialogModelImportWaitMessage", Array.Empty<object>()), task, this.HelperService);
        if (vir.Error != null)
          message = vir.Error.ToString();
        else
        {
          // Only the highest version is considered. For example, with versions 2 and 3 where 3
          // cannot be imported, no package is selected and 3's error is shown, even if 2 is
          // importable.
          ValidateImportVersionResult versionResult = vir.Versions.OrderByDescending<ValidateImportVersionResult, int>(a => a.Version)
            .FirstOrDefault<ValidateImportVersionResult>();
          if (versionResult != null && versionResult.CanImport)
            itemToImport = this.ToImport(versionResult);
          else if (versionResult?.Error != null)
            message = versionResult.Error.ToString();
        }

        // These are assigned before the outcome is known; the no-package branch below clears most
        // of them again.
        this.NeedsRootDir = vir.NeedsRootDir;
        mgmtApplication = this.FindInstalledApplication(vir.ApplicationId);
        this.ApplicationId = vir.ApplicationId;
        this.RootDir = mgmtApplication?.RootDir;
        this.RootDirSuggestion = vir.RootDirSuggestion;
        this.PackageName = vir.PackageName;
      }
      catch (Exception ex)
      {
        Logging.WriteException(ex);
        this.HelperService.ShowMessage(ex.Message, tr._("InternalError", Array.Empty<object>()), MessageButton.OK, MessageIcon.Error);
        return;
      }

      // The application's ImportInformation is non-null here because FindInstalledApplication
      // returns only applications that have it.
      this.m_installedVersion = mgmtApplication?.ImportInformation.Version;
      if (itemToImport == null)
      {
        string text = tr._("ImportDialogModelImportError", Array.Empty<object>());
        // An empty message gives the base text plus a period; otherwise a colon, a blank line and
        // the message follow.
        if (string.IsNullOrWhiteSpace(message))
          text += ".";
        else
          text = text + ":\n\n" + message;
        this.HelperService.ShowMessage(text, tr._("InternalError", Array.Empty<object>()), MessageButton.OK, MessageIcon.Warning);
        // Resets the package state; RootDir, RootDirName, m_filename and TempFileId keep their
        // values.
        this.ApplicationId = null;
        this.Filename = null;
        this.m_installedVersion = new int?();
        this.SelectedPackage = null;
        this.NeedsRootDir = false;
        this.RootDirSuggestion = null;
        this.PackageName = null;
      }
      else
      {
        this.AllowChangeRootDir = mgmtApplication == null ||
                                  !mgmtApplication.IsReadOnly &&
                                  string.IsNullOrEmpty(mgmtApplication.RootDir);
        // Set after m_installedVersion so that the CanImportData and WithData updates in
        // SelectedPackageChanged use the installed version.
        this.SelectedPackage = itemToImport;
        this.PackageSelected = true;
      }
    }

    /// <summary>
    /// Copies a validation result into a bindable version row for SelectedPackage.
    /// </summary>
    private ImportDialogModel.ImportVersion ToImport(ValidateImportVersionResult src)
    {
      return new ImportDialogModel.ImportVersion()
      {
        Version = src.Version,
        ContainsData = src.ContainsData,
        Description = src.Description,
        Copyright = src.Copyright,
        Changelog = src.Changelog
      };
    }

    /// <summary>
    /// Same copy from export metadata, used by Check to fill validList.
    /// </summary>
    private ImportDialogModel.ImportVersion ToImport(ExportMetadataV1 src)
    {
      return new ImportDialogModel.ImportVersion()
      {
        ContainsData = src.ContainsData,
        Version = src.Version,
        Description = src.Description,
        Copyright = src.Copyright,
        Changelog = src.Changelog
      };
    }

    /// <summary>
    /// Returns the first cached application whose import information carries the given export id,
    /// or null. Applications without import information are skipped.
    /// </summary>
    private MgmtApplication FindInstalledApplication(string exportId)
    {
      MgmtApplication installedApplication = null;
      foreach (MgmtApplication mgmtApplication in this.ElementCache
                 .GetMgmtApplications().Where<MgmtApplication>(a => a
                 .ImportInformation != null))
      {
        if (mgmtApplication.ImportInformation.ExportID == exportId)
        {
          installedApplication = mgmtApplication;
          break;
        }
      }

      return installedApplication;
    }

    /// <summary>
    /// Called by the import through this IProgressStatus sink; it sets the bound properties
    /// directly.
    /// </summary>
    public void Status(double val, string line1, string line2, bool force)
    {
      this.ProgressValue = val;
      this.ProgressMessage1 = line1;
      this.ProgressMessage2 = line2;
    }

    /// <summary>
    /// These four members forward to HelperService so the import can run work through this sink.
    /// </summary>
    public void Invoke(Action action) => this.HelperService.Invoke(action);

    public T Invoke<T>(Func<T> action) => this.HelperService.Invoke<T>(action);

    public Task InvokeAsync(Action action) => this.HelperService.InvokeAsync(action);

    public Task<T> InvokeAsync<T>(Func<T> action) => this.HelperService.InvokeAsync<T>(action);

    /// <summary>
    /// After the warning check, opens a single-folder picker that starts at the current root
    /// directory; cancelling leaves RootDir unchanged. The picked link is turned into an id, and
    /// MAIN becomes null, so the top level counts as no root directory.
    /// </summary>
    private void SelectFolder()
    {
      if (!this.ShowWarnMessageRootDir())
        return;

      string validLink = DMSHelper.ToValidLink(this.ElementCache.DMSConnection, this.RootDir);
      Connection dmsConnection = this.ElementCache.DMSConnection;
      OpenFileResult openFileResult = Helper.MelveVo.OpenFile(new OpenFileRequest()
      {
        MultiSelection = false,
        RootConnection = dmsConnection.URI.ToString(),
        InitialDirectory = validLink,
        SelectFolder = true,
        ParentWindow = this.HelperService
      });
      if (openFileResult.SelectedFiles == null)
        return;

      string id = DMSHelper.LinkToId(this.ElementCache.DMSConnection,
        openFileResult.SelectedFiles.FirstOrDefault<SelectedFile>()
        .FileLink, this.ElementCache.Addon.ERPConnection);
      if (id == "MAIN")
        id = null;
      this.RootDir = id;
      this.UpdateFolder();
    }

    /// <summary>
    /// Asks only when a root directory is already set and no earlier Yes was given. One Yes
    /// suppresses the question for the rest of this dialog; No blocks the change.
    /// </summary>
    private bool ShowWarnMessageRootDir()
    {
      if (this.m_rootDirWarnShown || string.IsNullOrEmpty(this.RootDir))
        return true;
      bool confirmed = this.HelperService.ShowMessage(
                    tr._("ImportDialogModelRootDirWarning", Array.Empty<object>()),
                    tr._("ImportDialogModelRootDirTitle", Array.Empty<object>()), MessageButton.YesNo,
                    MessageIcon.Warning) ==
                  MessageResult.Yes;
      if (confirmed)
        this.m_rootDirWarnShown = true;
      return confirmed;
    }

    /// <summary>
    /// Shows path, slash and name of the linked folder, or the NotAvailable text when the link does
    /// not resolve; an empty RootDir shows nothing.
    /// </summary>
    private void UpdateFolder()
    {
      if (string.IsNullOrEmpty(this.RootDir))
      {
        this.RootDirName = string.Empty;
      }
      else
      {
        FolderInfo dmsLinkFolder = DMSHelper.GetFolderFromDMSLink(this.ElementCache.DMSConnection, this.RootDir);
        if (dmsLinkFolder != null)
          this.RootDirName = dmsLinkFolder.Path + "/" + dmsLinkFolder.Name;
        else
          this.RootDirName = tr._("NotAvailable", Array.Empty<object>());
      }
    }

    /// <summary>
    /// Needs the same confirmation as picking a folder; the RootDir setter clears the name too, and
    /// it is then set to null.
    /// </summary>
    private void ClearRootdir()
    {
      if (!this.ShowWarnMessageRootDir())
        return;

      this.RootDir = null;
      this.RootDirName = null;
    }

    /// <summary>
    /// Removes a temporary upload that no import or new selection has removed yet; errors are
    /// logged and the id is cleared.
    /// </summary>
    public void Dispose()
    {
      if (string.IsNullOrEmpty(this.TempFileId))
        return;
      try
      {
        this.Addon.Connection.RemoveFile(this.TempFileId, true);
      }
      catch (Exception ex)
      {
        Logging.WriteException(ex);
      }
      finally
      {
        this.TempFileId = null;
      }
    }

    /// <summary>
    /// Set once the user confirms replacing an existing root directory.
    /// </summary>
    private bool m_rootDirWarnShown;

    /// <summary>
    /// One importable package version as shown in the wizard, built by the ToImport overloads from
    /// validation results or export metadata.
    /// </summary>
    public class ImportVersion : ViewModelBase
    {
      public ImportVersion()
      {
      }

      public bool ContainsData
      {
        get => this.GetValue<bool>(nameof (ContainsData));
        set => this.SetValue<bool>(value, nameof (ContainsData));
      }

      public string Description
      {
        get => this.GetValue<string>(nameof (Description));
        set => this.SetValue<string>(value, nameof (Description));
      }

      public string Changelog
      {
        get => this.GetValue<string>(nameof (Changelog));
        set => this.SetValue<string>(value, nameof (Changelog));
      }

      public string Copyright
      {
        get => this.GetValue<string>(nameof (Copyright));
        set => this.SetValue<string>(value, nameof (Copyright));
      }

      public int Version
      {
        get => this.GetValue<int>(nameof (Version));
        set => this.SetValue<int>(value, nameof (Version));
      }
    }
  }
}
