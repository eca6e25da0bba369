/*
 * Returned by IPreviewPlugin.PreloadPreview; UpdatePreviewInfo passes it new IPreviewInfo.
 */
namespace MelnoTec.DMS.ClientPlugin.API
{
    public interface IPreviewModel
    {
        void UpdatePreviewInfo(IPreviewInfo info);
    }
}
