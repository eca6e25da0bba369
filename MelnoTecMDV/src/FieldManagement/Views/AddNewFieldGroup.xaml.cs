using System.Windows;

namespace TorroNix.FieldManagement.Views
{
    /// <summary>The dialog for a new field group (AddNewFieldGroupModel).</summary>
    internal partial class AddNewFieldGroup : Window
    {
        public AddNewFieldGroup()
        {
            InitializeComponent();
        }
    }
}
