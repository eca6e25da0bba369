using DevExpress.Data;
using DevExpress.XtraGrid;
using System;

namespace TorroNix.Dashboard
{
    /// <summary>
    /// Stellt ein Spalte für die Wiederherstellung bereit
    /// </summary>
    public class DashboardColumn : ICloneable
    {
        /// <summary>
        /// Ruft den Feldnamen dieser Spalte ab 
        /// </summary>
        public string FieldName { get; set; }

        /// <summary>
        /// Gibt an, ob diese Spalte sichtbar ist oder nicht.
        /// </summary>
        public bool Visible { get; set; }

        /// <summary>
        /// Ruft den Index dieser Spalte ab 
        /// </summary>
        public int VisibleIndex { get; set; }

        /// <summary>
        /// Ruft die Anzahl der Gruppierungen in dieser Spalte ab 
        /// </summary>
        public int GroupIndex { get; set; }

        /// <summary>
        /// Ruft die Breite der Spalte ab
        /// </summary>
        public string Width { get; set; }

        /// <summary>
        /// Ruft die Sortierung der Spalte ab
        /// </summary>
        public ColumnSortOrder SortOrder { get; set; }

        /// <summary>
        /// Ruft den Sortiermodus ohne Änderung das Wertes
        /// </summary>
        public ColumnSortMode SortMode { get; set; }

        /// <summary>
        /// Gibt eine Kopie der aktuellen Spalte zurück
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // A shallow copy is enough here because every member is a string, value type or enum.
            return this.MemberwiseClone();
        }
    }

}
