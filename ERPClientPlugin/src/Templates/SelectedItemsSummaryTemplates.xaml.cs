/*
 * Code-behind for a WPF resource dictionary of summary templates; the constructor only calls
 * InitializeComponent to load the XAML content, and no other logic is defined here.
 */
using System.Windows;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using DevExpress.Utils;
using DevExpress.Xpf.Grid;

namespace MelnoTec.DMS.ClientPlugin.ERP.Templates
{
    /// <summary>
    /// Interaction logic for SelectedItemsSummaryTemplates.xaml
    /// </summary>
    public partial class SelectedItemsSummaryTemplates : ResourceDictionary
    {
        public SelectedItemsSummaryTemplates()
        {
            this.InitializeComponent();
        }
    }
}
