using System.Windows;

namespace TorroNix.Views
{
    /// <summary>The bar item templates of the home view's pop-up menus; one instance per thread (ToolbarTemplateSelector).</summary>
    public partial class ToolbarTemplates : ResourceDictionary
    {
        public ToolbarTemplates()
        {
            InitializeComponent();
        }
    }
}
