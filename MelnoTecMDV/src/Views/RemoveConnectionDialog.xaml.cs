using System.Windows;
using DevExpress.Xpf.Core;
using TorroNix.HomeView.Models;

namespace TorroNix.Views
{
    /// <summary>The remove dialog of the start page; Remove drops the checked connections and closes.</summary>
    internal partial class RemoveConnectionDialog : ThemedWindow
    {
        public RemoveConnectionDialog()
        {
            InitializeComponent();
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is RemoveConnectionModel model) || !model.CanRemove)
                return;
            model.Remove();
            DialogResult = true;
        }
    }
}
