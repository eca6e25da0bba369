using System.Collections;
using System.Windows.Controls;

namespace TorroNix.PropertiesManagement.Views
{
    /// <summary>
    /// Hands a list's selection changes to the model's collection of selected entries (the models' add, remove
    /// and go-to commands work on those collections).
    /// </summary>
    internal static class SelectionSync
    {
        public static void Apply(SelectionChangedEventArgs e, IList selected)
        {
            if (selected == null)
                return;
            foreach (var item in e.RemovedItems)
                selected.Remove(item);
            foreach (var item in e.AddedItems)
            {
                if (!selected.Contains(item))
                    selected.Add(item);
            }
        }
    }
}
