using System.Windows;

#region Using Directives

#endregion

namespace MelnoTec.Common.WPF.Toolbar
{
    #region Using Directives

    #endregion

    /// <summary>
    ///     Interface for toolbar entries displaying contents.
    /// </summary>
    public interface IContentToolbarItem : IToolbarItem
    {
        /// <summary>
        ///     Gets/sets the DataTemplate used to display the content in the toolbar.
        /// </summary>
        DataTemplate ContentTemplate { get; set; }

        /// <summary>
        ///     Gets/sets whether the toolbar entry's content should fill the whole remaining space.
        /// </summary>
        bool FillSpace { get; set; }

        /// <summary>
        ///     Gets/sets how the content should be aligned within the toolbar entry's space.
        /// </summary>
        HorizontalAlignment ContentAlignment { get; set; }
    }
}
