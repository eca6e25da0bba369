/*
 * Plain data holder that pairs a label identifier with its display color.
 */
using System.Drawing;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class CustomLabel
    {
        public CustomLabel()
        {

        }

        public string Id { get; set; }
        public Color Color { get; set; }

    }


}
