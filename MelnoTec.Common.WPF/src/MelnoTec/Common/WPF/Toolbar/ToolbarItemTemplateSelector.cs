using System;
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
    public class ToolbarItemTemplateSelector : DataTemplateSelector
    {
        #region Fields

        /// <summary>
        ///     The resource dictionary containing the tool bar item templates.
        /// </summary>
        [ThreadStatic]
        private static ResourceDictionary m_Resources;

        #endregion

        #region Properties

        /// <summary>
        ///     Gets access to the resource dictionary containing the tool bar item templates to be used
        ///     for display.
        /// </summary>
        public static ResourceDictionary Resources
        {
            get
            {
                // Thread-static and built lazily, so each UI thread gets its own template
                // dictionary, since WPF resources are bound to their thread.
                if (m_Resources == null)
                {
                    m_Resources = new ToolbarItemTemplates();
                }

                return m_Resources;
            }
        }

        #endregion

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

            // Order matters: content entries are checked first, so their mode, separator flag and
            // command are ignored.
            if (entry is IContentToolbarItem)
            {
                return Resources[StringResolver.GetString(-758236900)] as DataTemplate;
            }

            // A separator wins over any display mode.
            if (entry.IsSeparator)
            {
                return Resources[StringResolver.GetString(-758236923)] as DataTemplate;
            }

            // The three multi modes share one template.
            if (entry.Mode == DisplayMode.MultiButton || entry.Mode == DisplayMode.MultiMenuButton
                || entry.Mode == DisplayMode.MultiSplitButton)
            {
                return Resources[StringResolver.GetString(-758236824)] as DataTemplate;
            }

            if (entry.Mode == DisplayMode.Button)
            {
                return Resources[StringResolver.GetString(-758236841)] as DataTemplate;
            }

            if (entry.Mode == DisplayMode.MenuButton)
            {
                return Resources[StringResolver.GetString(-758237505)] as DataTemplate;
            }

            if (entry.Mode == DisplayMode.SplitButton)
            {
                return Resources[StringResolver.GetString(-758237531)] as DataTemplate;
            }

            if (entry.Mode == DisplayMode.CheckButton)
            {
                return Resources[StringResolver.GetString(-758237558)] as DataTemplate;
            }

            if (entry.Mode == DisplayMode.StretchButton)
            {
                return Resources[StringResolver.GetString(-758237457)] as DataTemplate;
            }

            // Only Auto-style modes reach here: a command with sub items is a split button, a
            // command alone a plain button.
            if (entry.Command != null)
            {
                if (entry.SubItems != null)
                {
                    return Resources[StringResolver.GetString(-758237531)] as DataTemplate;
                }

                return Resources[StringResolver.GetString(-758236841)] as DataTemplate;
            }

            // Sub items without a command give a menu button; with neither, no template is chosen
            // and null is returned.
            if (entry.SubItems != null)
            {
                return Resources[StringResolver.GetString(-758237505)] as DataTemplate;
            }

            return null;
        }

        #endregion
    }
}
