using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;
using Newtonsoft.Json.Linq;
using rg;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    /// <summary>
    /// Holds the internal column name for a grid column configuration. The name is null until it is
    /// set.
    /// </summary>
    public class ColumnConfig
    {
        #region Private Felder
        string _Name = null;
        #endregion // Private Felder

        #region Öffentlicher Konstruktor
        public ColumnConfig() { }
        #endregion // Öffentlicher Konstruktor

        #region Öffentliche Eigenschaften

        /// <summary>
        /// Übergibt bzw. gibt den internen Namen der Spalte zurück.
        /// </summary>
        /// <returns>Der Interne Name der Spalte.</returns>
        public string Name { get { return _Name; } set { _Name = value; } }

        #endregion // Öffentliche Eigenschaften
    }
}
