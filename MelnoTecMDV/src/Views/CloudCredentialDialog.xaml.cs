using System.Windows;
using TorroNix.Models;

namespace TorroNix.Views
{
    /// <summary>Asks for a cloud's client id and the user's login; closes once the model logged in (Connection).</summary>
    internal partial class CloudCredentialDialog : Window
    {
        private readonly CloudCredentialModel m_model;

        public CloudCredentialDialog(CloudCredentialModel model)
        {
            InitializeComponent();
            m_model = model;
            DataContext = model;
            // Setting DialogResult closes the dialog, so it ends as soon as the model adds a
            // connection.
            model.ConnectionAdded += (s, e) =>
            {
                Connection = e.Data;
                DialogResult = true;
            };
            Loaded += (s, e) => clientBox.Focus();
        }

        public SystemConnection Connection { get; private set; }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // PasswordBox.Password cannot be bound, so it is copied by hand and the login command
            // is checked again.
            m_model.Password = passwordBox.Password;
            m_model.LoginCommand.RaiseCanExecuteChanged();
        }
    }
}
