using System.Windows;

namespace TorroNix.FieldManagement.Views
{
    /// <summary>The dialog for a new field (AddNewFieldModel).</summary>
    internal partial class AddNewField : Window
    {
        public AddNewField()
        {
            InitializeComponent();
        }
    }
}
