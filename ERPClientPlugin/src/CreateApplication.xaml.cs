/*
 * Dialog that creates a new application record. It binds to itself, starts with an empty
 * application marked as new, and moves keyboard focus to the name field once loaded. Saving only
 * closes the window with a true DialogResult, so the caller reads Application afterwards.
 */
using MelnoTec.Common;
using MelnoTec.ERP.Connection;
using DevExpress.Xpf.Editors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using system = System;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Interaktionslogik für CreateApplication.xaml
    /// </summary>
    internal partial class CreateApplication : Window
    {
        private MgmtApplication _Application;

        public CreateApplication()
        {
            // The data context is set before InitializeComponent, so the XAML bindings resolve
            // against this window and its Application property.
            this.DataContext = this;
            this.Application = new MgmtApplication();
            // Marks the record as new, so the caller knows it still has to be created.
            this.Application.State = MgmtChangeState.New;
            InitializeComponent();
            this.Loaded += delegate
            {
                Keyboard.Focus(this.nameInput);
            };
        }

        public MgmtApplication Application { get { return _Application; } private set { _Application = value; } }

        private void SaveAndClose_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Setting DialogResult closes the modal window and makes ShowDialog return true.
            DialogResult = true;
        }

        private void SaveAndClose_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Save stays disabled until the display name is non-empty. Whitespace alone still
            // counts.
            e.CanExecute = !string.IsNullOrEmpty(Application.DisplayName);
        }
    }
}
