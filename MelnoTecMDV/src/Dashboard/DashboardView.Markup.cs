using System;
using System.Windows;
using System.Text.RegularExpressions;

using DevExpress.Data;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.LookUp;

using MelnoTec.Common;

using TorroNix.Controls;

namespace TorroNix.Dashboard
{
	public partial class DaschboardView
	{

		#region === Felder und Funktionen ===

		private DashboardLayout layout;

		private static Regex versionregex = new Regex(@"^\[([0-9\.]*)\]((?:\.).*)$");

		private void Grid_FilterPopup(object sender, FilterPopupEventArgs e)
		{
			if (e.ExcelColumnFilterSettings?.FilterItems != null)
			{
				// Remove returns false once no null is left, so this loop removes every null entry
				// before exactly one is put back at the top.
				while (e.ExcelColumnFilterSettings.FilterItems.Remove(null))
				{
				}
				//Ausschlussfilter für leer hinzufügen, da die Standardfunktionalität sonst einfach nur alle anderen Werte zur Auswahl stellt,
				//statt dass auch NULL angezeigt wird. Dieser Eintrag wird in ShellExecuteHandlerBase.ProcessCriteria() verarbeitet!
				e.ExcelColumnFilterSettings.FilterItems.Insert(0, null);
			}
		}

		#endregion


		#region === Ressourcen ===

		/// <summary>
		/// Befehl, eine Ansicht zurückzusetzen
		/// </summary>
		public System.Windows.Input.ICommand ResetViewCommand { get; set; }

		#endregion


		#region === Events ===

		private void Grid_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			layout = new DashboardLayout(grid);
			// First the default layout is captured so a reset can return to it, and only then is
			// the remembered layout applied on top.
			DashboardLayout.GlobalLayout?.Restore(grid);

			// The items source is bound later through the dispatcher, so loading the data waits
			// until the layout restore above has finished.
			grid.Dispatcher.BeginInvoke(SetItemSource);
		}

		private void Grid_FilterChanged(object sender, System.Windows.RoutedEventArgs e)
		{
			//Filter im Model merken
			(DataContext as DashboardViewModel)?.FilterChanged(grid.FilterCriteria);
		}

		private void ShowFilter_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			//Filter aus dem Model wiederherstellen
			DashboardViewModel model = DataContext as DashboardViewModel;
			grid.FilterCriteria = model?.Filter;
		}

		#endregion

	}
}
