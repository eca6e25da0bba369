/*
 * Root node of the settings tree. It owns a child collection that starts with one local
 * configuration item and receives the server nodes that ConfigModel adds later.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF.TreeView;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace TorroNix.Config
{
    class ConfigRootItem : ConfigTreeItemBase
    {
        ObservableCollection<IDynTreeItem> m_childItems;

        public ConfigRootItem(ConfigModel model)
            : base(model, "Root", tr._ ("Einstellungen"))
        {
            this.m_childItems = new ObservableCollection<IDynTreeItem>();

            // Added in the constructor, so the local item is the first child, ahead of any server
            // node.
            this.m_childItems.Add(new LocalConfigItem(model));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposable children are copied to an array first, so disposing cannot disturb
                // the enumeration; the collection is then cleared before base disposal.
                foreach(var disposable in this.m_childItems.OfType<IDisposable>().ToArray())
                {
                    disposable.Dispose();
                }

                this.m_childItems.Clear();
            }

            base.Dispose(disposing);
        }

        public override ObservableCollection<IDynTreeItem> ChildItems
        {
            get
            {
                return this.m_childItems;
            }
        }
    }
}
