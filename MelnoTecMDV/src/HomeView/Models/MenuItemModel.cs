using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DevExpress.Mvvm;
using MelnoTec.DMS.ClientPlugin.API;
using TorroNix.Collections;

namespace TorroNix.HomeView.Models
{
    /// <summary>
    /// A menu entry (IMenuItem of the client or a plug-in) on a home view page. The entry's commands are
    /// called with what they ask for: the page (IHomeViewContent), its window (IParentWindow), the window's id
    /// (string) or the page with the clicked element. An entry with sub entries opens them instead.
    /// </summary>
    internal class MenuItemModel : ViewModelBase, IMenuItemModel
    {
        private readonly IHomeViewContent m_content;
        private ProxyCollection<MenuItemModel, IMenuItem> m_subItems;

        public MenuItemModel(IHomeViewContent content, IMenuItem item, int index = 0, bool isConnectionMenu = false)
        {
            m_content = content;
            Item = item;
            Index = index;
            IsConnectionMenu = isConnectionMenu;
            Command = new DelegateCommand<FrameworkElement>(e => Execute(Item.Command, e), e => Item.Command == null || CanExecute(Item.Command, e));
            MainItemCommand = new DelegateCommand<FrameworkElement>(e => Execute(Item.MainItemCommand ?? Item.Command, e));
            if (item is INotifyPropertyChanged notify)
                PropertyChangedEventManager.AddHandler(notify, Item_PropertyChanged, string.Empty);
        }

        public IMenuItem Item { get; }

        /// <summary>The group the entry came in (menus are ordered by it, then by the entry's SortIndex).</summary>
        public int Index { get; }

        /// <summary>The entry is on a connection's page (not the start page).</summary>
        public bool IsConnectionMenu { get; }

        public string Name => Item.Name;
        public string IconName => Item.IconName;
        public string MainItemName => Item.MainItemName;
        public string MainItemIcon => Item.MainItemIcon;
        public bool ShowMainItem => Item.ShowMainItem;
        public bool IsVisible => Item.IsVisible;
        public bool ShowIndicator => Item.ShowIndicator;
        public int IndicatorValue => Item.IndicatorValue;
        public int SortIndex => Item.SortIndex;
        public bool HasSubItems => Item.SubItems?.Any() == true;

        public IEnumerable SubItems => Item.SubItems == null ? null : m_subItems ?? (m_subItems = new ProxyCollection<MenuItemModel, IMenuItem>(Item.SubItems, a => new MenuItemModel(m_content, a, Index, IsConnectionMenu)));

        /// <summary>Runs the entry (parameter: the clicked element, may be null); an entry with sub entries opens them.</summary>
        public ICommand Command { get; }

        public ICommand MainItemCommand { get; }

        private void Execute(ICommand command, FrameworkElement element)
        {
            if (command == null)
            {
                if (HasSubItems)
                    m_content.SelectedMenuItem = this;
                return;
            }
            var parameter = ParameterFor(command, element);
            if (command.CanExecute(parameter))
                command.Execute(parameter);
        }

        private bool CanExecute(ICommand command, FrameworkElement element) => command.CanExecute(ParameterFor(command, element));

        /// <summary>The parameter the command's type asks for (DelegateCommand&lt;T&gt;); the page when it names none.</summary>
        private object ParameterFor(ICommand command, FrameworkElement element)
        {
            var type = command.GetType();
            while (type != null && !(type.IsGenericType && type.GetGenericArguments().Length == 1))
                type = type.BaseType;
            var wanted = type?.GetGenericArguments()[0];
            if (wanted == null || wanted.IsInstanceOfType(m_content))
                return m_content;
            if (typeof(IParentWindow).IsAssignableFrom(wanted))
                return m_content.Parent?.ParentWindow;
            if (wanted == typeof(string))
                return m_content.Parent?.ParentWindow?.Id;
            if (wanted == typeof(ValueTuple<IHomeViewContent, FrameworkElement>))
                return (m_content, element);
            if (element != null && wanted.IsInstanceOfType(element))
                return element;
            return null;
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IMenuItem.SubItems))
                m_subItems = null;
            RaisePropertyChanged(string.IsNullOrEmpty(e.PropertyName) ? string.Empty : e.PropertyName);
            if (e.PropertyName == nameof(IMenuItem.SubItems))
                RaisePropertyChanged(nameof(HasSubItems));
        }
    }
}
