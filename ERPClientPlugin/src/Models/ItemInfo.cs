/*
 * Plain pair of a display text and a one-character value.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    public class ItemInfo
    {
        public string Text { get; set; }

        public char Value { get; set; }
    }
}
