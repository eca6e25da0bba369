using System.Windows;
using System.Windows.Media;
using DevExpress.Mvvm;

#region Using Directives

#endregion

namespace MelnoTec.Common.WPF.Toolbar
{
    #region Using Directives

    #endregion

    /// <summary>
    ///     Provides properties shared between <see cref="BaseToolbarItem" /> entries displaying
    ///     content.
    /// </summary>
    public class BaseContentToolbarItem : BaseToolbarItem, IContentToolbarItem
    {
        #region Constructors

        /// <summary>
        ///     Instantiates an instance of <see cref="BaseContentToolbarItem" />.
        /// </summary>
        public BaseContentToolbarItem()
        {
            // Content entries stretch over the remaining width unless a caller overrides these
            // defaults.
            FillSpace = true;
            ContentAlignment = HorizontalAlignment.Stretch;
        }

        #endregion

        #region Implementation of IContentToolbarItem

        /// <summary>
        ///     Gets/sets the DataTemplate used to display the content in the toolbar.
        /// </summary>
        public DataTemplate ContentTemplate
        {
            // Values live in the ViewModelBase property store under a fixed key, so the getter and
            // setter must use the same key.
            get { return GetValue<DataTemplate>(StringResolver.GetString(-758236309)); }
            set { SetValue(value, StringResolver.GetString(-758236309)); }
        }

        /// <summary>
        ///     Gets/sets whether the toolbar entry's content should fill the whole remaining space.
        /// </summary>
        public bool FillSpace
        {
            get { return GetValue<bool>(StringResolver.GetString(-758236335)); }
            set { SetValue(value, StringResolver.GetString(-758236335)); }
        }

        /// <summary>
        ///     Gets/sets how the content should be aligned within the toolbar entry's space.
        /// </summary>
        public HorizontalAlignment ContentAlignment
        {
            get { return GetValue<HorizontalAlignment>(StringResolver.GetString(-758236351)); }
            set { SetValue(value, StringResolver.GetString(-758236351)); }
        }

        #endregion
    }
}
