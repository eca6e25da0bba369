/*
 * Code-behind for a dialog that edits an icon and a name; on load it gives keyboard focus to the
 * name editor when it is visible, otherwise to the icon editor.
 */
using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.SME.GUI.Views
{
    /// <summary>
    /// Interaction logic for IconNameSelection.xaml
    /// </summary>
    public partial class IconNameSelection : Window
    {
        public IconNameSelection()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (NameEdit.Visibility == Visibility.Visible)
                System.Windows.Input.Keyboard.Focus(NameEdit);
            else
                System.Windows.Input.Keyboard.Focus(IconEdit);
        }
    }
}
