/*
 * Backs the editor for one managed ERP application. It wraps a MgmtApplication in an
 * EditMgmtAppModel, exposes its status, icon and history state for binding, and runs the save,
 * revert, import reset, icon, translation template and protection commands. Long server calls run
 * through ElementCache on a thread-pool task shown in a WaitWindow, and each result goes back
 * through SetApplication, which reloads the wrapper and re-raises the derived properties. The
 * phone, action and dashboard view lists are built once by walking the view-group tree from
 * Application.RootViewGroupId. Their editors share CreateModel, which settles unsaved changes
 * before a dialog opens.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Microsoft.Win32;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.XtraReports.UI;
using Newtonsoft.Json;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Models.Configuration;
using MelnoTec.DMS.ClientPlugin.ERP.TreeItems;
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Util;
using MelnoTec.SME.GUI;
using MelnoTec.SME.GUI.Models;
using MelnoTec.SME.GUI.Views;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using MelnoTec.DMS.Connection;
using MelnoTec.Reporting;
using MelnoTec.DMS.ClientPlugin.ERP.Configuration;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.API;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	internal class MgmtEditAppModel : ViewModelBase, IDisposable
	{
		/// <summary>
		/// Guards m_scriptTreeItems, so that Reload clearing the cache and the ScriptTreeItems
		/// getter rebuilding it do not interleave.
		/// </summary>
		private object m_lockObject = new object();

		private MgmtApplicationItem m_treeItem;
        private AppManagementModel m_appModel;

		/// <summary>
		/// ElementCache must be assigned before SetApplication, because the new EditMgmtAppModel
		/// receives it. SetApplication must run before the Fill calls, which read
		/// Application.RootViewGroupId. The final Reload raises the derived properties again once
		/// the commands exist.
		/// </summary>
		public MgmtEditAppModel(MgmtCache elementCache, MgmtApplication app, AppManagementModel appModel, MgmtApplicationItem treeItem)
		{
            ElementCache = elementCache;
			InExport = false;
			m_appModel = appModel;
			m_treeItem = treeItem;

            SetApplication(app);

            SaveCommand = new DelegateCommand(PerformSave, CanPerformSave);
			RevertCommand = new DelegateCommand(PerformRevert, CanPerformRevert);
            // Can-execute is taken from the CanResetImport property, which Reload re-raises after
            // each application change.
            ResetImportCommand = new DelegateCommand(PerformResetImport, () => CanResetImport);

            SelectIconCommand = new DelegateCommand<MouseButtonEventArgs>(DoSelectIcon);

			EditPhoneConfigCommand = new DelegateCommand(DoEditPhoneConfig, CanEditPhoneConfig);
			EditActionViewCommand = new DelegateCommand(DoEditActionView, CanEditActionView);
			EditDashboardViewCommand = new DelegateCommand(DoEditDashboardView, CanEditDashboardView);
			// Creating the translation template is allowed only for applications that are not
			// read-only.
			CreatePOTCommand = new DelegateCommand(DownlodPOT, () => !IsReadOnly);

			FillPhoneInfos();
			FillActionsViews();
			FillDashboardViews();

			Reload();
		}

        public MgmtCache ElementCache { get; private set; }

        public string IconName
        {
            get { return GetValue<string>(); }
            set { SetValue<string>(value); }
        }

        /// <summary>
        /// Builds the bound icon name from the application's own icon plus a state suffix. Exported
        /// takes precedence over imported; for example, icon "Report_16" on an exported app becomes
        /// "Report_16_exp". Without an own icon, a fixed state icon is used instead.
        /// </summary>
        private void SetImage()
        {
			if(! string.IsNullOrEmpty(Application.IconName))
			{
				string imageName = Application.IconName;
				if(IsExported)
				{
					imageName += "_exp";
				}
				else
				if(IsImported)
				{
					imageName += "_imp";
				}

				IconName = imageName;
			}
			else
			if(IsExported)
			{
				IconName = "AppExport_16";
			}
			else
			if(IsImported)
			{
                IconName = "AppImport_16";
			}
			else
			{
				IconName = "Application_16";
			}
		}

        /// <summary>
        /// Reports read-only when no application is set, which is the state after Dispose.
        /// </summary>
        public bool IsReadOnly
        {
            get { return Application?.IsReadOnly ?? true; }
        }

        /// <summary>
        /// Like IsReadOnly, this reports true when no application is set.
        /// </summary>
        public bool PermissionDenied
        {
            get { return Application?.PermissionDenied ?? true; }
        }

        public bool InExport { get; set; }

        /// <summary>
        /// Refreshes everything derived from Application after it was created, reloaded or
        /// reverted. The script tree cache is cleared under the lock before ScriptTreeItems is
        /// raised, so the binding rebuilds the tree from the current application.
        /// </summary>
        public void Reload()
        {
			RaisePropertyChanged(nameof(Status));
			RaisePropertyChanged(nameof(ExportChanged));
			RaisePropertyChanged(nameof(HasExportHistory));
			RaisePropertyChanged(nameof(HasImportHistory));
			RaisePropertyChanged(nameof(IconName));
			RaisePropertyChanged(nameof(CanResetImport));

			RaisePropertyChanged(nameof(ShowProtectionMenu));
			RaisePropertyChanged("ShowDeactivateProtectionMenu");
			RaisePropertyChanged("ShowActivateProtectionMenu");

			if (Application.ExportInformation != null)
			{
				// Selects the newest history entry. For versions 1, 3 and 2, entry 3 is selected.
				// Without export information, the previous selection is kept.
				SelectedVersion = Application.ExportInformation?.History?.OrderByDescending((a) => a.Version)?.FirstOrDefault();
			}

			SetImage();

			lock (m_lockObject)
			{
				m_scriptTreeItems = null;
			}

			RaisePropertyChanged(nameof(ScriptTreeItems));
		}

		/// <summary>
		/// Exported takes precedence over imported; each of the three states then splits on the
		/// read-only flag.
		/// </summary>
		public string Status
		{
			get
			{
				if (IsExported)
				{
					if (IsReadOnly)
					{
						return tr._("Changed to export (read only)");
					}
					else
					{
						return tr._("Changed to export");
					}
				}
				else
				if (IsImported)
				{
					if (IsReadOnly)
					{
						return tr._("State of imported (read only)");
					}
					else
					{
						return tr._("State of unchanged import");
					}
				}
				else
				{
					if (IsReadOnly)
					{
                        return tr._("State unchanged / Locked by user (read only)");
					}
					else
					{
						return tr._("State unchanged");
					}
				}
			}
		}

		/// <summary>
		/// True when the export information flags a change, or when the imported version differs
		/// from the current one. For example, imported version 4 with application version 5 gives
		/// true.
		/// </summary>
		public bool ExportChanged
		{
			get
			{
				if(Application.ExportInformation?.HasChanged ?? false)
				{
					return true;
				}

				if(Application.ImportInformation.Version != Application.Version)
				{
					return true;
				}

				return false;
			}
		}

		public bool IsExported
		{
			get
			{
				return Application.IsExported;
			}
		}

		/// <summary>
		/// Read from the application's read-only flag, so while an application is set this always
		/// equals IsReadOnly.
		/// </summary>
		public bool IsImported
		{
			get
			{
				return Application.IsReadOnly;
			}
		}

		public bool HasImportHistory
		{
			get
			{
				return Application.ImportInformation?.History?.Any() ?? false;
			}
		}

		public bool HasExportHistory
		{
			get
			{
				return Application.ExportInformation?.History?.Any() ?? false;
			}
		}

		public DelegateCommand SaveCommand { get; private set; }

		public DelegateCommand RevertCommand { get; private set; }

        public DelegateCommand ResetImportCommand { get; private set; }

		public DelegateCommand<MouseButtonEventArgs> SelectIconCommand { get; private set; }

		public ISMEHelperService HelperService
		{
			get { return this.GetService<ISMEHelperService>(); }
		}

		/// <summary>
		/// Replaced only by SetApplication (first call) and by Dispose; later changes reload the
		/// same instance.
		/// </summary>
		public EditMgmtAppModel Application
		{
			get { return GetValue<EditMgmtAppModel>(); }
			private set { SetValue<EditMgmtAppModel>(value); }
		}

		/// <summary>
		/// Drives the can-execute state of both Save and Revert.
		/// </summary>
		public bool HasChanges
		{
			get { return Application.HasChanges; }
		}

		public MgmtExportHistoryEntry SelectedVersion
		{
			get { return GetValue<MgmtExportHistoryEntry>(); }
			set { SetValue<MgmtExportHistoryEntry>(value); }
		}

		private bool CanPerformSave()
		{
			return HasChanges;
		}

		private bool CanPerformRevert()
		{
			return HasChanges;
		}

		/// <summary>
		/// The first call creates the editable wrapper; later calls reload the existing instance,
		/// so bindings keep pointing at the same object. Either way the derived properties are
		/// refreshed afterwards.
		/// </summary>
		public void SetApplication(MgmtApplication app)
        {
			if(Application == null)
			{
				Application = new EditMgmtAppModel(this, ElementCache, app);
			}
			else
			{
				Application.Reload(app);
			}

			Reload();
		}

		private void PerformSave()
		{
			PerformConfirmedSave();
		}

		/// <summary>
		/// Returns whether the save went through, so that CreateModel can stop before opening an
		/// editor. If removing unknown users reports false, the method stops without saving. On
		/// success, the application returned by the server replaces the state of both this model
		/// and the tree item.
		/// </summary>
		private bool PerformConfirmedSave()
		{
            try
            {
                if (!Application.CredModel.RemoveUnknownUsers())
                {
                    return false;
                }

                Application.CredModel.WarnIfUnusedCredObject();

                MgmtApplication erpApp = Application.GetApplication();

                WaitWindowStatus windowStatus = new WaitWindowStatus();

                windowStatus.WaitMessage = tr._("Saving...");
                
                // The lambda replaces erpApp with the saved application. SetApplication below
                // reads that variable after WaitWindow.Show returns.
                var waitTask = Task.Run(async () =>
                  {
                      erpApp = await ElementCache.SaveApplication(erpApp, new WaitWindowProgressModel(windowStatus, m_appModel.HelperService));
                      ElementCache.Addon.ResetCredObjects();
                  });

                WaitWindow.Show(windowStatus, waitTask, m_appModel.HelperService);

                SetApplication(erpApp);
                m_treeItem.SetApplication(erpApp);

                return true;
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                HelperService.ShowMessage(tr._("Fehler beim Speichern:{0}", ex.Message), tr._("DMS ERP Plugin"), MessageButton.OK, MessageIcon.Error);
                ElementCache.RefreshCounters(Application.Id, false);
                Application.AppCounters.RefreshCounterValues(ElementCache.GetApplicationCounter(Application.Id), true);
                return false;
            }
		}

		/// <summary>
		/// Discards the wrapper's edits by reloading it, then refreshes the derived properties and
		/// the script tree.
		/// </summary>
		private void PerformRevert()
		{
            Application?.Reload();

			Reload();
        }

        /// <summary>
        /// Only read-only applications whose import information is not locked can be reset. A
        /// missing application or missing import information makes the nullable negation null, and
        /// the ?? turns that into false.
        /// </summary>
        public bool CanResetImport
        {
            get
            {
                if(! IsReadOnly)
                {
                    return false;
                }

                return ! Application?.ImportInformation?.IsLocked ?? false;
            }
        }

        /// <summary>
        /// After a Yes, the reset runs on the thread pool. A null result keeps the current
        /// application, but the tree is reloaded in either case. Errors thrown through
        /// WaitWindow.Show are logged and shown, not rethrown.
        /// </summary>
        private void PerformResetImport()
        {
            if(HelperService.Show(tr._($"Soll für die Anwendung die Importinformation zurückgesetzt werden? Hierbei wird auch der Counterwert der Anwendung zurückgesetzt."), tr._("Frage"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                MgmtApplication res = null;

                var waitTask = Task.Run(() =>
                {
                    res = m_appModel.ElementCache.ResetImportInformation(Application.Id);
                });

                WaitWindowStatus windowStatus = new WaitWindowStatus();

                windowStatus.WaitMessage = tr._("Aktualisiere...");
                
                try
                {
                    WaitWindow.Show(windowStatus, waitTask, HelperService);

                    if(res != null)
                    {
                        SetApplication(res);
                    }

                    m_appModel.ReloadTree();
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                    HelperService.Show(tr._("Exportfehler!\n{0}", ex.Message), tr._("DMS ERP Plugin"), MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        /// <summary>
        /// Reacts only to a left-button press; null arguments are ignored. The dialog edits both
        /// the display name and the icon, and only a confirmed dialog writes them back and rebuilds
        /// the bound icon name.
        /// </summary>
        private void DoSelectIcon(MouseButtonEventArgs args)
		{
			if(args == null)
			{
				return;
			}

			if (args.ButtonState == MouseButtonState.Pressed && args.ChangedButton == MouseButton.Left)
			{
				IconNameSelection iconDialog = new IconNameSelection();
				IconNameSelectionModel model = new IconNameSelectionModel(Application.IconName, iconDialog, true);
                model.WithNameEditor = true;
                model.Name = Application.DisplayName;
                iconDialog.DataContext = model;
				if (HelperService.HostDialog(iconDialog).GetValueOrDefault())
				{
                    Application.DisplayName = model.Name;
					Application.IconName = model.SelectedIconName;
					SetImage();
				}
			}
		}

		/// <summary>
		/// Filled once in the constructor; Reload and SetApplication do not rebuild it.
		/// </summary>
		public ObservableCollection<PhoneViewInfo> PhoneViews { get; private set; }

		public PhoneViewInfo SelectedPhoneView
		{
			get { return GetValue<PhoneViewInfo>(); }
			set { SetValue<PhoneViewInfo>(value); }
		}

		public DelegateCommand EditPhoneConfigCommand { get; private set; }

        /// <summary>
        /// Editing needs a selected entry whose view is not read-only.
        /// </summary>
        private bool CanEditPhoneConfig()
        {
			return SelectedPhoneView != null && ! SelectedPhoneView.View.IsReadOnly;
        }

		/// <summary>
		/// CreateModel may save or revert first, or return null to cancel. After a confirmed
		/// dialog, the edited data info and config replace the values in the selected entry. The
		/// as-cast yields null if GetConfig returns another type.
		/// </summary>
		private void DoEditPhoneConfig()
		{
			MgmtEditViewPartModel viewModel = CreateModel(SelectedPhoneView.View.Group.Id);
			if(viewModel == null)
			{
				return;
			}

			EditPhoneConfig editDialog = new EditPhoneConfig();
			editDialog.DataContext = viewModel;

			if (HelperService.HostDialog(editDialog).GetValueOrDefault())
			{
				SelectedPhoneView.DataInfo = viewModel.PhoneConfigModel.DataInfo;
                SelectedPhoneView.Config = viewModel.PhoneConfigModel.GetConfig() as PhoneConfig;
			}
		}

		/// <summary>
		/// Looks up the view for the group, then its data source. When both a table and an
		/// interface id are set, the interface wrapper wins because it is assigned last. Unsaved
		/// changes are only asked about once a data source exists: Yes saves and aborts if saving
		/// fails, No reverts and logs revert errors, and any other answer returns null.
		/// </summary>
		private MgmtEditViewPartModel CreateModel(int groupId)
		{
			MgmtView view = ElementCache.GetView(groupId);
			if (view == null)
			{
				return null;
			}

			MgmtTableWrapperBase data = null;

			if (view.TableId.HasValue)
			{

				MgmtTable table = ElementCache.GetTables(view.TableId.Value).FirstOrDefault();
				if (table != null)
				{
					data = new MgmtTableWrapper(table, ElementCache);
				}
			}

			if (view.InterfaceId.HasValue)
			{
				MgmtInterface table = ElementCache.GetInterfaces(view.InterfaceId.Value).FirstOrDefault();
				if (table != null)
				{
					data = new MgmtInterfaceWrapper(table, ElementCache);
				}
			}

			if (data == null)
			{
				return null;
			}

			if (HasChanges)
			{
				MessageResult result = (HelperService?.ShowMessage(tr._("Es sind ungesicherte Änderungen vorhanden.\nSollen diese Änderungen nachgedacht werden oder soll der Speicherstand zurückgesetzt werden?"), tr._("ERP Anwendung"), MessageButton.YesNoCancel, MessageIcon.Warning, MessageResult.Cancel)).GetValueOrDefault();
				if (result == MessageResult.Yes)
				{
					if (!PerformConfirmedSave())
					{
						return null;
					}
				}
				else
				if (result == MessageResult.No)
				{
					try
					{
						PerformRevert();
					}
					catch (Exception ex)
					{
						Logging.WriteException(ex);
					}
				}
				else
				{
					return null;
				}
			}

			MgmtEditViewPartModel viewModel = new MgmtEditViewPartModel(ElementCache, view, data);

			return viewModel;
		}

		/// <summary>
		/// The walk starts at the application's root view group with an empty path.
		/// </summary>
		private void FillPhoneInfos()
		{
			PhoneViews = new ObservableCollection<PhoneViewInfo>();

			FillPhoneInfos(Application.RootViewGroupId, string.Empty);
		}

		/// <summary>
		/// Groups without a view are descended into, with their name and a slash added to the path.
		/// For example, group "Sales" with view group "Orders" inside gives the Path
		/// "Sales/Orders". Only views with at least one link-typed column, and without a parseable
		/// scheduler section, are listed.
		/// </summary>
		private void FillPhoneInfos(int parentGroupId, string path)
		{
			foreach(MgmtViewGroup group in ElementCache.GetMgmtViewGroupsByParent(parentGroupId))
			{
				if (!group.HasView)
				{
					FillPhoneInfos(group.Id, path + group.DisplayName + "/");
					continue;
				}

				MgmtView view = ElementCache.GetView(group.Id);

				// The link type can come from either the interface field or the table column of a
				// column.
				if(!view.Columns.Any(a => ((a.InterfaceField?.Type == ERPDataType.Link) || (a.TableColumn?.Type == ERPDataType.Link))))
				{
					continue;
				}

				string configStr = view.ViewConfig.ExtendedConfiguration;
				// The ref argument only changes the local copy of the configuration string, so the
				// view's stored configuration keeps its scheduler section. The next extraction
				// works on the shortened local string.
				string removedStr = Helper.RemovePropertyFromJson("Scheduler", ref configStr);
				if(!string.IsNullOrEmpty(removedStr))
				{
					// Dürfte ein Scheduler der sein
					try
					{
						SchedulerInformation schStruct = JsonConvert.DeserializeObject<SchedulerInformation>(removedStr);
						if(schStruct != null)
						{
							continue;
						}
					}
					catch (Exception ex)
					{
						Logging.WriteException(ex);
					}

				}

				string phoneConfigJson = Helper.RemovePropertyFromJson("PhoneConfig", ref configStr);

				PhoneConfig phoneConfig = null;
				if (!string.IsNullOrWhiteSpace(phoneConfigJson))
				{
					phoneConfig = JsonConvert.DeserializeObject<PhoneConfig>(phoneConfigJson);
				}

				// A missing or blank phone section falls back to a default configuration.
				if (phoneConfig == null)
				{
					phoneConfig = new PhoneConfig();
				}

				PhoneViewInfo info = new PhoneViewInfo();
				info.ViewGroup = group;
				info.View = view;
				info.Path = path + group.DisplayName;
				info.Config = phoneConfig;
                info.ElementCache = ElementCache;

				// Data info is built only when an info expression is configured, with the same
				// table-then-interface precedence as CreateModel.
				if(!string.IsNullOrEmpty(info.Config.InfoExpression))
				{
					MgmtTableWrapperBase data = null;


					if (view.TableId.HasValue)
					{

						MgmtTable table = ElementCache.GetTables(view.TableId.Value).FirstOrDefault();
						if (table != null)
						{
							data = new MgmtTableWrapper(table, ElementCache);
						}
					}

					if (view.InterfaceId.HasValue)
					{
						MgmtInterface table = ElementCache.GetInterfaces(view.InterfaceId.Value).FirstOrDefault();
						if (table != null)
						{
							data = new MgmtInterfaceWrapper(table, ElementCache);
						}

					}

					if(data != null)
					{
						info.DataInfo = ERPDataInfo.CreateFromTable(data, true, null, true);
					}
				}

				PhoneViews.Add(info);
			}
		}

		/// <summary>
		/// Built once in the constructor from views that have a table which is not a dashboard
		/// table.
		/// </summary>
		public ObservableCollection<DashboardViewInfo> DashboardViews { get; private set; }

		public DashboardViewInfo SelectedDashboardView
		{
			get { return GetValue<DashboardViewInfo>(); }
			set { SetValue<DashboardViewInfo>(value); }
		}


		public ObservableCollection<ActionsViewInfo> ActionViews { get; private set; }

		public ActionsViewInfo SelectedActionView
		{
			get { return GetValue<ActionsViewInfo>(); }
			set { SetValue<ActionsViewInfo>(value); }
		}

		public DelegateCommand EditActionViewCommand { get; private set; }
		public DelegateCommand EditDashboardViewCommand { get; private set; }
		public DelegateCommand CreatePOTCommand { get; private set; }

		public bool CanEditTranslations
		{
			get
			{
				return !IsReadOnly;
			}
		}

		/// <summary>
		/// The template text is created before the file dialog opens, so generation errors are
		/// reported without a dialog. The last used folder is kept in the "template.directory"
		/// setting and is written back only when the chosen folder differs from it.
		/// </summary>
		private void DownlodPOT()
		{
			try
			{
				MgmtApplication erpApp = Application.GetApplication();

				// Die erp Applikation hat keine RootView - aber THIS Application
				erpApp.RootViewGroupId = Application.RootViewGroupId;

				string poText = TranslateHelper.CreatePOTFile(erpApp, ElementCache);

				SaveFileDialog dialog = new SaveFileDialog();
				string directory = ConfigHelper.Config.GetStringSetting("template.directory");
				if (!string.IsNullOrEmpty(directory))
				{
					dialog.InitialDirectory = directory;
				}
				dialog.Filter = tr._("PO-Datei") + " (*.pot)" + "|*.pot";
				dialog.FileName = UtilityFunctions.CreateValidFileSystemName(erpApp.DisplayName + ".pot");
				if (dialog.ShowDialog().GetValueOrDefault())
				{
					System.IO.File.WriteAllText(dialog.FileName, poText);
					string newDir = System.IO.Path.GetDirectoryName(dialog.FileName);
					if ((newDir != null) && (newDir != directory))
					{
						ConfigHelper.Config.SaveStringSetting("template.directory", newDir);
					}
				}
			}
			catch (Exception ex)
			{
				Logging.WriteException(ex);
				HelperService.Show(tr._("Exportfehler!\n{0}", ex.Message), tr._("DMS ERP Plugin"), MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Same rule as phone configs: a selection is needed, and its view must not be read-only.
		/// </summary>
		private bool CanEditActionView()
		{
			return SelectedActionView != null && !SelectedActionView.View.IsReadOnly;
		}


		/// <summary>
		/// A confirmed dialog stores the combined configuration returned by GetConfig(true) in the
		/// selected entry.
		/// </summary>
		private void DoEditActionView()
		{
			MgmtEditViewPartModel viewModel = CreateModel(SelectedActionView.View.Group.Id);
			if (viewModel == null)
			{
				return;
			}

			EditOutlookActions editDialog = new EditOutlookActions();
			editDialog.DataContext = viewModel;

			if (HelperService.HostDialog(editDialog).GetValueOrDefault())
			{
                SelectedActionView.Config = viewModel.OfficeConfigurationModel.GetConfig(true);
			}
		}

		/// <summary>
		/// The edited dashboard JSON is parsed into the selected entry. A parse error is logged,
		/// and it ends up, like a null or empty string, as an empty array.
		/// </summary>
		private void DoEditDashboardView()
		{
			MgmtEditViewPartModel viewModel = CreateModel(SelectedDashboardView.View.Group.Id);
			if (viewModel == null)
			{
				return;
			}

			EditDashboard editDialog = new EditDashboard();
			editDialog.DataContext = viewModel;

			if (HelperService.HostDialog(editDialog).GetValueOrDefault())
			{
				DashboardConfiguration[] config = null;

                try
				{
					string configStr = viewModel.DashboardConfig;
					if (!string.IsNullOrEmpty(configStr))
					{
						config = JsonConvert.DeserializeObject<DashboardConfiguration[]>(configStr);
					}
				}
				catch (Exception ex)
				{
                    Logging.WriteException(ex);
				}

				SelectedDashboardView.Config = config ?? Array.Empty<DashboardConfiguration>();
			}
		}

		/// <summary>
		/// Unlike phone and action views, this does not check View.IsReadOnly.
		/// </summary>
		private bool CanEditDashboardView()
		{
			return SelectedDashboardView != null;
		}

		private void FillActionsViews()
		{
			ActionViews = new ObservableCollection<ActionsViewInfo>();

			FillActionsViews(Application.RootViewGroupId, string.Empty);
		}

		/// <summary>
		/// Uses the same recursive path building as FillPhoneInfos. Each action section is
		/// extracted from the original configuration string on its own, and a parse error in one
		/// section is swallowed, leaving that section at its default. Views with no available
		/// actions and no valid actions in either section are skipped.
		/// </summary>
		private void FillActionsViews(int parentGroupId, string path)
		{
			foreach (MgmtViewGroup group in ElementCache.GetMgmtViewGroupsByParent(parentGroupId))
			{
				if (!group.HasView)
				{
					FillActionsViews(group.Id, path + group.DisplayName + "/");
					continue;
				}

				MgmtView view = ElementCache.GetView(group.Id);

				// Recomputed for every view from the connection's configuration flags. It controls
				// whether reference fields are offered as actions.
				bool showReferenceField = !ElementCache.DMSConnection.Configuration.Infos.Contains(DMSConnection.NO_OUTLOOK_REFERENCE_FIELDS_FOR_ACTIONS);
				IList<OfficeActionDescription> viewActions = OfficeActionDescription.GetViewActions(ElementCache, view, showReferenceField);

				OfficeConfiguration config = new OfficeConfiguration();
				try
				{
					string configStr = view.ViewConfig.ExtendedConfiguration;
					string removedStr = Helper.RemovePropertyFromJson("Outlook", ref configStr);
					if (!string.IsNullOrEmpty(removedStr))
					{
						config.Outlook = JsonConvert.DeserializeObject<OutlookConfig>(removedStr);
					}
				}
				catch (Exception)
				{
				}

				try
				{
					string configStr = view.ViewConfig.ExtendedConfiguration;
					string removedStr = Helper.RemovePropertyFromJson("Office", ref configStr);
					if (!string.IsNullOrEmpty(removedStr))
					{
						config.Office = JsonConvert.DeserializeObject<OfficeConfig>(removedStr);
					}
				}
				catch (Exception)
				{
				}

				// Missing sections get defaults, so the ValidActions check below can read both.
				if (config.Outlook == null)
				{
					config.Outlook = new OutlookConfig();
				}

				if (config.Office == null)
				{
					config.Office = new OfficeConfig();
				}

				if (viewActions.Count == 0 && config.Office.ValidActions.Length == 0 && config.Outlook.ValidActions.Length == 0)
				{
					// Keine Action-Views
					continue;
				}

				ActionsViewInfo info = new ActionsViewInfo();
				info.ViewGroup = group;
				info.View = view;
				info.Path = path + group.DisplayName;
				info.Config = config;
                info.ElementCache = ElementCache;

				ActionViews.Add(info);
			}
		}

		private void FillDashboardViews()
		{
			DashboardViews = new ObservableCollection<DashboardViewInfo>();

			FillDashboardViews(Application.RootViewGroupId, string.Empty);
		}

		/// <summary>
		/// Views without a table id, or whose table is a dashboard table, are skipped. An
		/// unparseable dashboard configuration silently becomes an empty array.
		/// </summary>
		private void FillDashboardViews(int parentGroupId, string path)
		{
			foreach (MgmtViewGroup group in ElementCache.GetMgmtViewGroupsByParent(parentGroupId))
			{
				if (!group.HasView)
				{
					FillDashboardViews(group.Id, path + group.DisplayName + "/");
					continue;
				}

				MgmtView view = ElementCache.GetView(group.Id);
				
				if (view.TableId == null)
				{
					continue;
				}

				if(Helper.IsDashboardTable(ElementCache.GetTables(view.TableId.Value)?.FirstOrDefault()))
				{
					continue;
				}

				DashboardConfiguration[] config = null;
				try
				{
					string configStr = view.DashboardConfig;
					if (!string.IsNullOrEmpty(configStr))
					{
						config = JsonConvert.DeserializeObject<DashboardConfiguration[]>(configStr);
					}
				}
				catch (Exception)
				{
				}

				if (config == null)
				{
					config = Array.Empty<DashboardConfiguration>();
				}

				DashboardViewInfo info = new DashboardViewInfo();
				info.ViewGroup = group;
				info.View = view;
				info.Path = path + group.DisplayName;
				info.Config = config;
                info.ElementCache = ElementCache;

                DashboardViews.Add(info);
			}
		}

		/// <summary>
		/// Lazily built script tree, cleared by Reload and rebuilt by the ScriptTreeItems getter.
		/// </summary>
		private IEnumerable<ERPTreeItem> m_scriptTreeItems = null;

		public bool ShowProtectionMenu
        {
			get { return !IsReadOnly; }
        }

		/// <summary>
		/// ProtectApplication returns the updated application and fills fileData through the ref
		/// argument. Both are read only after WaitWindow.Show. A failure returns early, skipping
		/// the file dialog and the final notification. Returned file data can be saved as an .xdma
		/// file, and a write error there is reported but not rethrown.
		/// </summary>
		[Command]
		public void ActivateProtection()
        {
			MgmtApplication app = null;
			string fileData = null;

			var waitTask = Task.Run(() =>
			{
				app = m_appModel.ElementCache.ProtectApplication(Application.Id, ref fileData);
			});

			WaitWindowStatus windowStatus = new WaitWindowStatus();

			windowStatus.WaitMessage = tr._("App wird geschützt...");

			try
			{
				WaitWindow.Show(windowStatus, waitTask, HelperService);

				if(app != null)
                {
                    SetApplication(app);
                }

				m_appModel.ReloadTree();
			}
			catch (Exception ex)
			{
				Logging.WriteException(ex);
				HelperService.Show(tr._("Die App konnte nicht geschützt oder exportiert werden!\n{0}", ex.Message), tr._("DMS ERP Plugin"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}

			if (!string.IsNullOrEmpty(fileData))
			{
				SaveFileDialog dialog = new SaveFileDialog();

				dialog.Filter = tr._("DMS Applikation") + " (*.xdma)" + "|*.xdma";
				dialog.AddExtension = true;
				dialog.CheckPathExists = true;
				dialog.DefaultExt = ".xdma";
				dialog.OverwritePrompt = true;
				dialog.FileName = UtilityFunctions.SaveUserFilename(Application.DisplayName) + ".xdma";
				dialog.Title = tr._("Applikation für den Mandantentransfer exportieren");

				if (dialog.ShowDialog().GetValueOrDefault())
				{
					try
					{
						System.IO.File.WriteAllText(dialog.FileName, fileData);
                    } 
					catch (Exception ex)
					{
						Logging.WriteException(ex);
						HelperService?.ShowMessage(tr._("Export fehlgeschlagen:\n{0}", ex.Message));
					}
				}
			}

			RaisePropertyChanged(nameof(Application));
		}

		/// <summary>
		/// The contents of the chosen file are passed as the ref input of the same
		/// ProtectApplication call used by ActivateProtection. A read error stops before any server
		/// call. Unlike activation, no file is offered for saving afterwards.
		/// </summary>
		[Command]
		public void ImportProtection()
        {
			OpenFileDialog dialog = new OpenFileDialog();

			dialog.Filter = tr._("DMS Applikation") + " (*.xdma)" + "|*.xdma";
			dialog.Multiselect = false;
			dialog.CheckFileExists = true;
			if (dialog.ShowDialog().GetValueOrDefault())
			{
				string fileData;

				try
				{
					fileData = System.IO.File.ReadAllText(dialog.FileName);
				}
				catch (Exception ex)
				{
					Logging.WriteException(ex);
					HelperService?.ShowMessage(tr._("Beim Lesen der Datei trat ein Fehler auf:\n{0}",ex.Message));
					return;
				}

				MgmtApplication app = null;

                var waitTask = Task.Run(() =>
                {
                    app = m_appModel.ElementCache.ProtectApplication(Application.Id, ref fileData);
                });

                WaitWindowStatus windowStatus = new WaitWindowStatus();

                windowStatus.WaitMessage = tr._("App wird geschützt...");
                
                try
                {
                    WaitWindow.Show(windowStatus, waitTask, HelperService);

                    if (app != null)
                    {
                        SetApplication(app);
                    }

                    m_appModel.ReloadTree();

                    RaisePropertyChanged(nameof(Application));
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                    HelperService.Show(tr._("Die App konnte nicht geschützt oder exportiert werden!\n{0}", ex.Message), tr._("DMS ERP Plugin"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
		}

		/// <summary>
		/// Fetches the protection info string from the ERP connection and offers to save it as an
		/// .xdma file. The application itself is not reloaded.
		/// </summary>
		[Command]
		public void GetProtectionInfo()
		{

			string resultData = null;

			var waitTask = Task.Run(() =>
			{
				resultData = m_appModel.ElementCache.Addon.ERPConnection.GetProtectionInfo(Application.Id);
			});

			WaitWindowStatus windowStatus = new WaitWindowStatus();

			windowStatus.WaitMessage = tr._("Anwendungsinformationen werden gelesen...");

			try
			{
				WaitWindow.Show(windowStatus, waitTask, HelperService);
			}
			catch (Exception ex)
			{
				Logging.WriteException(ex);
				HelperService.Show(tr._("Die App konnte nicht für den Transfer protokolliert werden!\n{0}", ex.Message), tr._("DMS ERP Plugin"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
				return;
			}

			if (!string.IsNullOrEmpty(resultData))
			{
				SaveFileDialog dialog = new SaveFileDialog();

				dialog.Filter = tr._("DMS Applikation") + " (*.xdma)" + "|*.xdma";
				dialog.AddExtension = true;
				dialog.CheckPathExists = true;
				dialog.DefaultExt = ".xdma";
				dialog.OverwritePrompt = true;
				dialog.FileName = UtilityFunctions.SaveUserFilename(Application.DisplayName) + ".xdma";
				dialog.Title = tr._("Applikation für den Mandantentransfer exportieren");

				if (dialog.ShowDialog().GetValueOrDefault())
				{
					try
					{
						System.IO.File.WriteAllText(dialog.FileName, resultData);
					}
					catch (Exception ex)
					{
						Logging.WriteException(ex);
						HelperService?.ShowMessage(tr._("Export fehlgeschlagen:\n{0}", ex.Message));
					}
				}
			}
		}

		/// <summary>
		/// Asks for confirmation, then removes protection on the thread pool. A null result keeps
		/// the current application, while the tree is reloaded in either case.
		/// </summary>
		[Command]
		public void DeactivateProtection()
        {
			if (HelperService.Show(tr._($"Soll der Schutz der App wirklich entfernt werden?"), tr._("Frage"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
			{
				MgmtApplication res = null;

				var waitTask = Task.Run(() =>
				{
					res = m_appModel.ElementCache.UnprotectApplication(Application.Id);
				});

				WaitWindowStatus windowStatus = new WaitWindowStatus();

				windowStatus.WaitMessage = tr._("Saving...");

				try
				{
					WaitWindow.Show(windowStatus, waitTask, HelperService);

					if (res != null)
					{
						SetApplication(res);
					}

					m_appModel.ReloadTree();

					RaisePropertyChanged(nameof(Application));
				}
				catch (Exception ex)
				{
					Logging.WriteException(ex);
					HelperService.Show(tr._("Die App konnte nicht geschützt oder exportiert werden!\n{0}", ex.Message), tr._("DMS ERP Plugin"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
				}
			}
		}

        /// <summary>
        /// Built on first access under the lock: tables sorted by display name, then interfaces in
        /// cache order, then the configuration template's sub items. The result is cached until
        /// Reload clears it.
        /// </summary>
        public IEnumerable<ERPTreeItem> ScriptTreeItems
		{
			get
			{
				lock(m_lockObject)
				{
					if(m_scriptTreeItems == null)
					{
						ObservableCollection<ERPTreeItem> items = new ObservableCollection<ERPTreeItem>();
						foreach (ERPTableTreeItem tableItem in ElementCache.GetApplicationTables(Application.Id).OrderBy((t) => t.DisplayName).Select((t) => new ERPTableTreeItem(new MgmtTableWrapper(t, ElementCache), false)))
						{
							items.Add(tableItem);
						}

						foreach (MgmtInterface iface in ElementCache.GetApplicationInterfaces(Application.Id))
						{
							items.Add(new ERPInterfaceTreeItem(new MgmtInterfaceWrapper(iface, ElementCache)));
						}

						if (Application.ConfigurationTemplateModel != null)
						{
							if (Application.ConfigurationTemplateModel.SubItems?.Any() ?? false)
							{
								foreach (ApplicationConfigItem item in Application.ConfigurationTemplateModel.SubItems)
								{
									items.Add(new ERPConfigTreeItem(item, ElementCache));
								}
							}
						}

						m_scriptTreeItems = items;
					}
				}

				return m_scriptTreeItems;
			}
		}


		#region IDisposable Support
		private bool disposedValue = false;

		/// <summary>
		/// A second call does nothing. Disposing clears Application, after which IsReadOnly and
		/// PermissionDenied report true.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					Application?.Dispose();
					Application = null;
				}

				disposedValue = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
		}

        #endregion

        /// <summary>
        /// One listed phone view, with its group, view, slash-separated path and parsed
        /// configuration. The editor replaces Config and DataInfo here after a confirmed dialog.
        /// </summary>
        public class PhoneViewInfo : ViewModelBase
        {
            public PhoneViewInfo()
            {
            }

            public MgmtViewGroup ViewGroup
            {
                get { return GetValue<MgmtViewGroup>(); }
                set { SetValue<MgmtViewGroup>(value); }
            }

            public MgmtView View
            {
				get { return GetValue<MgmtView>(); }
				set { SetValue<MgmtView>(value); }
			}

            public string Path
            {
                get { return GetValue<string>(); }
                set { SetValue<string>(value); }
            }

            public PhoneConfig Config
            {
                get { return GetValue<PhoneConfig>(); }
                set { SetValue<PhoneConfig>(value); }
            }

            public ERPDataInfo DataInfo
			{
                get { return GetValue<ERPDataInfo>(); }
                set { SetValue<ERPDataInfo>(value); }
            }

			public MgmtCache ElementCache
			{
                get { return GetValue<MgmtCache>(); }
                set { SetValue<MgmtCache>(value); }
            }
        }
    }
}
