// Stand-in for the ERP server (not the real server): its in-memory store. Applications hold view
// groups and views; each view shows the records of one table, whose reference (ViewRef) also names
// the table's dialog and import. Requests change the records, locks and sessions kept here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ErpServer
{
    /// <summary>Storage types as the client numbers them (String 1, Integer 2, DateTime 3, Decimal 4, Boolean 5).</summary>
    public enum StorageType
    {
        Undefined = 0,
        String = 1,
        Integer = 2,
        DateTime = 3,
        Decimal = 4,
        Boolean = 5,
    }

    public class Column
    {
        /// <summary>Data types as the client numbers them (TextLine 8, IntNumber 2, DateTime 18, DecimalNumber 10, Boolean 11).</summary>
        public int DataType => Type == StorageType.Integer ? 2 : Type == StorageType.DateTime ? 18 : Type == StorageType.Decimal ? 10 : Type == StorageType.Boolean ? 11 : 8;
        public string FieldName;
        public string DisplayName;
        public StorageType Type;
        /// <summary>The value a new entity gets, or null.</summary>
        public object Default;
    }

    public class Table
    {
        public int Reference;
        public string Name;
        public string DisplayName;
        public List<Column> Columns = new List<Column>();
        public Dictionary<int, Dictionary<string, object>> Records = new Dictionary<int, Dictionary<string, object>>();
        public int NextId = 1;
        public List<ImportConfig> ImportConfigs = new List<ImportConfig>();

        public Column Column(string name) => Columns.FirstOrDefault(c => string.Equals(c.FieldName, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>Reads a value written as text (import files, entity properties) as the column's type.</summary>
        public static object Parse(Column column, string text)
        {
            if (string.IsNullOrEmpty(text))
                return null;
            switch (column.Type)
            {
                case StorageType.Integer: return int.Parse(text, CultureInfo.InvariantCulture);
                case StorageType.Decimal: return decimal.Parse(text, CultureInfo.InvariantCulture);
                case StorageType.Boolean: return bool.Parse(text);
                case StorageType.DateTime: return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                default: return text;
            }
        }
    }

    /// <summary>An import configuration of a table: its name, the file type the client reads and the reader's settings.</summary>
    public class ImportConfig
    {
        public string Name;
        public string Type;
        public string Config;
    }

    /// <summary>An action of the root properties that no table's import configuration gives (e.g. an XML translation table).</summary>
    public class RootAction
    {
        public int ActionType;
        public string ActionName;
        public string ActionParameter;
        public int DialogRef;
    }

    /// <summary>A document an import attached to a field of a record, or added to the field's directory.</summary>
    public class Document
    {
        public int TableReference;
        public int EntityId;
        public string FieldName;
        public string FileName;
        public byte[] Data;
        public bool InDirectory;
    }

    public class Application
    {
        public int Id;
        public string Name;
        public string DisplayName;
        public int RootViewGroupId;
        /// <summary>The application's stored JSON configuration (its "menu" array among others).</summary>
        public string ExtendedConfiguration;
    }

    public class ViewGroup
    {
        public int Id;
        public int ApplicationId;
        public int? ParentId;
        public string DisplayName;
        public int? ViewId;
    }

    public class View
    {
        public int Id;
        public int ApplicationId;
        public string Name;
        public int TableReference;
    }

    public class Store
    {
        public uint ApiVersion { get; set; } = 74;
        public string[] ApiKeys { get; set; } = { "WeldaVik", "DMSERP" };
        public string SessionId { get; set; } = "erp-session";
        public string Token { get; set; } = "erp-token";

        public List<Application> Applications { get; } = new List<Application>();
        public List<ViewGroup> ViewGroups { get; } = new List<ViewGroup>();
        public List<View> Views { get; } = new List<View>();
        public List<Table> Tables { get; } = new List<Table>();
        public List<RootAction> RootActions { get; } = new List<RootAction>();
        public List<Document> Documents { get; } = new List<Document>();

        /// <summary>Named locks: name to the number of holders and whether one holds it alone.</summary>
        public Dictionary<string, Tuple<int, bool>> NamedLocks { get; } = new Dictionary<string, Tuple<int, bool>>();

        public readonly object Sync = new object();

        /// <summary>A store with one application "crm": a group "Kontakte" with the view of table 100, which has a CSV import "Kontakte".</summary>
        public Store()
        {
            var contacts = new Table { Reference = 100, Name = "contacts", DisplayName = "Kontakte" };
            contacts.Columns.Add(new Column { FieldName = "Name", DisplayName = "Name", Type = StorageType.String });
            contacts.Columns.Add(new Column { FieldName = "City", DisplayName = "Ort", Type = StorageType.String, Default = "Berlin" });
            contacts.Columns.Add(new Column { FieldName = "Revenue", DisplayName = "Umsatz", Type = StorageType.Decimal, Default = 0m });
            contacts.Columns.Add(new Column { FieldName = "Since", DisplayName = "Kunde seit", Type = StorageType.DateTime });
            contacts.Columns.Add(new Column { FieldName = "Active", DisplayName = "Aktiv", Type = StorageType.Boolean, Default = true });
            contacts.ImportConfigs.Add(new ImportConfig { Name = "Kontakte", Type = ".csv" });
            Tables.Add(contacts);
            Add(contacts, "Müller GmbH", "Berlin", 1200.50m, new DateTime(2019, 4, 1, 0, 0, 0, DateTimeKind.Utc), true);
            Add(contacts, "Schmidt KG", "Hamburg", 300m, new DateTime(2021, 1, 15, 0, 0, 0, DateTimeKind.Utc), true);
            Add(contacts, "O'Brien Ltd", "Dublin", 75.25m, new DateTime(2022, 9, 30, 0, 0, 0, DateTimeKind.Utc), false);

            Applications.Add(new Application { Id = 1, Name = "crm", DisplayName = "CRM", RootViewGroupId = 10 });
            ViewGroups.Add(new ViewGroup { Id = 10, ApplicationId = 1, DisplayName = "CRM" });
            ViewGroups.Add(new ViewGroup { Id = 11, ApplicationId = 1, ParentId = 10, DisplayName = "Kontakte", ViewId = 20 });
            Views.Add(new View { Id = 20, ApplicationId = 1, Name = "Kontakte", TableReference = 100 });
        }

        private static void Add(Table table, string name, string city, decimal revenue, DateTime since, bool active)
        {
            table.Records[table.NextId++] = new Dictionary<string, object>
            {
                ["Name"] = name, ["City"] = city, ["Revenue"] = revenue, ["Since"] = since, ["Active"] = active
            };
        }

        public Table Table(int reference) => Tables.FirstOrDefault(t => t.Reference == reference);
    }
}
