using System.Windows;
using TorroNix.Models;

namespace TorroNix.Views
{
    /// <summary>Asks for a server's name and address; closes once the model added it (Connection).</summary>
    internal partial class NewServerDialog : Window
    {
        public NewServerDialog(NewServerModel model)
        {
            InitializeComponent();
            DataContext = model;
            model.ConnectionAdded += (s, e) =>
            {
                Connection = e.Data;
                DialogResult = true;
            };
            Loaded += (s, e) => nameBox.Focus();
        }

        public SystemConnection Connection { get; private set; }
    }
}
