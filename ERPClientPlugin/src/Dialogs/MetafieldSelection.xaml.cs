/*
 * Code-behind for a metafield selection user control. It only loads its XAML, so all layout and
 * bindings are defined in markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using DevExpress.Data;
using DevExpress.Xpf.Grid;
using MelnoTec.Common.WPF;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    /// <summary>
    /// Interaction logic for MetafieldSelection.xaml
    /// </summary>
    partial class MetafieldSelection : UserControl
    {
        public MetafieldSelection()
        {
            InitializeComponent();
        }


    }
}
