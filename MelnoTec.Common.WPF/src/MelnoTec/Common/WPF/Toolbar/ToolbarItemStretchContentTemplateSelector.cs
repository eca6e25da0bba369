using System.Windows;
using System.Windows.Controls;

#region Using Directives

#endregion

namespace MelnoTec.Common.WPF.Toolbar
{
    #region Using Directives

    #endregion

    /// <summary>
    ///     Selects a suitable template for the content inside a toolbar item with the stretch content
    ///     template as well.
    /// </summary>
    /// <seealso cref="System.Windows.Controls.DataTemplateSelector" />
    public class ToolbarItemStretchContentTemplateSelector : DataTemplateSelector
    {
        #region Overrides of DataTemplateSelector

        /// <summary>
        ///     Selects the appropriate DataTemplate for a specific item.
        /// </summary>
        /// <param name="obj">The data object for which to select the template.</param>
        /// <param name="container">The data-bound object.</param>
        /// <returns>
        ///     The appropriate DataTemplate, or null if a suitable type is not found.
        /// </returns>
        public override DataTemplate SelectTemplate(object obj, DependencyObject container)
        {
            IToolbarItem item = obj as IToolbarItem;
            if (item != null)
            {
                // Entries that have an image get the image template; the rest fall back to the
                // plain content template.
                if (item.Image != null)
                {
                    return ToolbarItemTemplateSelector.Resources[StringResolver.GetString(-758236872)] as DataTemplate;
                }

                return ToolbarItemTemplateSelector.Resources[StringResolver.GetString(-758236709)] as DataTemplate;
            }

            return null;
        }

        #endregion
    }
}
