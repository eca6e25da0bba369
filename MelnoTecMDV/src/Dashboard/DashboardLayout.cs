using DevExpress.Data.Filtering;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Printing.Native;

using System.Collections.Generic;
using System.Linq;

using MelnoTec.Common;


namespace TorroNix.Dashboard
{
    /// <summary>
    /// Stellt ein Layout zur Wiederherstellung bereit
    /// </summary>
    public partial class DashboardLayout
    {
        /// <summary>The UI state's key of the remembered layout (JSON).</summary>
        internal const string RESTORE_LAYOUT_PARAM = "DashboardLayout";

        /// <summary>
        /// Im Konstruktor werden alle benötigten Listen initialisiert
        /// </summary>
        internal DashboardLayout()
        {
            this.Columns = new List<DashboardColumn>();
            this.FilterString = string.Empty;
        }   

        /// <summary>
        /// The width is kept as a string so it can be serialized to JSON and converted back with
        /// the type converter in Restore.
        /// </summary>
        internal DashboardLayout(GridControl control)
        {
            this.Columns = new List<DashboardColumn>();
            this.FilterString = control.FilterString;
            this.IsFilterEnabled = control.IsFilterEnabled;

            foreach (GridColumn column in control.Columns)
            {
                DashboardColumn _column = new DashboardColumn();
                _column.FieldName = column.FieldName;
                _column.Visible = column.Visible;
                _column.VisibleIndex = column.VisibleIndex;
                _column.GroupIndex = column.GroupIndex;
                _column.SortMode = column.SortMode;
                _column.SortOrder = column.SortOrder;
                _column.Width = column.Width.ToString();
                this.Columns.Add(_column);
            }
        }

        /// <summary>
        /// Enthält den aktuell ausgewählten Filterstring
        /// </summary>
        public string FilterString { get; set; }
        public bool IsFilterEnabled { get; set; }

        /// <summary>
        /// Eine Liste der Spalten des aktuellen Elements
        /// </summary>
        public System.Collections.Generic.List<DashboardColumn> Columns { get; set; }

        /// <summary>
        /// Stellt das Layout im angegebenen Element wieder her
        /// </summary>
        /// <param name="control"></param>
        public void Restore(GridControl control)
        {
            foreach (GridColumn column in control.Columns)
            {
                // Columns are matched by field name; grid columns without a saved entry are left
                // unchanged, and saved entries without a grid column are ignored.
                var _col = this.Columns.FirstOrDefault(a => a.FieldName == column.FieldName);
                if (_col != null)
                {
                    column.FieldName = _col.FieldName;
                    column.Visible = _col.Visible;
                    column.VisibleIndex = _col.VisibleIndex;
                    column.GroupIndex = _col.GroupIndex;
                    column.SortMode = _col.SortMode;
                    column.SortOrder = _col.SortOrder;                 
                    column.Width = (GridColumnWidth)System.ComponentModel.TypeDescriptor.GetConverter(typeof(GridColumnWidth)).ConvertFromString(_col.Width);
                }
            }

            // The filter is applied after all columns, and the saved enabled flag decides whether
            // it takes effect.
            control.FilterString = this.FilterString;
            control.IsFilterEnabled = this.IsFilterEnabled;
        }

        /// <summary>
        /// Ruft das global gemerkte Layout des aktuell geöffneten Fensters ab oder legt dieses fest
        /// </summary>
        public static DashboardLayout GlobalLayout { get; set; } = null;

        /// <summary>
        /// Speichert das global gemerkte Layout im angegebenen State
        /// </summary>
        /// <param name="state"></param>
        public static void SaveState(UIState state)
        {
            // Nothing is written when no layout is remembered, so any value already in the state
            // stays as it is.
            if (GlobalLayout != null)
                state.StringParameters[RESTORE_LAYOUT_PARAM] = Newtonsoft.Json.JsonConvert.SerializeObject(GlobalLayout);
        }

        /// <summary>
        /// Stellt das im State gemerkte Layout wieder her
        /// </summary>
        /// <param name="state"></param>
        public static void RestoreState(UIState state)
        {
            if (state.StringParameters.ContainsKey(RESTORE_LAYOUT_PARAM))
            {
                try
                {
                    // Unreadable JSON is only logged and the remembered layout keeps its previous
                    // value.
                    GlobalLayout = Newtonsoft.Json.JsonConvert.DeserializeObject<DashboardLayout>(state.StringParameters[RESTORE_LAYOUT_PARAM]);
                }
                catch (System.Exception ex)
                {
                    Logging.WriteException(ex);
                }
            }
        }

    }
}
