/*
 * A label click toggles the enabled CheckEdit held in the label's Tag, so clicking the label text
 * acts like clicking its checkbox.
 */
using System.Windows;
using System.Windows.Input;
using TorroNix.PropertiesManagement.Models;
using DevExpress.Xpf.Editors;

namespace TorroNix.PropertiesManagement.Views
{
	/// <summary>
	/// Interaction logic for PropertiesTemplates.xaml
	/// </summary>
	public partial class PropertiesTemplates
	{
        public PropertiesTemplates()
		{
            InitializeComponent();
		}

        private void Label_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if ((sender as FrameworkElement)?.Tag is CheckEdit cbx && cbx.IsEnabled)
            {
                // A null, indeterminate state counts as unchecked, so a click turns it checked.
                cbx.IsChecked = !(cbx.IsChecked ?? false);
            }
        }
    }
}
