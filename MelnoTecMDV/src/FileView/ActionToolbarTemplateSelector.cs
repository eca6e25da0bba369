using System.Windows;
using System.Windows.Controls;
using TorroNix.FileView.Models;
using IFSModel = TorroNix.FieldManagement.Models.IFSModel;
using MelnoTec.Common.WPF.Toolbar;

namespace TorroNix.FileView
{
    /// <summary>
    /// Picks the toolbar template for an item: actions by separator flag and display mode, path
    /// entries by model type.
    /// </summary>
    internal class ActionToolbarTemplateSelector : DataTemplateSelector
    {
        #region properties

        /// <summary>
        /// Gets or sets sets the button toolbar template.
        /// </summary>
        public DataTemplate ButtonToolbarTemplate { get; set; }

        /// <summary>
        /// Gets or sets sets the button split toolbar template.
        /// </summary>
        public DataTemplate SplitButtonToolbarTemplate { get; set; }

        /// <summary>
        /// Gets or sets sets the dropdown toolbar template.
        /// </summary>
        public DataTemplate DropDownToolbarTemplate { get; set; }

        /// <summary>
        /// Gets or sets sets the separator template.
        /// </summary>
        public DataTemplate SeparatorTemplate { get; set; }

        /// <summary>
        /// Gets or sets sets the path toolbar template.
        /// </summary>
        public DataTemplate PathToolbarTemplate { get; set; }

        #endregion

        #region methods

        /// <summary>
        /// Selects the template.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="container">The container.</param>
        /// <returns></returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is FSToolbarAction action)
            {
                // Checked before the mode, so a separator gets the separator template whatever its
                // mode is.
                if (action.IsSeparator)
                    return SeparatorTemplate;

                switch (action.Mode)
                {
                    case DisplayMode.Button:
                        return ButtonToolbarTemplate;

                    case DisplayMode.SplitButton:
                        return SplitButtonToolbarTemplate;

                    case DisplayMode.DropDown:
                        return DropDownToolbarTemplate;

                    // Any other mode returns null, so WPF falls back to its default presentation
                    // for the item.
                    default:
                        return null;
                }
            }

            // Tested after the action check; an item that is neither an action nor a model gets no
            // template.
            if (item is IFSModel)
                return PathToolbarTemplate;
            return null;
        }

        #endregion
    }
}
