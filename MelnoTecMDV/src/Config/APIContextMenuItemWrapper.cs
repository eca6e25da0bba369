using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using MelnoTec.DMS.ClientPlugin.API;

namespace TorroNix.Config
{
    /// <summary>
    /// A context menu entry of a configuration page (or a plug-in's) as the menu builder reads it; changes of the
    /// entry are passed on, its menu actions become sub entries.
    /// </summary>
    internal class APIContextMenuItemWrapper : INotifyPropertyChanged
    {
        private readonly IContextMenuItemModel m_item;

        public APIContextMenuItemWrapper(IContextMenuItemModel item)
        {
            m_item = item;
            SubItems = item.MenuActions?.Select(a => new APIContextMenuItemWrapper(a)).ToArray();
            if (item is INotifyPropertyChanged np)
                PropertyChangedEventManager.AddHandler(np, Item_PropertyChanged, string.Empty);
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(e.PropertyName));

        public int OrderIndex => m_item.OrderIndex;

        public string Name => m_item.Name;

        public string IconName => m_item.IconName;

        /// <summary>The API's entries name their icon (IconName); they hand over no image.</summary>
        public ImageSource Image => null;

        public ICommand Command => m_item.Command;

        public bool Highlight => m_item.Highlight;

        public bool IsSeparator => m_item.IsSeparator;

        public bool IsVisible => m_item.IsVisible;

        public bool IsEnabled => m_item.IsEnabled;

        public string ToolTip => m_item.ToolTip;

        public IEnumerable<APIContextMenuItemWrapper> SubItems { get; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
