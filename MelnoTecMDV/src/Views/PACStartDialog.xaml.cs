using System;
using System.Windows;
using DevExpress.Xpf.Core;
using MelnoTec.Common;

namespace TorroNix.Views
{
    /// <summary>Adds an archive file to the file view: creates a new one or opens one, then shows it there.</summary>
    internal partial class PACStartDialog : ThemedWindow
    {
        private readonly IFileSystemView m_view;

        public PACStartDialog(IFileSystemView view)
        {
            m_view = view;
            InitializeComponent();
        }

        private void Create_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only a created archive closes the dialog; a cancelled creation (null) keeps it
                // open.
                if (MainActions.CreatePacFile(m_view?.Window) is SystemConnection connection)
                {
                    m_view?.GotoPath(new GotoPath { Server = connection });
                    DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                // The reason shown is the message of the unwrapped exception; the dialog stays
                // open.
                Message.Error(m_view?.Window, 20, ex, null, tr._("Das Archiv kann nicht erstellt werden.\nGrund: {0}", ex.Unwrap().Message));
            }
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            // A false result (cancelled or failed) keeps the dialog open.
            if (FileSystemActions.OpenPacFile(m_view))
                DialogResult = true;
        }
    }
}
