/*
 * Code-behind that loads the XAML resource dictionary whose templates the selector looks up.
 */
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP.MenuEditor
{
    public partial class MenuItemConfigTemplates : ResourceDictionary
    {
        public MenuItemConfigTemplates()
        {
            InitializeComponent();
        }
    }
}
