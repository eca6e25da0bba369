using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;

namespace MelnoTec.Common.WPF.TreeView
{
    public interface IDynTreeItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Identifier of the node within the tree.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Icon name if icon is to be looked up with an icon service.
        /// </summary>
        string IconName { get; }

        /// <summary>
        /// Gets the parent dynamic tree item.
        /// </summary>
        IDynTreeItem Parent { get; }

        /// <summary>
        /// Setting this is expected to trigger child loading.
        /// </summary>
        bool IsExpanded { get; set; }

        /// <summary>
        /// True while child items are being fetched asynchronously.
        /// </summary>
        bool IsLoading { get; set; }

        /// <summary>
        /// Gets whether the item has child items.
        /// </summary>
        bool HasChildren { get; }

        /// <summary>
        /// Child items of the node.
        /// </summary>
        ObservableCollection<IDynTreeItem> ChildItems { get; }
    }
}
