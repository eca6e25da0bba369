using System;
using System.Collections.Generic;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;

namespace TorroNix.FileView
{
    /// <summary>
    /// The entries of a grid menu being built (the search view's column menu): which menu, the
    /// column it opened on and its items, in order.
    /// </summary>
    internal class UpdateContextMenuEventArgs : EventArgs
    {
        public enum MenuType
        {
            Column
        }

        public UpdateContextMenuEventArgs(MenuType type, ColumnBase column, List<BarItem> items)
        {
            Type = type;
            Column = column;
            Items = items;
        }

        public MenuType Type { get; }

        public ColumnBase Column { get; }

        public List<BarItem> Items { get; }
    }
}
