using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

#region Using Directives

#endregion

namespace MelnoTec.Common.WPF.Toolbar
{
    #region Using Directives

    #endregion

    /// <summary>
    ///     Displays toolbar items defined externally.
    /// </summary>
    /// <seealso cref="System.Windows.Controls.UserControl" />
    public partial class ToolbarControl : UserControl
    {
        #region Constructors

        /// <summary>
        ///     Instantiates a toolbar control.
        /// </summary>
        public ToolbarControl()
        {
            // Loads the XAML layout; must run before any named child elements are used.
            InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets/sets the alignment of the widget's (image, icon or button) graphical part or custom
        ///     widget with respect to the toolbar control's boundaries.
        /// </summary>
        public Dock GlyphAlignment
        {
            // A plain field, not a dependency property, so it cannot be bound and raises no change
            // notice.
            get { return m_GlyphAlignment; }
            set { m_GlyphAlignment = value; }
        }

        /// <summary>
        ///     Gets/sets a list of <see cref="IToolbarItem" /> to be displayed by the toolbar control.
        /// </summary>
        public IEnumerable<IToolbarItem> ToolbarItems
        {
            get { return (IEnumerable<IToolbarItem>)GetValue(ToolbarItemsProperty); }
            set { SetValue(ToolbarItemsProperty, value); }
        }

        /// <summary>
        ///     Gets/sets the size of the toolbar control's overall size for normal visibility mode.
        /// </summary>
        public int ImageSize
        {
            // Defaults to 32 through the property metadata.
            get { return (int)GetValue(ImageSizeProperty); }
            set { SetValue(ImageSizeProperty, value); }
        }

        /// <summary>
        ///     Gets/sets the toolbar control's position with respect to its container for normal
        ///     visibility mode.
        /// </summary>
        public Dock ImagePosition
        {
            // Defaults to Dock.Top through the property metadata.
            get { return (Dock)GetValue(ImagePositionProperty); }
            set { SetValue(ImagePositionProperty, value); }
        }

        /// <summary>
        ///     Gets/sets whether the toolbar labels should be hidden.
        /// </summary>
        public bool HideLabel
        {
            // Defaults to false, so labels are shown unless turned off.
            get { return (bool)GetValue(HideLabelProperty); }
            set { SetValue(HideLabelProperty, value); }
        }

        /// <summary>
        ///     Gets/sets whether the toolbar control's decoration should be hidden - meaning the icon
        ///     alongside the caption which was provided as content.
        /// </summary>
        public bool HideDecoration
        {
            get { return (bool)GetValue(HideDecorationProperty); }
            set { SetValue(HideDecorationProperty, value); }
        }

        #endregion

        #region Fields

        /// <summary>
        ///     The alignment of the widget's graphical part.
        /// </summary>
        private Dock m_GlyphAlignment;

        /// <summary>
        ///     The toolbar items property holding the entries displayed by the toolbar control.
        /// </summary>
        public static readonly DependencyProperty ToolbarItemsProperty = DependencyProperty.Register(StringResolver.GetString(-758237068),
            typeof(IEnumerable<IToolbarItem>), typeof(ToolbarControl));

        /// <summary>
        ///     The image size property controling the overall size of the toolbar control.
        /// </summary>
        public static readonly DependencyProperty ImageSizeProperty = DependencyProperty.Register(StringResolver.GetString(-758237081),
            typeof(int), typeof(ToolbarControl), new PropertyMetadata(32));

        /// <summary>
        ///     The image position property which controls the location of the toolbar control with
        ///     respect to the control's container.
        /// </summary>
        public static readonly DependencyProperty ImagePositionProperty = DependencyProperty.Register(StringResolver.GetString(-758237097),
            typeof(Dock), typeof(ToolbarControl), new PropertyMetadata(Dock.Top));

        /// <summary>
        ///     The hide label property which controls visibility of the toolbar control's caption.
        /// </summary>
        public static readonly DependencyProperty HideLabelProperty = DependencyProperty.Register(StringResolver.GetString(-758237117),
            typeof(bool), typeof(ToolbarControl), new PropertyMetadata(false));

        /// <summary>
        ///     The hide decoration property which controls visibility of the toolbar control's
        ///     decoration.
        /// </summary>
        public static readonly DependencyProperty HideDecorationProperty = DependencyProperty.Register(StringResolver.GetString(-758236749),
             typeof(bool), typeof(ToolbarControl), new PropertyMetadata(false));

        #endregion
    }
}
