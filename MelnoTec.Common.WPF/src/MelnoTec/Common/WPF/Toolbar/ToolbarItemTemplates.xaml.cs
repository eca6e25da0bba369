using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.Common.WPF.Toolbar
{
    #region Using Directives

    #endregion

    /// <summary>
    /// Interaction logic for ToolbarItemTemplates.xaml
    /// </summary>
    public partial class ToolbarItemTemplates : ResourceDictionary
    {
        #region Constructors

        /// <summary>
        /// Builds an instance of <see cref="ToolbarItemTemplates" />.
        /// </summary>
        public ToolbarItemTemplates()
        {
            // Loads the templates from XAML; ToolbarItemTemplateSelector makes one per thread.
            InitializeComponent();
        }

        #endregion
    }
}
