/*
 * Code-behind for the application editor control; the constructor only loads the XAML, and no
 * other logic lives in this class.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using DevExpress.Mvvm.Native;
using System.ComponentModel.DataAnnotations;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views
{
    /// <summary>
    /// Interaction logic for MgmtEditAppControl.xaml
    /// </summary>
    partial class MgmtEditAppControl : UserControl
    {
        public MgmtEditAppControl()
        {
            InitializeComponent();
        }
    }
}
