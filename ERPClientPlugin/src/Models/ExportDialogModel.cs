/*
 * Drives the dialog that exports an ERP schema to a .ddf file. Init runs first: it loads the
 * application and its dependents on a background task, refuses export when other schemas depend on
 * it, and builds AppModel. ExportCommand then runs DoExport, which checks the permission options,
 * asks for a target file (remembering its folder per server and application), saves pending edits,
 * asks the server to build the export, and hands off to Download, which streams the result to
 * disk. Progress and errors are shown through wait windows and the helper service.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Models;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelnoTec.SME.GUI;
using System.IO;
using System.Windows;
using System.Security.Principal;
using MelnoTec.Common.Dynamic;
using MelnoTec.DMS.ClientPlugin.ERP.Properties;
using System.Xml.Serialization;
using DevExpress.Xpf.Grid;
using MelnoTec.SME.SharedTypes;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    class ExportDialogModel : ViewModelBase
    {

        /// <summary>
        /// Source of the element cache, the ERP connection and the helper service used for the wait
        /// window in Init; set once in the constructor.
        /// </summary>
        private AppManagementModel m_appModel;

        /// <summary>
        /// Status shown by the wait window in Init only; DoExport creates its own status object.
        /// </summary>
        private WaitWindowStatus m_waitStatus = new WaitWindowStatus();

        public ExportDialogModel(AppManagementModel appModel)
        {
            m_appModel = appModel;
            ExportCommand = new DelegateCommand(DoExport);
        }

        public DelegateCommand ExportCommand { get; private set; }

        /// <summary>
        /// Resolved on each access through the element cache's addon, so it follows whatever
        /// connection the cache holds at that moment.
        /// </summary>
        private ERPConnection ERPConnection => m_appModel.ElementCache.Addon.ERPConnection;

        public MgmtExportAppModel AppModel
        {
            get => GetValue<MgmtExportAppModel>();
            set => SetValue(value);
        }

        /// <summary>
        /// Returns false when the dialog should not open, either because other schemas depend on
        /// appId or because loading failed; returns true once AppModel has been set.
        /// </summary>
        public bool Init(int appId)
        {

            try
            {
                MgmtApplication[] apps = null;
                // apps is assigned inside the background task and read right after
                // WaitWindow.Show, which receives that task.
                Task loadTask = Task.Run(() =>
                {
                    apps = ERPConnection.GetDependentApplications(appId);
                });

                m_waitStatus.WaitMessage = tr._("Abhängige Schematas werden bestimmt...");

                WaitWindow.Show(m_waitStatus, loadTask, m_appModel.HelperService);

                // The code treats the first entry as the schema itself and the rest as dependents,
                // so more than one entry blocks the export and Skip(1) lists only the dependents;
                // for example, three entries report two dependent names.
                if (apps.Length > 1)
                {
                    HelperService.ShowMessage(tr._("Das Schema kann nicht exportiert werden, da weitere Schemas davon abhängen: {0}", string.Join(", ", apps.Skip(1).Select(a => a.DisplayName))), tr._("Export nicht möglich"), MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }

                // A null or empty result makes Length or First throw, and the catch below reports
                // it as an export failure.
                var app = apps.First();

                // HelperService is passed as a delegate, so it is resolved each time the export
                // model calls it.
                this.AppModel = new MgmtExportAppModel(app, true, m_appModel.ElementCache, () => this.HelperService);

            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                HelperService.ShowMessage(ex.Message, tr._("Export nicht möglich"), MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        private ISaveFileDialogService SaveFileService => this.GetService<ISaveFileDialogService>();

        private ISMEHelperService HelperService => this.GetService<ISMEHelperService>();

        /// <summary>
        /// Runs the export in order: option checks, choice of target file, then a background task
        /// that saves pending changes, triggers the server export and downloads the bundle.
        /// </summary>
        private void DoExport()
        {
            // A writable schema must either keep permissions on the server or carry them in the
            // package; with neither option set the export stops here. Read-only schemas skip this
            // check and the next one.
            if (!this.AppModel.IsReadOnly && !this.AppModel.KeepPermissionInServer && !this.AppModel.EditPermissionInPackage)
            {
                this.HelperService.ShowMessage(tr._("Es können keine Berechtigungen exportiert werden, weder in den Server, noch in die Datendatei."), tr._("Export nicht möglich"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }


            // When server permissions are not kept, the user must answer Yes to the overwrite
            // warning; any other answer cancels the export.
            if (!this.AppModel.IsReadOnly && !this.AppModel.KeepPermissionInServer && this.HelperService.ShowMessage(tr._("Die Berechtigungen werden in allen Datensätzen und Datumsständen für alle Rollen und für alle User überschrieben."), tr._("Export durchführen?"), MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
            {
                return;
            }

            this.SaveFileService.Filter = tr._("ERP Schemadefinition (*.ddf)") + "|*.ddf";

            this.SaveFileService.DefaultFileName = this.AppModel.DisplayName + tr._(" - Datendefinition vom ") + this.AppModel.Version.ToString() + ".ddf";

            // The last used folder is stored per connection URI and application id, for example
            // under the key erp_export_path_42 for application 42; a missing connection address
            // passes null.
            var path = ConfigHelper.GetConfigurationFallback(this.m_appModel.ElementCache.Addon?.Connection?.URI?.ToString(), null, "erp_export_path_" + this.AppModel.ApplicationId);

            if (!string.IsNullOrEmpty(path))
            {
                this.SaveFileService.InitialDirectory = path;
            }

            if (this.SaveFileService.ShowDialog())
            {
                var filename = this.SaveFileService.GetFullFileName();
                // Only a non-empty file name is logged, and only then is its folder stored for the
                // next export.
                if (!string.IsNullOrEmpty(filename))
                {
                    Logging.WriteInfo(tr._("ERP Schema {0} Version {1} wird unter {2} exportiert"), this.AppModel.DisplayName, this.AppModel.Version.ToString(), filename);
                    var rootdir = Path.GetDirectoryName(filename);
                    ConfigHelper.SetConfigurationFallback(this.m_appModel.ElementCache.Addon?.Connection?.URI?.ToString(), null, "erp_export_path_" + this.AppModel.ApplicationId, rootdir);
                }


                try
                {
                    var status = new WaitWindowStatus();
                    status.WaitMessage = tr._("Exportdefinition wird vorbereitet...");
                    var pwin = new WaitWindowProgressModel(status, this.HelperService);

                    // Saving runs outside the inner try, while export and download errors are
                    // caught inside the task, shown to the user and reported on the progress
                    // display.
                    Task exportTask = Task.Run(async () =>
                    {
                        // Pending edits are saved first and AppModel is reloaded from the saved
                        // result, so the export request uses the stored definition.
                        if (this.AppModel.HasChanged)
                        {
                            var appsave = this.AppModel.GetApplication();

                            appsave = await this.m_appModel.ElementCache.SaveApplication(appsave, new WaitWindowProgressModel(status, this.HelperService));
                            this.AppModel.Reload(appsave);
                        }

                        try
                        {
                            // Both permission flags are passed negated: EditPermissionInPackage
                            // false sends true as the third argument, and KeepPermissionInServer
                            // false sends true as the fourth.
                            await this.m_appModel.ElementCache.Addon.ERPConnection.PerformExport(this.AppModel.Id, this.AppModel.WithData, !this.AppModel.EditPermissionInPackage, !this.AppModel.KeepPermissionInServer, this.AppModel.RootDirSuggestion, pwin);
                            this.Download(pwin, filename);

                        }
                        catch (Exception ex)
                        {
                            HelperService.ShowMessage(ex.Unwrap().Message, tr._("Export nicht möglich"));

                            // The progress update goes through HelperService.Invoke, while
                            // ShowMessage above is called directly from the background task.
                            HelperService.Invoke(() => pwin.Status(0, tr._("Fehler beim Export")));
                        }
                    });

                    WaitWindow.Show(status, exportTask, this.HelperService);

                    // The cache is refreshed and the dialog closed with a true result after the
                    // wait window returns, even when the inner catch handled an export error.
                    this.m_appModel.ElementCache.Refresh();

                    this.HelperService.CurrentWindow.DialogResult = true;
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                    this.HelperService.ShowMessage(ex.Message, tr._("Export nicht möglich"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }



        /// <summary>
        /// Fetches the prepared export bundle for AppModel.Id from the server and copies the stream
        /// into fileName, creating or overwriting the file; both streams are disposed even if the
        /// copy throws.
        /// </summary>
        private void Download(IProgressStatus pwin, string fileName)
        {
            pwin.Status(-1, tr._("Exportbundle wird angefordert..."));

            using (var stream = this.ERPConnection.GetExportData(this.AppModel.Id))
            {
                pwin.Status(-1, tr._("Exportbundle wird heruntergeladen..."));
                using (var target = new FileStream(fileName, FileMode.Create))
                {
                    stream.CopyTo(target);
                }
            }



        }

        /// <summary>
        /// Fixed tooltip text for the package option; unlike the messages above, it is not passed
        /// through tr._.
        /// </summary>
        public string TooltipPackage => "Das Schema kann als Grunderweiterung in die lokale Datenbank des Klienten importiert werden.";

        public string TooltipServer => "Das Schema kann direkt auf den ERP Server importiert werden. Die Definition wird entpackt und auf die Datenbank des Servers abgebildet. Es werden keine Datenwerte in Datenbank überschrieben, außer beim Schemaupdate wo die Werte der Felder Authorisierungsstatus, Faktenstatus, Freigabe-Kennzeichen, Löschkennzeichen und Sperre-Kennzeichen bei vorhandenen Datensätzen mit NULL überschrieben werden.";



    }

}
