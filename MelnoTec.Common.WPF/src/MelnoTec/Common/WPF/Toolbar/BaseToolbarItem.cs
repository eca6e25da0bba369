using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Mvvm;

#region Using Directives

#endregion

namespace MelnoTec.Common.WPF.Toolbar
{
    #region Using Directives

    #endregion

    /// <summary>
    ///     Base class for toolbar entries.
    /// </summary>
    public class BaseToolbarItem : ViewModelBase, IToolbarItem
    {
        #region Constructors

        /// <summary>
        ///     Builds an instance of <see cref="BaseToolbarItem" />.
        /// </summary>
        public BaseToolbarItem()
        {
            // Defaults: automatic display, enabled and visible; without these the stored bools
            // would read false and hide the entry.
            Mode = DisplayMode.Auto;
            IsEnabled = true;
            IsVisible = true;
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets/sets return the mode used to display this entry.
        /// </summary>
        public virtual DisplayMode Mode
        {
            // All properties are kept in the ViewModelBase store keyed by name, so changes raise
            // property-changed notifications.
            get { return GetValue<DisplayMode>(StringResolver.GetString(-758237016)); }
            set { SetValue(value, StringResolver.GetString(-758237016)); }
        }

        /// <summary>
        ///     Gets/sets the order index for displaying toolbar entries.
        /// </summary>
        public virtual int OrderIndex
        {
            get { return GetValue<int>(StringResolver.GetString(-758237021)); }
            set { SetValue(value, StringResolver.GetString(-758237021)); }
        }

        /// <summary>
        ///     Gets/sets the name of the toolbar entry - usually provided on the <see cref="Mode" />
        ///     <see cref="DisplayMode.Button" />.
        /// </summary>
        public virtual string Name
        {
            get { return GetValue<string>(StringResolver.GetString(-758237044)); }
            // ToolTip falls back to Name, so a real change of Name also raises a change for the
            // tooltip key.
            set { if (SetValue(value, StringResolver.GetString(-758237044))) { RaisePropertyChanged(StringResolver.GetString(-758237049)); } }
        }

        /// <summary>
        ///     Gets/sets the name of the toolbar entry's icon - a file name usually.
        /// </summary>
        public virtual string IconName
        {
            get { return GetValue<string>(StringResolver.GetString(-758235422)); }
            set { SetValue(value, StringResolver.GetString(-758235422)); }
        }

        /// <summary>
        ///     Gets/sets the actual image of the toolbar entry's icon.
        /// </summary>
        public virtual ImageSource Image
        {
            get { return GetValue<ImageSource>(StringResolver.GetString(-758236939)); }
            set { SetValue(value, StringResolver.GetString(-758236939)); }
        }

        /// <summary>
        ///     Gets/sets the command which should be executed when the toolbar entry is activated.
        /// </summary>
        public virtual ICommand Command
        {
            get { return GetValue<ICommand>(StringResolver.GetString(-758236951)); }
            set { SetValue(value, StringResolver.GetString(-758236951)); }
        }

        /// <summary>
        ///     Gets/sets whether this entry should be a separator.
        /// </summary>
        public virtual bool IsSeparator
        {
            get { return GetValue<bool>(StringResolver.GetString(-758236961)); }
            set { SetValue(value, StringResolver.GetString(-758236961)); }
        }

        /// <summary>
        ///     Gets/sets whether this entry should be visible.
        /// </summary>
        public virtual bool IsVisible
        {
            get { return GetValue<bool>(StringResolver.GetString(-758236983)); }
            set { SetValue(value, StringResolver.GetString(-758236983)); }
        }

        /// <summary>
        ///     Gets/sets whether this entry should be enabled and respond to user input.
        /// </summary>
        public virtual bool IsEnabled
        {
            get { return GetValue<bool>(StringResolver.GetString(-758237127)); }
            set { SetValue(value, StringResolver.GetString(-758237127)); }
        }

        /// <summary>
        ///     Gets/sets whether this entry should be aligned to the right of the toolbar control.
        /// </summary>
        public virtual bool AlignRight
        {
            get { return GetValue<bool>(StringResolver.GetString(-758237143)); }
            set { SetValue(value, StringResolver.GetString(-758237143)); }
        }

        /// <summary>
        ///     Gets/sets whether this entry should be permanent - in other words it should be shown
        ///     on decorated toolbars as well.
        /// </summary>
        public virtual bool IsPermanent
        {
            get { return GetValue<bool>(StringResolver.GetString(-758237158)); }
            set { SetValue(value, StringResolver.GetString(-758237158)); }
        }

        /// <summary>
        ///     Gets/sets whether this entry is checked.
        /// </summary>
        public virtual bool IsChecked
        {
            get { return GetValue<bool>(StringResolver.GetString(-758237180)); }
            set { SetValue(value, StringResolver.GetString(-758237180)); }
        }

        /// <summary>
        ///     Gets/sets text to be shown as a tooltip for this entry.
        /// </summary>
        public string ToolTip
        {
            get
            {
                // Reads the stored tooltip under the same key that the Name setter raises.
                string tooltipText = GetValue<string>(StringResolver.GetString(-758237049));
                if (!string.IsNullOrEmpty(tooltipText))
                {
                    // An empty or null tooltip counts as unset and the entry name is shown
                    // instead.
                    return tooltipText;
                }

                return Name;
            }
            // The stored value can be empty while the getter still returns Name, so bindings will
            // show the name.
            set { SetProperty(() => ToolTip, value); }
        }

        #endregion

        #region Implementation of IToolbarItem

        /// <summary>
        ///     Gets/sets a list of sub items to be show inside a drop down widget.
        /// </summary>
        public virtual IEnumerable<IToolbarItem> SubItems
        {
            // The base entry never has sub items; template selectors treat null as no drop-down,
            // so subclasses override this to get menus.
            get { return null; }
        }

        /// <summary>
        ///     Gets/sets a list of alternative names to be used when called as a command using the
        ///     toolbar name.
        /// </summary>
        public virtual IEnumerable<string> AlternativeNames
        {
            // Null means no extra names; subclasses supply them by overriding.
            get { return null; }
        }

        #endregion
    }
}
