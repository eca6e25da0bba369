using System.Collections.Generic;
using System.Threading.Tasks;
using MelnoTec.DMS.ClientPlugin.API;
using TorroNix.SystemItems;

namespace TorroNix.FileView.Models
{
    /// <summary>
    /// The client's preview area (tabs of previews) as the file views use it: the plug-in API's
    /// controller plus the previews of the client's own items and the layout it keeps.
    /// </summary>
    internal interface IPreviewControllerInt : IPreviewController
    {
        /// <summary>The kinds of preview tabs the user chose last (the latest first).</summary>
        PreviewType[] LastTypes { get; }

        /// <summary>Adds a tab showing the item's content (a file, a version, an attachment).</summary>
        Task<IPreviewItem> AddItemPreview(BaseItem item, string header);

        /// <summary>Adds a tab showing the item's description (its details as HTML).</summary>
        Task<IPreviewItem> AddItemDescriptionPreview(BaseItem item, string header);

        /// <summary>A preview plug-in shows the item's content.</summary>
        bool IsPreviewSupported(BaseItem item);

        void SaveState(UIState state);

        void RestoreState(UIState state);
    }
}
