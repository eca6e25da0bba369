/*
 * Code-behind for a WPF resource dictionary; its constructor only loads the XAML content through
 * InitializeComponent.
 */
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP.Templates
{
    /// <summary>
    /// Interaction logic for StatusbarTemplates.xaml
    /// </summary>
    public partial class StatusbarTemplates : ResourceDictionary
    {
        public StatusbarTemplates()
        {
            this.InitializeComponent();
        }
    }
}
