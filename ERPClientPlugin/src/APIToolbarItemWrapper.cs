/*
 * Adapts a plugin-API toolbar item to the toolbar model interface. Most properties pass straight
 * through to the wrapped item, and its sub items are wrapped recursively as MenuActions. The
 * wrapper listens to the item's change notifications. A SubItems change rebuilds MenuActions, and
 * any other change is relayed under the same property name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.Common.WPF.Toolbar;
using System.ComponentModel;
using System.Windows.Input;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class APIToolbarItemWrapper : IToolbarItemModel, INotifyPropertyChanged
    {
        IToolbarItem m_item;

        public APIToolbarItemWrapper(IToolbarItem item)
        {
            m_item = item;
            // MenuActions is built before subscribing, so the wrapper is complete as soon as it is
            // constructed.
            TransformSubItems();
            if (item is INotifyPropertyChanged np)
            {
                PropertyChangedEventManager.AddHandler(np, APIToolItemWrapper_PropertyChanged, String.Empty);
            }
        }


        private void APIToolItemWrapper_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IToolbarItem.SubItems))
            {
                // SubItems itself is not relayed, because TransformSubItems raises MenuActions
                // instead.
                TransformSubItems();
                return;
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(e.PropertyName));
        }

        private void TransformSubItems()
        {
            var subItems = m_item.SubItems;
            if (subItems != null)
            {
                // An ObservableCollection is handed to a ProxyCollection together with a factory
                // that wraps each item. Any other sequence is wrapped once into an array snapshot,
                // so later changes inside it are only picked up after a SubItems notification.
                if (subItems is System.Collections.ObjectModel.ObservableCollection<IToolbarItem> oc)
                {
                    MenuActions = new ProxyCollection<APIToolbarItemWrapper, IToolbarItem>(
                       oc,
                        a => new APIToolbarItemWrapper(a)
                    );
                }
                else
                {
                    MenuActions = subItems
                        .Select(a => new APIToolbarItemWrapper(a))
                        .ToArray();
                }
            }
            else
            {
                MenuActions = null;
            }
            // This is raised even when MenuActions becomes null, so bound menus drop their stale
            // sub items.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(MenuActions)));
        }

        public int OrderIndex => m_item.OrderIndex;

        public string Name => m_item.Name;

        public string IconName => m_item.IconName;

        public ICommand Command => m_item.Command;

        public bool IsSeparator => m_item.IsSeparator;

        public bool IsVisible => m_item.IsVisible;

        public bool IsEnabled => m_item.IsEnabled;

        public bool AlignRight => m_item.AlignRight;

        public bool IsPermanent => m_item.IsPermanent;

        public string ToolTip => m_item.ToolTip;

        public IEnumerable<IToolbarItemModel> MenuActions { get; private set; }

        public IEnumerable<string> AlternativeNames => Array.Empty<string>();

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
