/*
 * Pairs a name, which may be null, with a ValueSortOrder value.
 */
namespace TorroNix.FieldManagement.Models
{
    using System;

    public class AvailableSortOrder
    {
        public AvailableSortOrder()
        {
        }

        public String? Name { get; set; }

        public ValueSortOrder SortOrder { get; set; }
    }
}
