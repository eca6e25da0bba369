/*
 * An ISelectionInfo for a folder, adding its Link string.
 */
namespace MelnoTec.DMS.ClientPlugin.API
{
    public interface IFolderSelectionInfo : ISelectionInfo
    {
        string Link { get; }
    }
}
