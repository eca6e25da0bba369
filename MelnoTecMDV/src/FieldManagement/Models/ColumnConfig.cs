/*
 * Holds the name of a column; the name may be null.
 */
namespace TorroNix.FieldManagement.Models
{
    using System;

    public class ColumnConfig
    {
        public ColumnConfig()
        {
        }

        public String? Name { get; set; }
    }
}
