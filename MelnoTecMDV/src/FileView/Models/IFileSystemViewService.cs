using System.Threading.Tasks;
using TorroNix.SystemItems;

namespace TorroNix.FileView.Models
{
    /// <summary>What the file view model asks of its view (the folder tree and content list).</summary>
    internal interface IFileSystemViewService
    {
        /// <summary>Selects the folder if the tree shows it; false otherwise.</summary>
        bool TryGotoFolder(BaseItem item);

        /// <summary>Opens the path in the tree and selects its content; gives the item reached.</summary>
        Task<BaseItem> GotoPath(GotoPath path);

        /// <summary>Loads the tree again.</summary>
        void Reload();

        /// <summary>The folder could not be loaded (access denied): its node is closed.</summary>
        void LoadFailed(BaseItem item);

        void ExpandNode(BaseItem item);
    }
}
