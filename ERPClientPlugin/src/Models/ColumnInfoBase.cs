using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Resources;
using System.Windows;
using DevExpress.Xpf.Grid;
using MelnoTec.ERP.Connection;
using rg;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    /// <summary>
    /// Shared grid behaviour for an ERP column. Filtering, memo editing and search are derived from
    /// DataType, StorageType and VisibleColumn.
    /// </summary>
    abstract class ColumnInfoBase : IColumnInfo, INotifyPropertyChanged
    {
        #region Öffentliche Eigenschaften

        /// <summary>
        /// Gibt den DataType der Spalte zurück.
        /// </summary>
        public abstract ERPDataType DataType { get; }

        /// <summary>
        /// Gibt den ExpressionDisplayType der Spalte zurück.
        /// </summary>
        public abstract ERPExpressionDisplayType ExpressionDisplayType { get; }

        /// <summary>
        /// Gibt den ExpressionDateType der Spalte zurück.
        /// </summary>
        public abstract ERPExpressionDateType ExpressionDateType { get; }

        /// <summary>
        /// Gibt den StorageType des Felds zurück.
        /// </summary>
        public abstract ERPStorageType StorageType { get; }

        /// <summary>
        /// Gibt den Anzeigenamen der Spalte zurück bzw. setzt diesen.
        /// </summary>
        public abstract string DisplayName { get; set; }

        /// <summary>
        /// Gibt die Beschreibung der Spalte zurück, wie sie in "DDE Field Packs" definiert ist, d.h. i.d.R. der Schlüsselanzeigename.
        /// </summary>
        public abstract string Description { get; }

        /// <summary>
        /// Gibt den Namen des Feldes zurück.
        /// </summary>
        public abstract string FieldName { get; }

        /// <summary>
        /// Gibt den Namen der Spalte zurück.
        /// </summary>
        public abstract string ColumnName { get; }

        /// <summary>
        /// Gibt die Maske des Feldes zurück.
        /// </summary>
        public abstract string Mask { get; }

        /// <summary>
        /// Gibt die Konfiguration des Feldes zurück.
        /// </summary>
        public abstract Dictionary<string, string> Config { get; }

        /// <summary>
        /// Gibt an, ob der ERP Ausdruck verfügbar gemacht werden soll.
        /// </summary>
        public abstract bool HasAvailableExpression { get; }

        /// <summary>
        /// Gibt an, ob die Spalte intern speichert.
        /// </summary>
        public abstract bool IsInternal { get; }

        /// <summary>
        /// Gibt an, ob die Zelle verfügbar gemacht werden darf.
        /// </summary>
        public abstract bool IsAvailable { get; }

        /// <summary>
        /// Bestimmt bzw gibt den Sichtbarkeitsstatus der Spalte an.
        /// </summary>
        public abstract bool VisibleColumn { get; set; }

        /// <summary>
        /// Gibt den ViewColumnState zurück, dieser gibt Eigenschaften der View weiter.
        /// </summary>
        public ViewColumnState ColumnState { get; } = new ViewColumnState();

        #endregion // Öffentliche Eigenschaften

        #region Konstruktor
        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="MelnoTec.DMS.ClientPlugin.ERP.Models.ColumnInfoBase"/> Klasse.
        /// </summary>
        /// <param name="addon">Das ConnectionAddon der Verbindung mit dem ERP.</param>
        public ColumnInfoBase(ConnectionAddon addon)
        {
            // Addon is fixed at construction. The private setter is only used here.
            Addon = addon;
        }

        #endregion // Konstruktor

        #region Abgeleitete Eigenschaften

        /// <summary>
        /// Gibt die Verbindung mit dem ERP zurück.
        /// </summary>
        public ConnectionAddon Addon { get; private set; }

        /// <summary>
        /// Gibt an, ob die Spalte automatisch gefiltert werden soll.
        /// </summary>
        public bool AllowAutoFilter { get { return DataType != ERPDataType.Attachment; } }

        /// <summary>
        /// Gibt an, ob die Spalte im Editor bearbeitet werden soll.
        /// </summary>
        public bool AllowMemoEdit
        {
            get
            {
                switch (DataType)
                {
                    case ERPDataType.String:
                    case ERPDataType.Fax:
                    case ERPDataType.Page:
                    case ERPDataType.Xml:
                    case ERPDataType.UUID:
                    case ERPDataType.JsonB:
                        return true;
                    // A blob is edited as text only when its content is stored externally.
                    case ERPDataType.Blob:
                        if (StorageType == ERPStorageType.External)
                            return true;
                        return false;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Bestimmt bzw gibt die Eigenschaften des AutoFilterRows fest.
        /// </summary>
        public ColumnFilterMode ColumnFilterMode 
        { 
            get
            {
                // Text, date, GUID and JSON types filter on the raw value. Numbers, booleans,
                // expressions and unlisted types filter on the shown text, so formatting affects
                // what the filter matches.
                switch (DataType)
                {
                    case ERPDataType.String:
                    case ERPDataType.Date:
                    case ERPDataType.DateTime:
                    case ERPDataType.Xml:
                    case ERPDataType.String2:
                    case ERPDataType.Guid:
                    case ERPDataType.USDate:
                    case ERPDataType.JsonB:
                        return ColumnFilterMode.Value;
                    case ERPDataType.Blob:
                        return ColumnFilterMode.Value;
                    case ERPDataType.Integer:
                    case ERPDataType.Double:
                    case ERPDataType.Boolean:
                    case ERPDataType.Expression:
                    case ERPDataType.ModuleDateTime:
                    default:
                        return ColumnFilterMode.DisplayText;
                }
            }
        }

        /// <summary>
        /// Bestimmt bzw gibt an, ob der Inhalt der Spalte in der Suche gefunden werden soll.
        /// </summary>
        public bool AllowFindBySearchPanel
        {
            get
            {
                // Binary and page content is never searched. All other columns are searched only
                // while they are visible, so hiding a column also removes it from search results.
                switch (DataType)
                {
                    case ERPDataType.Attachment:
                    case ERPDataType.Image:
                    case ERPDataType.Page:
                        return false;
                    default:
                        return VisibleColumn;
                }
            }
        }

        /// <summary>
        /// Bestimmt bzw. gibt an, auf welche Art und Weisen der AutoFilter in einer Spalte gesteuert wird.
        /// </summary>
        public FilterPopupMode FilterPopupMode { get { return FilterPopupMode.Default; } }

        #endregion // Abgeleitete Eigenschaften

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Protected Methoden
        /// <summary>
        /// Löst das PropertyChanged Event aus, gemeinsam mit den abhängigen Ereignissen.
        /// </summary>
        /// <param name="property">Die Eigenschaft, die geändert wurde und die alle Bindungen benachrichtigen wird.</param>
        protected void RaisePropertyChanged(string property)
        {
            // Listeners are notified first, and then properties that depend on this one are
            // raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
            RaiseDependentPropertiesChanged(property);
        }

        /// <summary>
        /// Löst das PropertyChanged Event aus, für abhängige Eigenschaften.
        /// </summary>
        /// <param name="property">De Name der Eigenschaft, die von der eigenen geändert wurde.</param>
        protected void RaiseDependentPropertiesChanged(string property)
        {
            // Only one property has a dependent. Its notification goes through
            // RaisePropertyChanged again, so a chain of dependents that loops back to this
            // property would recurse without end.
            if (string.Equals(property, r.bcm(-643451620)))
            {
                RaisePropertyChanged(r.bcm(-643451640));
            }
        }
        #endregion
    }
}
