/*
 * Code-behind for the WPF control that edits the script export's extra settings. It only loads its
 * XAML.
 */
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.ScriptExport
{
    /// <summary>
    /// Interaction logic for ScriptAdditionalConfigControl.xaml
    /// </summary>
    public partial class ScriptAdditionalConfigControl : UserControl
    {
        public ScriptAdditionalConfigControl()
        {
            InitializeComponent();
        }
    }
}
