using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.TreeView;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Views;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;


namespace MelnoTec.DMS.ClientPlugin.ERP.TreeItems
{
	internal class MgmtTableItem : TreeItemBase
	{
		MgmtTableRootItem parentItem;     // Parent
		MgmtEditTableModel editModel;                   // Model für den editierbaren Bereich
		AppManagementModel appModel;                    // Kontextmodell
		Control editControl;                            // Editieren-Control
		MgmtTable table;                                // Die Tabellendefinition


		/// <summary>
		/// Konstruktor
		/// </summary>
		/// <param name="parent"></param>
		/// <param name="tbl"></param>
		/// <param name="appModel">Kontextmodell</param>
		public MgmtTableItem(MgmtTableRootItem parent, MgmtTable tbl, AppManagementModel appModel) : base(parent, $"{tbl.Id}", tbl.DisplayName, $"{tbl.Id}")
		{
			this.appModel = appModel;
			parentItem = parent;
			Table = tbl;
			IsImported = Table.IsReadOnly;

			UpdateIcon();
		}

		/// <summary>
		/// Stellt das Bild für das Element zusammen
		/// </summary>
		private void UpdateIcon()
		{
			// The icon name is built from suffixes, e.g. a static imported table gives
			// "MgmtTableStaticImported".
			string ist = "MgmtTable";

			if (Table.StaticTable)
			{
				ist += "Static";
			}

			if (IsImported)
			{
				ist += "Imported";
			}

			IconName = ist;
		}

		/// <summary>
		/// Holt die neue Definition der Tabelle
		/// </summary>
		/// <param name="tab"></param>
		public void SetTable(MgmtTable tab)
		{
			// A definition with an older or equal timestamp is ignored, so a stale reload cannot
			// overwrite a newer one; if either timestamp is null the new definition is always
			// taken.
			if (Table?.Timestamp != null && tab?.Timestamp != null && tab.Timestamp <= Table.Timestamp)
			{
				return;
			}

			Table = tab;
			RaisePropertiesChanged(nameof(MgmtTableItem.Name), nameof(MgmtTableItem.Table));
			Reload();
		}

		/// <summary>
		/// Tabelle neu laden
		/// </summary>
		public void Reload()
		{
			// Read-only tables count as imported, which marks the icon and blocks deletion.
			IsImported = Table.IsReadOnly;
			Name = Table.DisplayName;
			UpdateIcon();
		}

		public override bool HasInternalName => true;
		public override string InternalName => Table?.TableName;

		/// <summary>
		/// The getter always reads the table's display name, so the value passed to the setter only
		/// reaches the base class.
		/// </summary>
		public override string Name
		{
			get => Table.DisplayName;
			set
			{
				base.Name = value;
			}
		}

		/// <summary>
		/// Erzeugt das Editieren-Control
		/// </summary>
		public override Control EditControl
		{
			get
			{
				// The control is kept until DisposeEditControl, so a table is loaded from the
				// cache only the first time it is edited.
				if (editControl == null)
				{
					try
					{
						MgmtTable tbl = null;
						Task loadTask = Task.Run(() =>
						{
							// The editor gets a freshly loaded copy of the table by Id, not the
							// instance held by this item; tbl stays null if the cache has no table
							// with this Id.
							tbl = appModel.ElementCache.GetTables(new int[] { Table.Id }).FirstOrDefault();
						});

						WaitWindow.Show(tr._("Fachanwendung wird geladen..."), loadTask, appModel.HelperService);

						editModel = new MgmtEditTableModel(appModel.ElementCache, appModel, tbl, parentItem.App, this);

						editControl = new EditTableControl();
						editControl.DataContext = editModel;
					}
					catch (Exception ex)
					{
						Logging.WriteException(ex);
					}
				}

				return editControl;
			}
		}

		/// <summary>
		/// Gibt an, ob der Editieren-Bereich geändert wurde
		/// </summary>
		public override bool HasChanged => editModel?.HasChanges ?? false;

		/// <summary>
		/// Gibt die Ressourcen des Editieren-Bereiches frei
		/// </summary>
		public override void DisposeEditControl()
		{
			editControl = null;
			editModel = null;
		}

		/// <summary>
		/// Tabellendefinition
		/// </summary>
		public MgmtTable Table
		{
			get => table;
			private set => table = value;
		}

		/// <summary>
		/// Löst den Speichervorgang im Editieren-Bereich aus
		/// </summary>
		public override void DoSave()
		{
			editModel?.SaveCommand?.Execute(null);
		}

		/// <summary>
		/// Prüft, ob der Speichervorgang im Editieren-Bereich ausgelöst werden kann
		/// </summary>
		/// <returns></returns>
		public override bool CanSave() => editModel?.SaveCommand?.CanExecute(null) ?? false;

		/// <summary>
		/// Löst die Rücknahme aller Änderungen aus
		/// </summary>
		public override void DoRevert()
		{
			editModel?.RevertCommand?.Execute(null);
		}

		/// <summary>
		/// Prüft, ob die Rücknahme aller Änderungen ausgelöst werden kann
		/// </summary>
		/// <returns></returns>
		public override bool CanRevert() => editModel?.RevertCommand?.CanExecute(null) ?? false;

		/// <summary>
		/// Löst bei der Rücknahme einer vorgelagerten Aktion ein neues Laden zuvor veränderter Daten aus
		/// </summary>
		public override void PerformRollback()
		{
			Reload();
		}

		/// <summary>
		/// Fügt der Toolbar Unteraufrufe hinzu
		/// </summary>
		public override ToolbarItemModel AddItem => parentItem.AddItem;

		/// <summary>
		/// Gibt an, ob die Tabelle gelöscht werden kann
		/// </summary>
		/// <returns></returns>
		public override bool CanDelete() => editModel != null && !IsImported;

		/// <summary>
		/// Löst die Löschung der Tabelle aus
		/// </summary>
		public override void DoDelete()
		{
			if (editModel != null)
			{
				if (editModel.DeleteTable())
				{
					// The parent rebuilds its children only when the delete succeeded, and this
					// item's editor is then released.
					parentItem.ReloadChildren();
					DisposeEditControl();
				}
			}
		}

		public override bool HasError => Table.HasError;
	}
}
