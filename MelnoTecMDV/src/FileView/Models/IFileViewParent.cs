using MelnoTec.DMS.ClientPlugin.API;

namespace TorroNix.FileView.Models
{
    internal interface IFileViewParent
    {
        /// <summary>
        /// The window the file view belongs to.
        /// </summary>
        IParentWindow Window { get; }
    }
}
