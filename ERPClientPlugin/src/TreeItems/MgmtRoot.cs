using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.TreeView;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Views;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.TreeItems
{
	/// <summary>
	/// Der Root-Node für die Verwaltung
	/// </summary>
	class MgmtRoot : TreeItemBase
	{
		AppManagementModel appModel;                                                                        // Kontext-Modell
		LinkedCollectionsTreeItem<MgmtApplication, MgmtApplicationItem> appItems;                           // Child-Items, verbunden mit den Apps im Kontext-Modell
		private MgmtEditRootPropertiesModel editModel;                                               // ViewModel für Editieren-Bereich
		private WeakReference<MgmtEditRootProperties> editControl;                                   // Weakreference auf Editieren-Control

		/// <summary>
		/// Konstruktor
		/// </summary>
		/// <param name="context"></param>
		public MgmtRoot(AppManagementModel context)
							: base(null, "MgmtRoot", tr._("Vorgangsverwaltung ⇢ Connect"), "MgmtRoot")
		{
			appModel = context;
			// Rebuilds the child items whenever the model swaps in a whole new Applications
			// collection, since the linked tree item only follows the collection it was given.
			appModel.PropertyChanged += (a, b) =>
				{
					if (b.PropertyName == nameof(AppManagementModel.Applications))
					{
						appItems.ChangeCollection(appModel.Applications);
					}
				};

			// Children are paired to applications by comparing the item Id string with the
			// application Id converted to a string; a matching item is updated in place instead of
			// being recreated.
			appItems = new LinkedCollectionsTreeItem<MgmtApplication, MgmtApplicationItem>(appModel.Applications,
																				 (a, b) =>
																					 {
																						 return b.Id == a.Id.ToString();
																					 }
																				 , (a) =>
																					 {
																						 return new MgmtApplicationItem(a, appModel, this);
																					 },
																				 (a, b) =>
																					 {
																						 b.SetApplication(a);
																					 });

			IconName = "MgmtStandard";
			IsExpanded = true;
		}

		/// <summary>
		/// Visual Studio Event-Signatur, bruachen wir nicht.
		/// Löst das Laden der Anwendungen aus der Datenbank aus.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		public void Reload(object sender, EventArgs args)
		{
			Reload();
		}

		/// <summary>
		/// Löst das Laden der Anwendungen aus der Datenbank aus.
		/// </summary>
		public void Reload()
		{
			appModel.Reload();
		}

		/// <summary>
		/// Signalisiert das Reload an den untergeordneten Items
		/// </summary>
		public void ReloadApps()
		{
			appModel.Reload();

			// Only items that still have an application with the same Id after the reload are
			// updated; items whose application has vanished keep their old data here.
			foreach (MgmtApplicationItem ap in ChildItems.OfType<MgmtApplicationItem>())
			{
				MgmtApplication ma = appModel.Applications.FirstOrDefault(a => a.Id == ap.Application.Id);
				if (ma != null)
				{
					ap.SetApplication(ma);
				}
			}
		}

		/// <summary>
		/// Prüft, ob der Verwaltungsbereich geändert wurde
		/// </summary>
		public override bool HasChanged => GetEditModel()?.HasChanges ?? false;

		/// <summary>
		/// Nachgeordnete Items
		/// </summary>
		public override ObservableCollection<IDynTreeItem> ChildItems => appItems.Collection;

		/// <summary>
		/// Führt den Speichervorgang im ViewModel aus
		/// </summary>
		public override void DoSave()
		{
			if (CanSave())
			{
				GetEditModel()?.SaveCommand?.Execute(null);
			}
		}

		/// <summary>
		/// Prüft, ob der Speichervorgang im ViewModel ausgelöst werden kann
		/// </summary>
		/// <returns></returns>
		public override bool CanSave() => GetEditModel()?.SaveCommand?.CanExecute(null) ?? false;

		/// <summary>
		/// Macht alle Änderungen im ViewModel rückgängig
		/// </summary>
		public override void DoRevert() => GetEditModel()?.RevertCommand?.Execute(null);

		/// <summary>
		/// Prüft, ob die Rücknahme im ViewModel ausgelöst werden kann
		/// </summary>
		/// <returns></returns>
		public override bool CanRevert() => GetEditModel()?.RevertCommand?.CanExecute(null) ?? false;

		/// <summary>
		/// Erzeugt das Control für den editierbaren Bereich
		/// </summary>
		public override Control EditControl
		{
			get
			{
				MgmtEditRootProperties editControlInstance = null;
				// The editor control is held only weakly, so once the view lets go of it the next
				// access builds a fresh control and a fresh edit model.
				if (!(editControl?.TryGetTarget(out editControlInstance) == true))
				{
					try
					{
						editControlInstance = new MgmtEditRootProperties();
						var mrp = GetMgmtRootProperties();
						// A failed or empty load returns null without caching anything, so the
						// next access tries the load again.
						if (mrp == null)
						{
							return null;
						}

						// The edit model is replaced together with the control, so HasChanged,
						// save and revert always act on the model bound to the current control.
						SetEditModel(new MgmtEditRootPropertiesModel(appModel.ElementCache, mrp, appModel));
						editControlInstance.DataContext = GetEditModel();

						editControl = new WeakReference<MgmtEditRootProperties>(editControlInstance);
					}
					catch (Exception ex)
					{
						Logging.WriteException(ex);
						appModel.HelperService.Show(tr._("Fehler beim Bearbeiten der Anwendung: {0}", ex.Message),
											   tr._("Fehler ⇢ Connect"), MessageBoxButton.OK, MessageBoxImage.Error);
					}
				}

				return editControlInstance;
			}
		}

		/// <summary>
		/// Erzeugt das MgmtRootProperties-Objekt für die Bearbeitung und stellt den Ladevorgang dar
		/// </summary>
		/// <returns></returns>
		private MgmtRootProperties GetMgmtRootProperties()
		{
			MgmtRootProperties mrp = null;

			try
			{
				if (appModel.HelperService != null)
				{
					// With a helper service the load runs on a worker thread while the wait window
					// is shown; without one it runs on the calling thread.
					Task loadTask = Task.Run(() =>
					{
						mrp = LoadMgmtRootProperties();
					});

					WaitWindow.Show(tr._("Fachanwendung wird geladen..."), loadTask, appModel.HelperService);
				}
				else
				{
					mrp = LoadMgmtRootProperties();
				}
			}
			catch (Exception ex)
			{
				Logging.WriteException(ex);
				appModel.HelperService?.ShowMessage(tr._("Fehler beim Bearbeiten der Anwendung: {0}", ex.Message),
										tr._("Fehler ⇢ Connect"), MessageButton.OK, MessageIcon.Error);
			}

			// Null when loading threw, because the error is only logged and reported here.
			return mrp;
		}

		/// <summary>
		/// Erzeugt das MgmtRootProperties-Objekt für die Bearbeitung
		/// </summary>
		/// <returns></returns>
		private MgmtRootProperties LoadMgmtRootProperties()
		{
			return appModel.ElementCache.GetMgmtRootProperties();
		}

		/// <summary>
		/// Macht den Editieren-Bereich freien Speicher
		/// </summary>
		public override void DisposeEditControl()
		{
			// Clearing the edit model makes HasChanged, CanSave and CanRevert report false until a
			// new editor is built.
			editControl = null;
			SetEditModel(null);
		}

		/// <summary>
		/// Füllt den Toolbar-Button mit Subaufrufen
		/// </summary>
		public override ToolbarItemModel AddItem
		{
			get
			{
				// The main button and the first sub entry both start a new application with the
				// same enablement check; import has no check and is always enabled.
				ToolbarItemModel mi = new ToolbarItemModel() { Name = tr._("Verwaltung"), IconName = "MgmtAddRoot", Command = new DelegateCommand(appModel.DoNewApp, appModel.CanNewApp)};

				mi.SubItems = new ToolbarItemModel[]
											{
												new ToolbarItemModel() { Name = tr._("Verwaltung"), IconName = "MgmtAddRoot", Command = new DelegateCommand(appModel.DoNewApp, appModel.CanNewApp)},
												new ToolbarItemModel() { Name = tr._("Import Verwaltung"), IconName = "MgmtRuntime", Command = new DelegateCommand(appModel.DoImport)}
											};

				return mi;
			}
		}

		/// <summary>
		/// ViewModell für Editieren-Bereich
		/// </summary>
		private MgmtEditRootPropertiesModel GetEditModel() => editModel;

		/// <summary>
		/// ViewModell für Editieren-Bereich setzen
		/// </summary>
		/// <param name="model"></param>
		private void SetEditModel(MgmtEditRootPropertiesModel model) => editModel = model;
	}
}
