using System.Windows;
using System.Windows.Controls;

#region Using Directives

#endregion

namespace MelnoTec.Common.WPF.Toolbar
{
    #region Using Directives

    #endregion

    /// <summary>
    ///     Selects a suitable template for the content inside a toolbar item.
    /// </summary>
    /// <seealso cref="System.Windows.Controls.DataTemplateSelector" />
    public class ToolbarItemContentTemplateSelector : DataTemplateSelector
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
            if (obj is IToolbarItem)
            {
                // Every toolbar entry gets the same content template here, whatever its image or
                // mode; anything else gets null.
                return ToolbarItemTemplateSelector.Resources[StringResolver.GetString(-758236709)] as DataTemplate;
            }

            return null;
        }

        #endregion
    }
}
