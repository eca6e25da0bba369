/*
 * One marked region in a preview, with a name, area, comment, author and color.
 */
using System.Drawing;
using System.Windows.Media;

namespace MelnoTec.DMS.ClientPlugin.API
{
    public interface IPreviewSelection
    {
        string Name { get; }

        RectangleF Area { get; }

        string Comment { get; }

        string Author { get; }

        /// <summary>
        /// Color is fully qualified because both imported namespaces define a Color type.
        /// </summary>
        System.Windows.Media.Color Color { get; }
    }
}
