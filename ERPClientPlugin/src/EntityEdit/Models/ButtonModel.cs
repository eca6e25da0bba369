using MelnoTec.Common.WPF.Toolbar;
using System.Collections.Generic;
using System.Windows.Input;
using MelnoTec.SME.SharedTypes.Layout;
using System.Windows.Media;
using DevExpress.Mvvm;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models
{
    /// <summary>
    /// Wrapper around ActionType for layouts with additional boolean properties
    /// </summary>
    internal class ButtonModel : ViewModelBase, IToolbarItem
    {

        public ButtonModel()
            : base()
        {
            // Empty rather than null so consumers can enumerate it without checks.
            AlternativeNames = new string[] { };
            IsVisible = true;
            IsEnabled = true;
            // Buttons show an image unless a layout sets another mode.
            Mode = DisplayMode.Image;
        }

        /// <summary>
        /// Binding to object class
        /// </summary>
        public DisplayMode Mode
        {
            get { return GetValue<DisplayMode>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Binding to image class
        /// </summary>
        public ImageSource Image
        {
            get { return GetValue<ImageSource>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Binding to check status for toggle mode
        /// </summary>
        public bool IsChecked
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Binding to name property
        /// </summary>
        public string Name
        {
            get { return GetValue<string>(); }
            set
            {
                // ToolTip falls back to Name, so bound tooltips must refresh when the name
                // changes.
                if (SetValue(value))
                {
                    RaisePropertiesChanged(nameof(ToolTip));
                }
            }
        }

        public string IntName { get => GetValue<string>(); set => SetValue(value);  }

        public bool AlignRight { get => GetValue<bool>(); set => SetValue(value);  }

        public string IconName { get => GetValue<string>(); set => SetValue(value);  }

        /// <summary>
        /// Binding to visibility property
        /// </summary>
        public bool IsVisible
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Binding to enabled property
        /// </summary>
        public bool IsEnabled
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Binding to command class
        /// </summary>
        public ICommand Command
        {
            get { return GetValue<ICommand>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Binding to order index class
        /// </summary>
        public int OrderIndex
        {
            get { return GetValue<int>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Indicates whether this element is a separator element
        /// </summary>
        public bool IsSeparator
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Binding to isPermanent property
        /// </summary>
        public bool IsPermanent
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// An empty or null stored tooltip yields the button name.
        /// </summary>
        public string ToolTip
        {
            get
            {
                string toolTip = GetValue<string>();
                if (!string.IsNullOrEmpty(toolTip))
                {
                    return toolTip;
                }

                return this.Name;
            }
            set { SetValue(value); }
        }

        public IEnumerable<IToolbarItem> SubItems
        {
            get => GetValue<IEnumerable<IToolbarItem>>();
            set => SetValue(value);
        }

        public IEnumerable<string> AlternativeNames { get => GetValue<IEnumerable<string>>(); set => SetValue(value); }
    }
}
