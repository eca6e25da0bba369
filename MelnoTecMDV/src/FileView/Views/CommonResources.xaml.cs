using System.Windows;

namespace TorroNix.FileView.Views
{
    /// <summary>
    /// Templates shared by the file view's context menus and toolbars; one instance per thread.
    /// </summary>
    public partial class CommonResources : ResourceDictionary
    {
        /// <summary>Key of the template that marks the default action.</summary>
        public const string OwnItemTemplateKey = "OwnItemTemplate";

        public CommonResources()
        {
            InitializeComponent();
        }
    }
}
