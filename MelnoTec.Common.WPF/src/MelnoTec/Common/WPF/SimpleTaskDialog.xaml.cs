/*
 * Code-behind for the simple task dialog window, letting a click on the check box text toggle the
 * check box.
 */
using MelnoTec.Common.WPF.Models;
using DevExpress.Xpf.Core.ConditionalFormatting;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MelnoTec.Common.WPF
{
    /// <summary>
    /// Interaction logic for SimpleTaskDialog.xaml
    /// </summary>
    public partial class SimpleTaskDialog : Window
    {
        public SimpleTaskDialog()
        {
            this.InitializeComponent();
        }

        private void CheckBoxText_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A null IsChecked counts as unchecked, so the click sets it to true.
            CheckBox.IsChecked = !CheckBox.IsChecked.GetValueOrDefault(false);
        }
    }
}
