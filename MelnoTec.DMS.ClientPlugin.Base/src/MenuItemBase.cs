/*
 * Implements a bindable menu item whose values mostly live in the BindableClass property store and
 * raise change notifications when set. The constructor sets defaults. MainItemName drives
 * ShowMainItem, which combines that name with an optional override. Subclasses override the
 * virtual members, for example HasView and CreateView.
 */
using MelnoTec.DMS.ClientPlugin.API;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace MelnoTec.DMS.ClientPlugin.Base
{
    public class MenuItemBase : BindableClass, IMenuItem
    {
        /// <summary>
        /// Leaves Id and Name null.
        /// </summary>
        public MenuItemBase() : this(null, null)
        {
        }

        public MenuItemBase(string id, string name)
        {
            Name = name;
            Id = id;
            // Defaults: visible, sort index 100, old menu hidden.
            IsVisible = true;
            SortIndex = 100;
            ShowOldMenu = false;
        }
        /// <summary>
        /// Protected setter, so only the constructor and subclasses assign the Id.
        /// </summary>
        public string Id { get; protected set; }

        public virtual string Name
        {
            get { return GetProperty(() => Name); }
            set { SetProperty(() => Name, value); }
        }

        
        public virtual string MainItemName
        {
            get { return GetProperty(() => MainItemName); }
            set
            {
                // When SetProperty reports a change, ShowMainItem is announced as well, because
                // its getter depends on MainItemName.
                if (SetProperty(() => MainItemName, value))
                {
                    RaisePropertyChanged("ShowMainItem");
                }
            }
        }
        public virtual string MainItemIcon
        {
            get { return GetProperty(() => MainItemIcon); }
            set { SetProperty(() => MainItemIcon, value); }
        }

        /// <summary>
        /// Null until ShowMainItem is set. Only a value of false changes the getter's result.
        /// </summary>
        bool? m_showMainIcon;
        public virtual bool ShowMainItem
        {
            // Example: with the override unset or true and MainItemName "Inbox", the result is
            // true. With MainItemName empty, the result is false even after setting true. With the
            // override false, the result is false for any name.
            get
            {
                if (m_showMainIcon == false) return false;
                return !String.IsNullOrEmpty(MainItemName);
            }
            set
            {
                // Stores the override without raising a change notification.
                m_showMainIcon = value;
            }
        }
        public virtual bool ShowOldMenu
        {
            get { return GetProperty(() => ShowOldMenu); }
            set { SetProperty(() => ShowOldMenu, value); }
        }
        public virtual ICommand MainItemCommand
        {
            get { return GetProperty(() => MainItemCommand); }
            set { SetProperty(() => MainItemCommand, value); }
        }

        /// <summary>
        /// IconName bypasses the property store and raises a change on every set, even when the
        /// value is unchanged.
        /// </summary>
        string m_icon;
        public virtual string IconName
        {
            get { return m_icon; }
            set
            {
                m_icon = value;
                RaisePropertyChanged("IconName");
            }
        }
        public virtual ObservableCollection<IMenuItem> SubItems
        {
            get { return GetProperty(() => SubItems); }
            set { SetProperty(() => SubItems, value); }
        }
        public virtual ICommand Command
        {
            get { return GetProperty(() => Command); }
            set { SetProperty(() => Command, value); }
        }

        public virtual bool HasView { get { return false; } }
        /// <summary>
        /// Returns null, in line with HasView being false for the base item.
        /// </summary>
        public virtual IViewControlWrapper CreateView()
        {
            return null;
        }

        public virtual bool ShowIndicator
        {
            get { return GetProperty(() => ShowIndicator); }
            set { SetProperty(() => ShowIndicator, value); }
        }
        public virtual int IndicatorValue
        {
            get { return GetProperty(() => IndicatorValue); }
            set { SetProperty(() => IndicatorValue, value); }
        }
        public virtual IndicatorType IndicatorFlags
        {
            get { return GetProperty(() => IndicatorFlags); }
            set { SetProperty(() => IndicatorFlags, value); }
        }
        public virtual bool IsVisible
        {
            get { return GetProperty(() => IsVisible); }
            set { SetProperty(() => IsVisible, value); }
        }
        public virtual int SortIndex
        {
            get { return GetProperty(() => SortIndex); }
            set { SetProperty(() => SortIndex, value); }
        }
        public virtual MenuFlags Flags
        {
            get { return GetProperty(() => Flags); }
            set { SetProperty(() => Flags, value); }
        }

        
    }
}
