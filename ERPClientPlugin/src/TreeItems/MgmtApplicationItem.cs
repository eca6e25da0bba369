/*
 * Represents one application in the management tree, with child roots for its tables, interfaces,
 * views and dialogs. The edit model and control are built lazily on first access to EditControl.
 * From then on, the edit model supplies change tracking, save, revert and the exported state shown
 * in the icon. SetApplication accepts newer application objects by timestamp, and Reload pushes
 * the current one into the edit model and into each child that implements IApplicationItem.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.TreeView;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Views;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;
using DevExpress.Mvvm;

namespace MelnoTec.DMS.ClientPlugin.ERP.TreeItems
{
	internal class MgmtApplicationItem : TreeItemBase, IApplicationItem
	{
		ObservableCollection<IDynTreeItem> _childItems;
		MgmtApplication _application;

		AppManagementModel _model;

		MgmtRoot _parent;
		Control _editControl;

		MgmtEditAppModel _editModel;

		public MgmtApplicationItem(MgmtApplication application, AppManagementModel model, MgmtRoot parent)
			: base(parent: parent, id: application.Id.ToString(), name: application.DisplayName, itemId: application.Id.ToString())
		{
			this._parent = parent;
			this._application = application;
			this._model = model;
			this._childItems = new ObservableCollection<IDynTreeItem>();
			this._childItems.Add(new MgmtTableRootItem(this._application, model, this));
			this._childItems.Add(new MgmtInterfaceRootItem(this._application, model, this));
			// The view root receives the application's root view group, or null if the cache
			// returns none.
			MgmtViewGroup rootViewGroup = this._model.ElementCache.GetMgmtViewGroups(new int[] { this._application.RootViewGroupId })?.FirstOrDefault();
			this._childItems.Add(new MgmtViewRootItem(this._application, rootViewGroup, model, this));
			this._childItems.Add(new MgmtDialogRootItem(this._application, model, this));
			this.IsImported = application.IsReadOnly;
			this.UpdateIcon();
		}

		public override bool HasInternalName { get { return true; } }
		public override string InternalName { get { return this._application?.Name; } }

		/// <summary>
		/// The exported suffix takes precedence over the imported one. Without an icon name of its
		/// own, the item picks one of three fixed icons in the same order.
		/// </summary>
		void UpdateIcon()
		{
			if (!string.IsNullOrEmpty(_application.IconName)) {
				string iconShortName = _application.IconName;
				if (this.IsExported()) {
					iconShortName += w.bcm(-643447557);
				} else if (this.IsImported) {
					iconShortName += w.bcm(-643447612);
				}
				this.IconName = iconShortName;
			} else {
				if (this.IsExported()) {
					this.IconName = w.bcm(-643447635);
				} else if (this.IsImported) {
					this.IconName = w.bcm(-643447684);
				} else {
					this.IconName = w.bcm(-643447733);
				}
			}
		}

		/// <summary>
		/// This is false whenever no edit model exists, such as before the edit control is first
		/// opened or after DisposeEditControl.
		/// </summary>
		bool IsExported()
		{
			return _editModel?.IsExported ?? false;
		}

		protected override void IsExpandedChanged()
		{
			if (this.IsExpanded) {
				foreach (TreeItemBase child in ChildItems) {
					child.IsExpanded = true;
				}
			}
		}
		/// <summary>
		/// InExport is set for the duration of ExportApp and cleared in finally, even when
		/// ExportApp throws. Exceptions are logged and, if a helper service exists, shown in an
		/// error message box.
		/// </summary>
		public void DoExportApp()
		{
			try
			{
				if (this._editModel != null) {
					this._editModel.InExport = true;
				}
				this.ExportApp();
				return;
			}
			catch (Exception exMissed)
			{
				Logging.WriteException(exMissed);
				ISMEHelperService helper = this._model.HelperService;
				if (helper == null) {
					return;
				}
				DevExpress.Mvvm.MessageBoxServiceExtensions.ShowMessage(helper, exMissed.Message, tr._(w.bcm(-643500375)), MessageButton.OK, MessageIcon.Error);
				return;
			}
			finally
			{
				if (this._editModel != null) {
					this._editModel.InExport = false;
				}
			}
		}

		void ExportApp()
		{
			// Export proceeds only when AskForSave returns true for the selected tree item.
			if (this._model.AskForSave(this._model.SelectedTreeItem, false)) {
				// Without a root directory, an application with any Boolean, text-file or
				// binary-file column is refused with an error before the dialog opens.
				if (string.IsNullOrEmpty(this.Application.RootDir)) {
					if (this._model.ElementCache.GetApplicationTables(this.Application.Id).Any(a => a.TableColumns.Any(c => c.Type == ERPDataType.Boolean || c.Type == ERPDataType.TextFile || c.Type == ERPDataType.BinaryFile))) {
						DevExpress.Mvvm.MessageBoxServiceExtensions.ShowMessage(this._model.HelperService, tr._(w.bcm(-643491077)), tr._(w.bcm(-643500375)), MessageButton.OK, MessageIcon.Error);
						return;
					}
				}
				ExportDialog wind = new ExportDialog();
				ExportDialogModel winModel = new ExportDialogModel(_model);
				// The dialog is shown only if its model initializes for this application. The
				// application list is reloaded after HostDialog returns.
				if (winModel.Init(this.Application.Id)) {
					wind.DataContext = winModel;
					this._model.HelperService.HostDialog(wind);
					this._model.ReloadApps();
				}
			}
		}

		public MgmtApplication Application { get { return this._application; } }

		public void SetApplication(MgmtApplication app)
		{
			// An incoming object whose timestamp is not newer than the current one, for example an
			// equal timestamp, is ignored, but the children are still refreshed. If either
			// timestamp is null, the new object replaces the old one.
			if (this._application?.Timestamp != null && app?.Timestamp != null && app.Timestamp <= _application.Timestamp) {
				UpdateChildApplications();
				return;
			}
			this._application = app;
			this.RaisePropertiesChanged(w.bcm(-643465514), w.bcm(-643500537));
			this.Name = this._application.DisplayName;
			this.UpdateIcon();
			this.Reload();
		}

		/// <summary>
		/// Refreshes everything derived from the current application: the imported flag, the icon,
		/// the edit model if one exists, the model's edit control and the children.
		/// </summary>
		public void Reload()
		{
			this.IsImported = _application.IsReadOnly;
			this.UpdateIcon();
			if (this._editModel != null) {
				this._editModel.SetApplication(_application);
				this._editModel.Reload();
			}
			this._model.ReloadEditControl();
			UpdateChildApplications();
		}

		void UpdateChildApplications()
		{
			foreach (var child in _childItems.OfType<IApplicationItem>()) {
				child.SetApplication(_application);
			}

			this.RaisePropertyChanged(w.bcm(-643485788));
		}

		public override bool HasChanged { get { return this._editModel?.HasChanges ?? false; } }

		public override void DoSave()
		{
			this._editModel?.SaveCommand?.Execute(null);
		}

		public override bool CanSave()
		{
			return _editModel?.SaveCommand?.CanExecute(null) ?? false;
		}

		public override void DoRevert()
		{
			this._editModel?.RevertCommand?.Execute(null);
		}

		public override bool CanRevert()
		{
			return this._editModel?.RevertCommand?.CanExecute(null) ?? false;
		}

		public override void PerformRollback()
		{
			this.Reload();
		}

		/// <summary>
		/// When permission is denied, the item hides all children by returning null instead of the
		/// collection.
		/// </summary>
		public override ObservableCollection<IDynTreeItem> ChildItems
		{
			get
			{
				if (this._application?.PermissionDenied ?? false) {
					return null;
				} else {
					return this._childItems;
				}
			}
		}

		/// <summary>
		/// Export is allowed only when the server configuration contains the flag key and its value
		/// converts to true.
		/// </summary>
		public bool CanExport()
		{
			if (_model.ElementCache.Addon.ERPConnection.ServerConfiguration.ContainsKey(w.bcm(-643491251))
				&& UtilityFunctions.ToBool(_model.ElementCache.Addon.ERPConnection.ServerConfiguration[w.bcm(-643491251)])) {
				return true;
			} else {
				return false;
			}
		}


		public override void DoDelete()
		{
			this._model.DoDeleteApp(this._application);
		}
		public override bool CanDelete()
		{
			return !_application.DeleteDenied;
		}

		public override Control EditControl
		{
			get
			{
				// The control is built once and reused. If HelperService exists, the application
				// is first reloaded on a background task behind a wait window. Any exception is
				// logged and leaves the control null, so the next access tries again.
				if (this._editControl == null) {
					try {
						if (this._model.HelperService != null) {
							var loadTask = Task.Run(() => this.LoadApplication());
							WaitWindow.Show(tr._(w.bcm(-643531848)), loadTask, this._model.HelperService);
						}
						this._editModel?.Dispose();
						this._editModel = new MgmtEditAppModel(this._model.ElementCache, this._application, this._model, this);
						this._editControl = new MgmtEditAppControl();
						this._editControl.DataContext = this._editModel;
					} catch (Exception exMissed) {
						Logging.WriteException(exMissed);
					}
				}
				return this._editControl;
			}
		}
		public override bool HasError
		{
			get
			{
				return this._application.HasError || _application.PermissionDenied;
			}
		}

		public override ToolbarItemModel AddItem
		{
			get
			{
				return _parent.AddItem;
			}
		}
		/// <summary>
		/// Clearing both lets the next EditControl access rebuild them; until then HasChanged,
		/// CanSave and IsExported report false.
		/// </summary>
		public override void DisposeEditControl()
		{
			this._editControl = null;
			this._editModel?.Dispose();
			this._editModel = null;
		}

		/// <summary>
		/// Runs on a worker thread started by EditControl and replaces the application with the
		/// server's current copy.
		/// </summary>
		void LoadApplication()
		{
			// If the server no longer returns the app, the previous app object is kept.
			this._application = this._model.ElementCache.GetMgmtApplications(new int[] { _application.Id })?.FirstOrDefault() ?? this._application;
		}

	}
}
