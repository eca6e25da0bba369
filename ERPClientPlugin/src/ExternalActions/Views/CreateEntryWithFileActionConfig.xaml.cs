/*
 * Declares a WPF UserControl partial class whose only member is an empty parameterless
 * constructor.
 */
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.ExternalActions.Views
{
    /// <summary>
    /// Interaktionslogik für CreateEntryWithFileActionConfig.xaml
    /// </summary>
    public partial class CreateEntryWithFileActionConfig : UserControl
    {
        public CreateEntryWithFileActionConfig()
        {
        }
    }
}
