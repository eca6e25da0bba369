/*
 * Pairs a field type key with the display name shown for it.
 */
namespace TorroNix.FieldManagement.Models
{
    using System;

    public class ElementType
    {
        public ElementType()
        {
        }

        public String Type { get; set; }

        public String TypeName { get; set; }
    }
}
