using System.Windows;
using DevExpress.Xpf.Grid;

namespace TorroNix.PropertiesManagement.Views
{
    /// <summary>
    /// Interaction logic for FileGroupEdit.xaml
    /// </summary>
    public partial class FileGroupEdit : System.Windows.Controls.UserControl
    {
        public FileGroupEdit()
        {
            // Builds the visual tree declared in XAML; named elements are null until this runs.
            this.InitializeComponent();

        }

        /// <summary>The list's selection is the model's (remove and go to work on it).</summary>
        private void fileList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
            => SelectionSync.Apply(e, (DataContext as Models.FileGroupEditModel)?.SelectedItems);

        private void fileList_GotFocus(object sender, RoutedEventArgs e)
        {
            // Only acts when nothing is selected yet, so focusing the grid never moves a selection
            // the user already made; an empty grid is left alone.
            if (sender is GridControl grid && grid.View != null && grid.VisibleRowCount > 0 && grid.SelectedItem == null)
            {
                grid.SelectItem(0);
                grid.View.FocusedRowHandle = 0;
            }
        }
    }
}
