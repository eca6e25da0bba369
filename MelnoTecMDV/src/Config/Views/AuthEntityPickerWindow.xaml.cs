using System.Windows;

namespace TorroNix.Config.Views
{
    /// <summary>
    /// Picks users or groups of the user administration (the parent groups of an entity).
    /// </summary>
    public partial class AuthEntityPickerWindow : Window
    {
        public AuthEntityPickerWindow()
        {
            InitializeComponent();
        }
    }
}
