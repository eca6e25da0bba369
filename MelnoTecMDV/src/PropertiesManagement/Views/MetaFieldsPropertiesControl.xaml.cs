/*
 * Keeps the meta-field grid in step with the tab model by passing selection changes to
 * SelectionSync with the model's SelectedFields.
 */
using System.Windows;
using DevExpress.Xpf.Grid;

namespace TorroNix.PropertiesManagement.Views
{
	public partial class MetaFieldsPropertiesControl
	{

		public MetaFieldsPropertiesControl()
		{
			this.InitializeComponent();
		}

        private void fieldList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
            => SelectionSync.Apply(e, (DataContext as Models.TabModels.MetaFieldsTabModel)?.SelectedFields);

        /// <summary>
        /// When the grid loads, its first row is selected and focused, so the model begins with a
        /// selected field.
        /// </summary>
        private void fieldList_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is GridControl grid)
            {
                grid.SelectItem(0);
                grid.View.FocusedRowHandle = 0;
            }
        }
    }
}
