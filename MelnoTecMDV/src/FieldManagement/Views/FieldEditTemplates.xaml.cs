using System.Windows;
using System.Windows.Controls;
using TorroNix.FieldManagement.Models;

namespace TorroNix.FieldManagement.Views
{
    /// <summary>
    /// The editors of the field management: the selected values of a selection configuration are handed to
    /// its SelectedValues (remove and add work on them).
    /// </summary>
    internal partial class FieldEditTemplates : ResourceDictionary
    {
        public FieldEditTemplates()
        {
            InitializeComponent();
        }

        private void Values_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(((FrameworkElement)sender).DataContext is MetaDataSelectionConfiguration model))
                return;
            foreach (SelectionEntry entry in e.RemovedItems)
                model.SelectedValues.Remove(entry);
            foreach (SelectionEntry entry in e.AddedItems)
            {
                if (!model.SelectedValues.Contains(entry))
                    model.SelectedValues.Add(entry);
            }
        }
    }
}
