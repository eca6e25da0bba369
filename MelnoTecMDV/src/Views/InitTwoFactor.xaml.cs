/*
 * Code-behind for a themed window whose constructor only loads its XAML layout.
 */
using TorroNix.Models;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.Connection;  
using DevExpress.Xpf.Core;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace TorroNix.Views
{
    /// <summary>
    /// Interaction logic for InitTwoFactor.xaml
    /// </summary>
    public partial class InitTwoFactor : ThemedWindow
    {
        public InitTwoFactor()
        {
            InitializeComponent();
        }
    }
}
