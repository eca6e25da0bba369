/*
 * Code-behind for a user control whose only logic is loading its XAML-defined layout in the
 * constructor.
 */
using System.Windows.Controls;

namespace TorroNix.Config.Views
{
    /// <summary>A pushed settings group's entries (PushedGlobalSettingsGroupItem).</summary>
    public partial class ManageConfigurationParts : UserControl
    {
        public ManageConfigurationParts()
        {
            InitializeComponent();
        }
    }
}
