/*
 * Input to a preview action: the selected text and a RectangleF area.
 */
using System.Drawing;

namespace MelnoTec.DMS.ClientPlugin.API
{
    public interface IPreviewActionParameter
    {
        string SelectedText { get; }

        RectangleF Area { get; }
    }
}
