using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace TorroNix.Config.Views
{
    /// <summary>
    /// The prefer-open file extensions; the selected rows go to the page's SelectedItems, which its commands read.
    /// </summary>
    public partial class FileTypesConfig : UserControl
    {
        public FileTypesConfig()
        {
            InitializeComponent();
        }

        private void Entries_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selected = (DataContext as LocalConfigFiletypesItem)?.SelectedItems ?? (DataContext as PushedLocalConfigFileTypesItem)?.SelectedItems;
            if (selected == null)
                return;
            selected.Clear();
            selected.AddRange(entries.SelectedItems.OfType<string>());
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
