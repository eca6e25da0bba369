using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Input;

namespace MelnoTec.Common.WPF.Toolbar
{
    /// <summary>
    /// How to display the toolbar button
    /// </summary>
    public enum DisplayMode
    {
        /// <summary>
        /// Display as button or menu button depending on existence of sub items.
        /// </summary>
        Auto = 0,

        /// <summary>
        /// Display as normal button.
        /// </summary>
        Button = 1,

        /// <summary>
        /// Display as button with drop down menu.
        /// </summary>
        MenuButton = 2,

        /// <summary>
        /// Display as one button and drop down menu arrow.
        /// </summary>
        SplitButton = 3,

        /// <summary>
        /// Display 3 buttons in a row, showing previous selection computing new round robin selection.
        /// </summary>
        MultiButton = 4,

        /// <summary>
        /// Display 3 buttons in a row with drop down menu, showing previous and the remaining.
        /// </summary>
        MultiMenuButton = 5,

        /// <summary>
        /// Display 4 buttons in a row, showing 3 previous selections.
        /// </summary>
        MultiSplitButton = 6,

        /// <summary>
        /// Display as a toggle button.
        /// </summary>
        CheckButton = 7,

        /// <summary>
        /// Display as a wide button.
        /// </summary>
        StretchButton = 8,
        // How the ERP plug-in (026) shows its toolbar entries (combined as flags there)
        TextAndImage = 16, Vertical = 32, Image = 64, Both = 128, ToolbarOnly = 256, ToolbarAndMenu = 512,
        // The desktop client's names: an entry of one action, a menu of actions, an action with a menu, a drop-down
        SingleAction = Button, MenuAction = MenuButton, MixedAction = SplitButton, DropDown = MenuButton, IconOnly = Image, ImageAndText = TextAndImage,
        // and its fixed-mode entries (shown only while the computed mode matches)
        Empty = 9, Menu = 10, Standard = 11, AlternativeStandard = 12,
    }

    /// <summary>
    /// Describes one toolbar entry; the toolbar picks the control from Mode, SubItems and
    /// IsSeparator.
    /// </summary>
    public interface IToolbarItem
    {
        /// <summary>
        /// Tells how to display the toolbar item.
        /// If <see cref="DisplayMode.Auto"/> then automatic detection of a sub menu will be done.
        /// Default: Auto
        /// </summary>
        DisplayMode Mode { get; }

        /// <summary>
        /// Some index alowing to sort the items.
        /// </summary>
        int OrderIndex { get; }

        /// <summary>
        /// Display name of the item.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Name of the icon resource to display or <code>null</code> if no image/icon name identifies them.
        /// </summary>
        string IconName { get; }

        /// <summary>
        /// Image to display on the toolbar item.
        /// </summary>
        ImageSource Image { get; }

        /// <summary>
        /// Command to bind.
        /// </summary>
        ICommand Command { get; }

        /// <summary>
        /// Tells the framework if this item is a separator.
        /// It is a filler for a space between two items.
        /// </summary>
        bool IsSeparator { get; }

        /// <summary>
        /// Hide the toolbar item by setting this property to false.
        /// </summary>
        bool IsVisible { get; }

        /// <summary>
        /// Disable the toolbar item by setting this property to false.
        /// </summary>
        bool IsEnabled { get; }

        /// <summary>
        /// Display the button stick to the right.
        /// Default behavior is a stick to the left.
        /// </summary>
        bool AlignRight { get; }

        /// <summary>
        /// The button is a lock by default. Only set to false if the button is deleted from
        /// the Toolbar.
        /// </summary>
        bool IsPermanent { get; }

        /// <summary>
        /// Toggle button activation state.
        /// if true, the toggle button is activated.
        /// </summary>
        bool IsChecked { get; }

        /// <summary>
        /// Tool tip text to display.
        /// </summary>
        string ToolTip { get; }

        /// <summary>
        /// Gets the sub items or <code>null</code>; cannot return empty collection.
        /// </summary>
        IEnumerable<IToolbarItem> SubItems { get; }

        /// <summary>
        /// Gets the alternative names or <code>null</code>; cannot return empty collection.
        /// </summary>
        IEnumerable<string> AlternativeNames { get; }
    }

}
