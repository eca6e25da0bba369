using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using DevExpress.Mvvm;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    /// <summary>
    /// Basisklasse für die Anzeige eines ausgewählten MgmtExportTemplate
    /// </summary>
    internal abstract class MgmtEditExportBaseModel : ViewModelBase, IMgmtExportModel
    {
        #region fields
        private MgmtEditExportBaseModel[] m_InitialChildren;     // InitialChildren
        #endregion fields
        #region abstract methods
        /// <summary>
        /// Gibt bei true an, ob das Hinzufügen von Child-Feldern zum Feld erlaubt ist.
        /// </summary>
        /// <returns>Wenn true, ist das Hinzufügen von Child-Feldern erlaubt.</returns>
        public abstract bool AllowAddFields { get; }
        /// <summary>
        /// Setzt alle Properties zurück auf die Werte, welche dem aktuell in der MgmtTabelle
        /// definierten Felddefinitionen entspricht.
        /// </summary>
        public abstract void Reset();
        /// <summary>
        /// Gibt bei true an, ob das Feld nur anzeigbar, aber nicht verändert werden kann.
        /// </summary>
        /// <returns>Wenn true, kann das Feld nicht verändert werden.</returns>
        public abstract bool IsReadOnly { get; }
        /// <summary>
        /// Ruft das ausgewählte Datenbankfeld ab oder legt sie fest.
        /// </summary>
        /// <returns>Datenbankfeld</returns>
        public abstract MgmtFieldWrapperBase TableColumn { get; set; }
        /// <summary>
        /// Gibt bei true an, ob das Feld valide eingestellt ist und exportiert werden kann.
        /// </summary>
        /// <returns>Wenn true, ist das Feld gültig und kann exportiert werden, wenn es benutzt wird.</returns>
        public abstract bool IsValid { get; }
        /// <summary>
        /// Ruft den Feldnamen ab oder legt ihn fest.
        /// </summary>
        /// <returns>Feldname</returns>
        public abstract string FieldName { get; set; }
        /// <summary>
        /// baut ein MgmtExportField für den Export zusammen.
        /// </summary>
        /// <returns>MgmtExportField oder null, wenn das Feld nicht fehlerfrei erzeugt werden kann.</returns>
        protected abstract MgmtExportField GetField();
        /// <summary>
        /// Gibt bei true an, ob die Property TableColumn ausgewählt werden kann oder nicht.
        /// </summary>
        /// <returns>Wenn true, kann das TableColumn ausgewählt weden.</returns>
        public abstract bool ShowFieldSelection { get; }
        /// <summary>
        /// Gibt bei true an, ob die Anzeige in fett erfolgen soll.
        /// </summary>
        /// <returns>Wenn true, erfolgt die Anzeige in fett.</returns>
        public abstract bool BoldText { get; }
        /// <summary>
        /// Gibt bei true an, ob das Feld dynamisch gesteuert wird, oder reguläre Daten enthält.
        /// </summary>
        /// <returns>Wenn true, wird das Feld dynamisch gesteuert.</returns>
        public abstract bool IsDynamicField { get; }

        /// <summary>
        /// Gibt bei true an, ob der Name des Feldes bearbeitet werden darf.
        /// </summary>
        /// <returns>Wenn true, darf der Name bearbeitet werden.</returns>
        public abstract bool AllowEditingOfName { get; }
        /// <summary>
        /// Ruft den Stammpfad ab.
        /// </summary>
        public abstract string RootPath { get; }
        #endregion abstract methods
        #region Ctor
        /// <summary>
        /// Erstellt eine neue Instanz der <see cref="MgmtEditExportBaseModel"/>-Klasse.
        /// </summary>
        /// <param name="isNew">Gibt an, ob das Feld neu ist.</param>
        /// <param name="parent">Eltern-Element im UI</param>
        public MgmtEditExportBaseModel(IMgmtExportModel parent, bool isNew)
        {
            // IsNew has to be set here because it makes HasChanged return true regardless of the
            // children.
            IsNew = isNew;
            Parent = parent;
            // The cache, table and data source are copied from the parent when the element is
            // constructed. Later changes on the parent are not followed automatically.
            ElementCache = parent.ElementCache;
            Table = parent.Table;
            DataInfo = parent.DataInfo;
        }
        #endregion Ctor
        #region properties
        /// <summary>
        /// Gibt an, ob das Element neu ist.
        /// </summary>
        internal bool IsNew { get; private set; }
        /// <summary>
        /// Ruft den Element-Cache des Eltern-Elements ab.
        /// </summary>
        public MgmtCache ElementCache { get; }
        /// <summary>
        /// Ruft die Informationen für die zur Zeit genutzte Datenquelle ab.
        /// </summary>
        public ERPDataInfo DataInfo
        {
            get
            {
                return GetValue<ERPDataInfo>(); 
            }
            set
            {
                SetValue<ERPDataInfo>(value); 
            }
        }
        /// <summary>
        /// Ruft das Eltern-Element im UI 
        /// </summary>
        public IMgmtExportModel Parent { get; }
        /// <summary>
        /// Ruft den Namen des zu  verwendenden Icons ab.
        /// </summary>
        public string IconName { get; protected set; }
        /// <summary>
        /// Gibt true zurück, wenn sich das MgmtExportTemplate geändert hat
        /// </summary>
        public virtual bool HasChanged
        {
            get
            {
                // A new element always counts as changed. An existing one counts as changed only
                // if some child reports a change or an initial child is missing.
                if (!IsNew)
                {
                    var childModels = ChildModels;
                    if (childModels == null || !childModels.Any(a => a.HasChanged))
                    {
                        return ChildRemoved;
                    }
                }
                return true;
            }
        }
        /// <summary>
        /// Gibt true zurück, wenn Sub-/Kindelemente vorhanden sind
        /// </summary>
        public bool IsGroup
        {
            get
            {
                return HasChildModels;
            }
        }
        /// <summary>
        /// datenbank tabelle
        /// </summary>
        public MgmtTableWrapperBase Table
        {
            get => GetValue<MgmtTableWrapperBase>();
            set
            {
                // IsEnabled is derived from Table, so it is raised only when SetValue reports an
                // actual change.
                if(SetValue<MgmtTableWrapperBase>(value))
                {
                    RaisePropertyChanged(nameof(IsEnabled));
                }
            }
        }
        /// <summary>
        /// Gibt true zurück, wenn Childs entfernt wurden.
        /// </summary>
        private bool ChildRemoved
        {
            get
            {
                var m_InitialChildren = this.m_InitialChildren;
                var childModels = ChildModels;
                if (childModels == null)
                {
                    // Having no collection at all counts as removed whenever a snapshot exists,
                    // even if that snapshot was empty.
                    return m_InitialChildren != null;
                }
                if (m_InitialChildren == null)
                {
                    return false;
                }
                // Only removals are detected here. Added children are new models, and their own
                // HasChanged reports them.
                return m_InitialChildren.Any(ic => !childModels.Contains(ic));
            }
        }
        #region ObservableCollection
        /// <summary>
        /// Ruft die aller Sub-/Kindelemente der aktuellen Instanz ab.
        /// </summary>
        public ObservableCollection<MgmtEditExportBaseModel> ChildModels 
        {
            get => GetValue<ObservableCollection<MgmtEditExportBaseModel>>();            
            private set => SetValue<ObservableCollection<MgmtEditExportBaseModel>>(value); 
        }
        /// <summary>
        /// Gibt bei true an, ob das Feld Sub-/Kindelemente enthält
        /// </summary>
        /// <returns>Wenn true, befinden sich Sub-/Kindelemente in dem Feld </returns>
        public bool HasChildModels
        {
            get
            {
                return ChildModels?.Any() == true;                
            }
        }
        /// <summary>
        /// Resettet die ClildModels.
        /// </summary>
        public void ResetChilds()
        {
            // The null-conditional check avoids iterating when no collection exists. Each child
            // resets itself; its own children are not reset from here.
            if (ChildModels?.Any() == true)
            {
                foreach (var model in ChildModels)
                {
                    model.Reset();
                }
            }
        }
        #endregion
        /// <summary>
        /// Gibt bei true an, ob das gesamte Feld bearbeitet werden kann
        /// </summary>
        /// <returns>Wenn false, kann das gesamte Feld nicht bearbeitet werden</returns>
        public bool IsEnabled
        {
            get { return Table != null; }
        }
        /// <summary>
        /// Gibt an, ob das gesamte MgmtEditExportBaseModel valide ist
        /// </summary>
        public bool IsValidRecursive
        {
            get
            {
                if (IsValid)
                {
                    // A null ChildModels yields null, and null != false is true, so an element
                    // without children depends only on its own IsValid.
                    return ChildModels?.All(a => a.IsValidRecursive) != false;
                }
                return false;
            }
        }
        #endregion
        #region methods
        /// <summary>
        /// Ruft das Zieldatenbankobjekt über das Eltern-Element ab.
        /// </summary>
        /// <returns>Zieldatenbankobjekt</returns>
        public MgmtTableWrapperBase GetTable(int id)
        {
            // Lookup is delegated up the tree, so the root element must provide the real
            // implementation.
            return Parent.GetTable(id);
        }
        /// <summary>
        /// Prüft, ob alle Namen von Children auf dieser Ebene existieren und ohne Berücksichtigung von
        /// Groß-/Kleinschreibung einmalig sind.
        /// </summary>
        /// <returns>True, wenn dies gegeben ist.</returns>
        protected bool ChildNamesAreSetAndUnique()
        {
            // If ChildModels is null, null is passed on, which StringsAreUnique treats as unique.
            return StringsAreUnique(ChildModels?.Select(a => a.FieldName));
        }
        /// <summary>
        /// Prüft, ob alle Strings gesetzt und einmalig ist.
        /// </summary>
        /// <returns>True, wenn dies gegeben ist.</returns>
        internal static bool StringsAreUnique(IEnumerable<string> values)
        {
            if (values != null)
            {
                var seen = new HashSet<string>();
                foreach (var s in values)
                {
                    if (string.IsNullOrEmpty(s))
                    {
                        return false;
                    }
                    // Names are compared case-insensitively by lowering them, so "Name" and "NAME"
                    // collide. A null or empty name fails at once, as does a null sequence of
                    // values, which counts as unique.
                    var name = s.ToLowerInvariant();
                    if (seen.Contains(name))
                    {
                        return false;
                    }
                    seen.Add(name);
                }
            }
            // This is reached for a null sequence or an empty one, so having no children passes
            // the check.
            return true;
        }
        /// <summary>
        /// Setzt die Sub-/Kindelemente in die aktuelle Instanz
        /// </summary>
        /// <param name="fields">Export-Felder</param>
        internal void SetChildren(MgmtExportField[] fields)
        {
            var models = new ObservableCollection<MgmtEditExportBaseModel>();
            if (fields != null)
            {
                // Non-group fields come first, then group fields, so the original order of the
                // array is not kept across the two kinds. Union drops duplicates by reference
                // equality, and since every model here is a new instance, none are dropped.
                foreach (var model in fields.Where(a => !a.IsGroup).Select(f => new MgmtEditExportFieldModel(f, this)).Cast<MgmtEditExportBaseModel>().Union(fields.Where(a => a.IsGroup).Select(f => new MgmtEditExportFieldGroupModel(f, this)).Cast<MgmtEditExportBaseModel>()))
                {
                    InternalAddChild(models, model);
                }
            }
            // The snapshot is taken before ChildModels is assigned. ChildRemoved compares against
            // this array by reference, so an entry that is later removed and re-added as a new
            // instance still counts as removed.
            m_InitialChildren = models.ToArray();
            ChildModels = models;
        }
        /// <summary>
        /// Fügt ein Sub-/Kindelement der aktuellen Instanz hinzu.
        /// </summary>
        /// <param name="model">Zu hinzufügende Element</param>
        internal void AddChild(MgmtEditExportBaseModel model, int index = int.MinValue)
        {
            if (ChildModels == null)
            {
                // SetChildren(null) also resets the initial snapshot to an empty array. Adding the
                // first child this way therefore never counts as a removal.
                SetChildren(null);
            }
            InternalAddChild(ChildModels, model, index);
            // With no arguments, RaisePropertiesChanged notifies about all properties, so IsGroup,
            // HasChildModels and the validity flags are updated after the add.
            RaisePropertiesChanged();
        }
        /// <summary>
        /// Hängt ein MgmtEditExportBaseModel in die Liste aller Kinder der aktuellen Instanz ein
        /// </summary>
        /// <param name="list">Liste aller Kinder</param>
        /// <param name="model">Zufügendes MgmtEditExportBaseModel</param>
        /// <param name="index">Index an das zugefügt werden soll</param>
        private void InternalAddChild(ObservableCollection<MgmtEditExportBaseModel> list, MgmtEditExportBaseModel model, int index = int.MinValue)
        {
            // A negative index, including the default int.MinValue, or one at or past the end
            // appends to the list. For example, index 5 on a list of 3 appends as the fourth
            // entry.
            if (index >= 0 && index < list.Count)
            {
                list.Insert(index, model);
            }
            else
            {
                list.Add(model);
            }
            // A null model is still stored in the list; it is only left without a subscription.
            // Later LINQ over ChildModels would then hit the null entry.
            if (model != null)
            {
                // The handler is never detached in this class. Children that have been removed
                // keep raising change notifications on this parent.
                model.PropertyChanged += Child_PropertyChanged;
            }
        }
        /// <summary>
        /// eventhandler, wenn sich ein Child geändert hat
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">event arguments</param>
        private void Child_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any property change of a child re-raises the aggregate state, so bindings further up
            // the tree refresh as well.
            RaisePropertiesChanged(nameof(IsValid), nameof(HasChanged), nameof(IsValidRecursive));
        }
        #endregion methods
        #region nonVisible properties
        /// <summary>
        /// Ruft den Anzeigenamen ab
        /// </summary>
        public virtual string DisplayName
        {
            get { return FieldName; }
            // The setter deliberately ignores assignments, so two-way bindings can write to it
            // without effect. The value always follows FieldName.
            set { }
        }
        /// <summary>
        /// baut ein Array aus allen MgmtExportFields zusammen.
        /// </summary>
        /// <returns>MgmtExportField-Array.</returns>
        internal MgmtExportField[] GetFields()
        {
            if (ChildModels == null)
            {
                // Without a collection the result is an empty array, never null.
                return Array.Empty<MgmtExportField>();
            }
            // GetField may return null for an invalid field, so the resulting array can contain
            // null entries.
            return ChildModels.Select(a => a.GetField()).ToArray();
        }
        #endregion nonVisible properties
    }
}
