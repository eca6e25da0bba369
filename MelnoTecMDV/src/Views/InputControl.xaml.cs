/*
 * Code-behind for a user control that only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using DevExpress.Xpf.Core;

namespace TorroNix.Views
{
    public partial class InputControl : UserControl
    {
        public InputControl()
        {
            this.InitializeComponent();
        }
    }
}
