using System.Windows;
using System.Windows.Controls;

#region Using Directives

#endregion

namespace MelnoTec.Common.WPF.Toolbar
{
    #region Using Directives

    #endregion

    /// <summary>
    ///     Selects a suitable template for the whole toolbar item.
    /// </summary>
    public class ToolbarMenuItemTemplateSelector : DataTemplateSelector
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
            IToolbarItem entry = obj as IToolbarItem;
            if (entry == null)
            {
                return null;
            }

            // Content entries have no menu form and get no template.
            if (entry is IContentToolbarItem)
            {
                return null;
            }

            if (entry.IsSeparator)
            {
                return ToolbarItemTemplateSelector.Resources[StringResolver.GetString(-758237689)] as DataTemplate;
            }

            // Unlike the toolbar selector, display mode is not looked at here; only the command
            // and sub items decide.
            if (entry.Command != null)
            {
                if (entry.SubItems != null)
                {
                    return ToolbarItemTemplateSelector.Resources[StringResolver.GetString(-758237594)] as DataTemplate;
                }

                return ToolbarItemTemplateSelector.Resources[StringResolver.GetString(-758237625)] as DataTemplate;
            }

            if (entry.SubItems != null)
            {
                return ToolbarItemTemplateSelector.Resources[StringResolver.GetString(-758237269)] as DataTemplate;
            }

            return null;
        }

        #endregion
    }
}
