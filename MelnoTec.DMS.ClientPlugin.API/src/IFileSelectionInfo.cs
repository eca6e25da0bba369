/*
 * An ISelectionInfo for a file, adding its Link string.
 */
namespace MelnoTec.DMS.ClientPlugin.API
{
    public interface IFileSelectionInfo : ISelectionInfo
    {
        string Link { get; }
    }
}
