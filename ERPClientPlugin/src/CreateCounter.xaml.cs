/*
 * Dialog for creating a counter. It sets up its XAML and moves keyboard focus to the name field
 * once it is loaded.
 */
using MelnoTec.Common;
using MelnoTec.ERP.Connection;
using DevExpress.Xpf.Editors;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SharedTypes = MelnoTec.SME.SharedTypes;
using system = System;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Interaktionslogik für CreateCounter.xaml
    /// </summary>
    internal partial class CreateCounter : Window
    {
        public CreateCounter()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs once the visual tree exists, so nameInput can receive focus.
        /// </summary>
        private void CreateCounter_Loaded(object sender, RoutedEventArgs e)
        {
            Keyboard.Focus(this.nameInput);
        }
    }
}
