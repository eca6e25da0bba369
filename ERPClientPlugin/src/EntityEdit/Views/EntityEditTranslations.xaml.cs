/*
 * Adjusts a translations grid whose rows come from a DataTable with a language column. When a new
 * source arrives, language-neutral rows (a CultureWrapper without CultureInfo) become fixed top
 * rows on the model, and the first row with a culture is selected. Editing is switched off while a
 * neutral row is current. On load, a cell in the first non-language column of the selected row is
 * selected.
 */
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using DevExpress.Xpf.Grid;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Views
{
    /// <summary>
    /// Interaktionslogik für EntityEditTranslations.xaml
    /// </summary>
    public partial class EntityEditTranslations : UserControl
    {
        public EntityEditTranslations()
        {
            InitializeComponent();
        }

        private void OnGridItemsSourceChanged(object sender, ItemsSourceChangedEventArgs e)
        {
            // Only DataTable sources are handled, and only when the grid's DataContext is an
            // EntityEditTranslationsModel.
            if (e?.NewItemsSource is DataTable dataTable)
            {
                if (sender is GridControl grid)
                {
                    if (grid.DataContext is EntityEditTranslationsModel model)
                    {
                        var rowEnum = dataTable?.DefaultView?.GetEnumerator();
                        if (rowEnum != null)
                        {
                            DataRowView firstRow = null;
                            // Walks DefaultView, so its current sort and filter decide which row
                            // counts as first. For example, rows ordered neutral, en, de put the
                            // neutral row into FixedTopRows and select en.
                            while (rowEnum.MoveNext())
                            {
                                if (rowEnum.Current is DataRowView row)
                                {
                                    var cultureWrapper = row[EntityEditTranslationsModel.LanguageFieldName] as EntityEditTranslationsModel.CultureWrapper;
                                    if (cultureWrapper != null)
                                    {
                                        if (cultureWrapper.CultureInfo == null)
                                        {
                                            // Every neutral row is added, not just the first one;
                                            // rows whose language cell is not a CultureWrapper are
                                            // ignored.
                                            model.FixedTopRows.Add(row);
                                        }
                                        else if (firstRow == null)
                                        {
                                            firstRow = row;
                                        }
                                    }
                                }
                            }
                            // select first row with actual content
                            if (firstRow != null)
                            {
                                // If no row carries a culture, the selection is left unchanged.
                                grid.SelectedItem = firstRow;
                            }
                        }
                    }
                }
            }
        }

        private void OnSelectedCellChanged(object sender, CurrentItemChangedEventArgs e)
        {
            if (e.NewItem is DataRowView row)
            {
                var cultureWrapper = row[EntityEditTranslationsModel.LanguageFieldName] as EntityEditTranslationsModel.CultureWrapper;
                if (cultureWrapper != null)
                {
                    // AllowEdit belongs to the shared DataView, so it is set again each time the
                    // current row changes. Landing on a neutral row turns editing off for the
                    // whole view, and moving to an en row turns it back on.
                    row.DataView.AllowEdit = cultureWrapper.CultureInfo != null;     // cannot edit top culture which is language-agnostic
                }
            }
        }

        private void OnTranslationsGridLoaded(object sender, RoutedEventArgs e)
        {
            if (sender is TableView grid)
            {
                var engGrid = grid.Grid;
                if (engGrid != null)
                {
                    // Picks the first column that is not the language column, so the selected cell
                    // is a content cell rather than the language label.
                    var col = engGrid.Columns.FirstOrDefault(c => c.FieldName != EntityEditTranslationsModel.LanguageFieldName);
                    if (col != null)
                    {
                        if (engGrid.SelectedItem != null)
                        {
                            // FindRow turns the selected item into the row handle that SelectCell
                            // needs; when no item is selected, no cell is selected.
                            var selRow = engGrid.FindRow(engGrid.SelectedItem);
                            grid.SelectCell(selRow, col);
                        }
                    }
                }
            }
        }
    }
}
