/*
 * Wires grid styling for the lookup editor template. When a grid loads, the format conditions from
 * its model's view configuration are applied to its view. While the grid draws, each cell and row
 * is passed to the shared highlight helper together with a flag saying whether it counts as
 * selected.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using DevExpress.Xpf.Grid;
using TorroNix.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    /// <summary>
    /// Interaction logic for LookupEditTemplate.xaml
    /// </summary>
    public partial class LookupEditTemplate : ResourceDictionary
    {
        public LookupEditTemplate()
        {
        }

        /// <summary>
        /// Runs when the grid is loaded. The sender must be a GridControl whose DataContext is an
        /// ERPGridModelBase, and its View must be set. If any of these is missing, or the
        /// configuration is null, the method returns without changing anything.
        /// </summary>
        public void Loaded(object sender, RoutedEventArgs e)
        {
            GridControl gridControl = sender as GridControl;
            var model = gridControl?.DataContext as ERPGridModelBase;
            if(model != null)
            {
              var tableView = gridControl.View;
              if(tableView != null)
              {
                if (model.ViewConfiguration?.Configuration != null)
                {
                  ViewConfigurationDevexpressHelper.ApplyFormatConditions(model.ViewConfiguration.Configuration, tableView);
                }
              }
            }
        }

        /// <summary>
        /// Marks a cell as highlighted when either the cell or its row is selected in any way.
        /// </summary>
        private void TableView_CustomCellAppearance(Object sender, CustomCellAppearanceEventArgs e)
        {
            GridControlHighlightHelper.ProcessCustomAppearanceEventArgs(sender as UIElement, e, (e.CellSelectionState != SelectionState.None || e.RowSelectionState != SelectionState.None));
        }

        /// <summary>
        /// Rows use only their own selection state, so a selected cell alone does not highlight the
        /// whole row.
        /// </summary>
        private void TableView_CustomRowAppearance(Object sender, CustomRowAppearanceEventArgs e)
        {
            GridControlHighlightHelper.ProcessCustomAppearanceEventArgs(sender as UIElement, e, e.RowSelectionState != SelectionState.None);
        }
    }
}
