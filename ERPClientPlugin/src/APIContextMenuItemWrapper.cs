/*
 * Adapts a plugin-API context menu item to the context-menu model interface. Name, icon, command,
 * separator and highlight are read live from the wrapped item, while order, visibility, tooltip
 * and submenu are fixed. An optional predicate can replace the command's own rule for the enabled
 * state.
 */
using System;
using System.Collections.Generic;
using MelnoTec.DMS.ClientPlugin.API;
using System.ComponentModel;
using System.Windows.Input;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class APIContextMenuItemWrapper : IContextMenuItemModel, INotifyPropertyChanged
    {
        IContextMenuItem m_item;
        Func<IContextMenuItem, bool> m_enabledFunc;

        public APIContextMenuItemWrapper(IContextMenuItem item, Func<IContextMenuItem, bool> enabledFunc = null)
        {
            m_item = item;
            m_enabledFunc = enabledFunc;
            if (item is INotifyPropertyChanged np)
            {
                // Subscribing through the weak event manager with an empty property name delivers
                // every change notification, and the source item does not keep this wrapper alive.
                PropertyChangedEventManager.AddHandler(np, APIContextItemWrapper_PropertyChanged, String.Empty);
            }
        }

        private void APIContextItemWrapper_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(e.PropertyName));
            if (m_enabledFunc != null)
            {
                // A custom predicate may depend on any property of the item, so every relayed
                // change also raises IsEnabled.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnabled)));
            }
        }

        public int OrderIndex => 0;

        public string Name => m_item.Name;

        public string IconName => m_item.IconName;

        public ICommand Command => m_item.Command;

        public bool IsSeparator => m_item.IsSeparator;

        public bool IsVisible => true;

        public bool IsEnabled
        {
            get
            {
                // Without a predicate the command decides, and a null command leaves the item
                // enabled.
                if (m_enabledFunc == null)
                    return Command?.CanExecute(null) ?? true;

                return m_enabledFunc.Invoke(m_item);
            }
        }

        public bool Highlight => m_item.Highlight;

        public string ToolTip => null;

        public IEnumerable<IContextMenuItemModel> MenuActions => null;

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
