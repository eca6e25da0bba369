/*
 * Models a simple toolbar button. Its name, icon, command and display mode are stored in plain
 * settable fields. Every other IToolbarItem member returns a fixed value: enabled, visible,
 * unchecked, not permanent, not a separator, left aligned, order index 0, no image and no sub
 * items. The tooltip shows the name.
 */
using MelnoTec.Common.WPF.Toolbar;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;

namespace TorroNix.Config
{
    class ConfigControlToolbarItem : ViewModelBase, IToolbarItem
    {
        DisplayMode m_Mode;
        ICommand m_Command;
        string m_IconName;
        string m_Name;

        #region IToolbarItem Members
        /// <summary>
        /// The setters here and below only store the value and raise no property change
        /// notification, so ConfigModel assigns Name, IconName and Command before adding the item
        /// to its toolbar list.
        /// </summary>
        public DisplayMode Mode
        {
            get
            {
                return this.m_Mode;
            }
            set
            {
                this.m_Mode = value;
            }
        }

        public ImageSource Image
        {
            get { return null; }
        }

        public bool IsChecked
        {
            get { return false; }
        }

        public ICommand Command
        {
            get
            {
                return this.m_Command;
            }
            set
            {
                this.m_Command = value;
            }
        }

        public virtual string IconName
        {
            get
            {
                return this.m_IconName;
            }
            set
            {
                this.m_IconName = value;
            }
        }

        public bool AlignRight
        {
            get { return false; }
        }

        public bool IsEnabled
        {
            get { return true; }
        }

        public bool IsPermanent
        {
            get { return false; }
        }

        public bool IsSeparator
        {
            get { return false; }
        }

        public bool IsVisible
        {
            get { return true; }
        }

        public IEnumerable<IToolbarItem> SubItems
        {
            get { return null; }
        }

        public int OrderIndex
        {
            get { return 0; }
        }

        public virtual string Name
        {
            get
            {
                return this.m_Name;
            }
            set
            {
                this.m_Name = value;
            }
        }

        public string ToolTip
        {
            // Reads Name on every call, so the tooltip follows any later rename.
            get { return this.Name; }
        }

        public IEnumerable<string> AlternativeNames
        {
          // Returns an empty array here, while SubItems returns null.
          get { return Array.Empty<string>(); }
        }
        #endregion
    }
}
