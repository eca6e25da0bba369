using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using MelnoTec.Common.WPF.Toolbar;
using MelnoTec.DMS.ClientPlugin.API;

namespace TorroNix.Config
{
    /// <summary>
    /// A configuration page's additional toolbar entry (a plug-in's IToolbarItemModel) as the configuration window's
    /// toolbar shows it; changes are passed on, menu actions become sub items.
    /// </summary>
    internal class APIToolbarItemWrapper : IToolbarItem, INotifyPropertyChanged
    {
        private readonly IToolbarItemModel m_item;

        public APIToolbarItemWrapper(IToolbarItemModel item)
        {
            m_item = item;
            // The weak event manager lets the wrapper be collected while the model lives on;
            // string.Empty subscribes to all properties.
            if (item is INotifyPropertyChanged np)
                PropertyChangedEventManager.AddHandler(np, Item_PropertyChanged, string.Empty);
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(e.PropertyName == nameof(IToolbarItemModel.MenuActions) ? nameof(SubItems) : e.PropertyName));

        public DisplayMode Mode => DisplayMode.Auto;

        public int OrderIndex => m_item.OrderIndex;

        public string Name => m_item.Name;

        public string IconName => m_item.IconName;

        public ImageSource Image => null;

        public ICommand Command => m_item.Command;

        public bool IsSeparator => m_item.IsSeparator;

        public bool IsVisible => m_item.IsVisible;

        public bool IsEnabled => m_item.IsEnabled;

        public bool AlignRight => m_item.AlignRight;

        public bool IsPermanent => m_item.IsPermanent;

        public bool IsChecked => false;

        public string ToolTip => m_item.ToolTip;

        /// <summary>
        /// Builds new wrappers on every get; null when the model has no menu actions.
        /// </summary>
        public IEnumerable<IToolbarItem> SubItems => m_item.MenuActions?.Select(a => (IToolbarItem)new APIToolbarItemWrapper(a)).ToArray();

        public IEnumerable<string> AlternativeNames => null;

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
