namespace TorroNix.FieldManagement.Models
{
    using System;

    /// <summary>
    /// A table field's configuration as stored (XML) in the field's Config: its columns, by name (the
    /// form the ERP plug-in reads when it assigns its table columns to the field).
    /// </summary>
    [Serializable]
    public class TableConfiguration
    {
        public ColumnConfig[] Columns;
    }
}
