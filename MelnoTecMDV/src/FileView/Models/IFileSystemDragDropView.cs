using MelnoTec.DMS.ClientPlugin.API;
using TorroNix.SystemItems;

namespace TorroNix.FileView.Models
{
    /// <summary>The view a drag and drop starts from or ends in (its window, selection and focus).</summary>
    internal interface IFileSystemDragDropView
    {
        IParentWindow Window { get; }

        void ClearSelection();

        void Focus();

        void SelectItem(BaseItem item);
    }
}
