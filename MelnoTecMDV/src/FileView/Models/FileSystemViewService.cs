using System.Threading.Tasks;
using DevExpress.Mvvm.UI;
using TorroNix.SystemItems;

namespace TorroNix.FileView.Models
{
    /// <summary>The file view's tree as its model sees it (attached to the FileSystemView control).</summary>
    internal class FileSystemViewService : ServiceBase, IFileSystemViewService
    {
        /// <summary>
        /// Null until the service is attached to a FileSystemView or to a control whose DataContext
        /// is a FileSystemViewModel. Until then every member does nothing or returns false or null.
        /// </summary>
        private FolderViewModel Tree => ((AssociatedObject as Views.FileSystemView)?.Model ?? AssociatedObject?.DataContext as FileSystemViewModel)?.FolderViewModel;

        public bool TryGotoFolder(BaseItem item) => Tree?.TryGotoFolder(item) == true;

        public Task<BaseItem> GotoPath(GotoPath path) => Tree?.GotoPath(path) ?? Task.FromResult<BaseItem>(null);

        public void Reload() => Tree?.Reload();

        public void LoadFailed(BaseItem item)
        {
            // Collapses the node, so an item whose load failed is not shown as open.
            var node = Tree?.RootNode.Find(item);
            if (node != null)
                node.IsExpanded = false;
        }

        public void ExpandNode(BaseItem item)
        {
            var node = Tree?.RootNode.Find(item);
            if (node != null)
                node.IsExpanded = true;
        }
    }
}
