/*
 * Edits one management interface. The editable copy covers its display name, mandatory flag,
 * extended configuration, its non-system columns and its mapping: a table for Normal interfaces,
 * or a referencing table column for ExternalReference ones. UpdateData loads this state from an
 * MgmtInterface while m_inUpdate is set, so the mapping setters do not push proposal field
 * mappings into the columns; outside a load, picking a table or column applies the matching
 * proposal to every column and raises ColumnsChanged. GetInterface builds a clone carrying the
 * edits and pending deletions, PerformSave stores it through ElementCache and reloads from the
 * result, and HasChanges compares the edited values with Interface to drive the Save and Revert
 * commands.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Models;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs.Mgmt;
using MelnoTec.DMS.ClientPlugin.ERP.TreeItems;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;
using DevExpress.Mvvm;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    /// <summary>
    /// Column models are constructed with this instance as their parent. Properties that use
    /// GetValue/SetValue raise change notifications through ViewModelBase, and SetValue's result
    /// tells whether the value actually changed.
    /// </summary>
    class MgmtEditInterfaceModel : ViewModelBase, IColumnModelParent, IConfigEditParent
    {
        #region Member
        /// <summary>
        /// Tree node that receives the saved interface after PerformSave; it may be null, which is
        /// why it is accessed with a null-conditional call.
        /// </summary>
        private MgmtInterfaceItem m_treeItem;
        /// <summary>
        /// Field names of removed columns that were already stored, meaning their state was not
        /// Added. GetInterface appends them as Deleted fields, UpdateData clears them, and any
        /// entry makes HasChanges true.
        /// </summary>
        private List<string> m_toDelete = new List<string>();

        /// <summary>
        /// True only while UpdateData runs (reset in its finally block). It stops the MappingTable
        /// and MappingTableColumn setters from overwriting column mappings with proposals, and
        /// makes GetInterface return an unmodified clone.
        /// </summary>
        private bool m_inUpdate;
        #endregion

        #region Constructor
        /// <summary>
        /// The cache, parent, application and SimpleMode are assigned before UpdateData because it
        /// reads all of them. SetImage runs last because it reads Interface.
        /// </summary>
        public MgmtEditInterfaceModel(MgmtCache elementCache, AppManagementModel parent, MgmtInterface iface, MgmtApplication app
            , MgmtInterfaceItem treeItem, bool simpleMode = false)
        {
            m_treeItem = treeItem;
            ElementCache = elementCache;
            Parent = parent;
            Interface = iface;
            App = app;
            SimpleMode = simpleMode;
            // UpdateData runs before the commands exist, so any change notifications it raises
            // cannot touch the commands yet.
            UpdateData(iface);

            SaveCommand = new DelegateCommand(PerformSave, CanPerformSave);
            RevertCommand = new DelegateCommand(PerformRevert, CanPerformRevert);
            AddColumnCommand = new DelegateCommand(PerformAddColumn);
            RemoveColumnCommand = new DelegateCommand(PerformRemoveColumn, CanRemoveColumn);
            SelectIconCommand = new DelegateCommand<MouseButtonEventArgs>(DoSelectIcon);
            ResetMappingCommand = new DelegateCommand(PerformResetMapping, CanResetMapping);

            SetImage();
        }
        /// <summary>
        /// Returns false only when saving is possible, at least one field lacks a FieldName, and
        /// the user answers No to the save prompt. In every other case it returns true, including
        /// after PerformSave, which catches and reports its own errors.
        /// </summary>
        public bool CheckForNewFields()
        {
            if (CanPerformSave())
            {
                // GetInterface includes every column converted by ToColumn, so a column whose
                // FieldName is still empty triggers the prompt.
                if (GetInterface().Fields.Any(a => string.IsNullOrEmpty(a.FieldName)))
                {
                    if (Parent.HelperService.ShowMessage(tr._("Schnittstelle enthält neue Felder, die noch gespeichert werden müssen!\nÄnderungen jetzt speichern?")
                        , tr._("Neue Felder"), MessageButton.YesNo, MessageIcon.Warning) == MessageResult.Yes)
                    {
                        PerformSave();
                        return true;
                    }
                    return false;
                }
            }
            return true;
        }
        #endregion

        #region Properties
            #region Interface
        public MgmtCache ElementCache { get; private set; }
        /// <summary>
        /// Reads the loaded Interface, not the edited state.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return Interface.IsReadOnly;
            }
        }
        public MgmtInterface Interface { get; private set; }
        /// <summary>
        /// With update true the wrapper holds GetInterface(), so unsaved columns and mapping edits
        /// are included; with false it wraps the stored Interface. Returns null before any
        /// interface is loaded.
        /// </summary>
        public MgmtTableWrapperBase GetInterfaceWrapper(bool update)
        {
            if (Interface == null)
            {
                return null;
            }
            if (update)
            {
                return new MgmtInterfaceWrapper(GetInterface(), ElementCache);
            }
            return new MgmtInterfaceWrapper(Interface, ElementCache);
        }
        public bool IsExtReference
        {
            get
            {
                return Interface?.Type == MgmtInterfaceType.ExternalReference;
            }
        }
        public string Name
        {
            get
            {
                return Interface?.DisplayName;
            }
        }
        /// <summary>
        /// Normal interfaces are judged by MappedTableId and all other types by MappingTableColumn.
        /// Example: a mandatory Normal interface without a table gives Mandatory2_16; with a table
        /// it gives Info2_Blue_16 whether mandatory or not; a non-mandatory interface without a
        /// mapping gives null.
        /// </summary>
        public string StatusIcon
        {
            get
            {
                if (Interface.Type == MgmtInterfaceType.Normal)
                {
                    if (Mandatory)
                    {
                        if (MappedTableId == null)
                        {
                            return "Mandatory2_16";
                        }
                    }
                    if (MappedTableId != null)
                    {
                        return "Info2_Blue_16";
                    }
                    return null;
                }
                else
                {
                    if (Mandatory)
                    {
                        if (MappingTableColumn == null)
                        {
                            return "Mandatory2_16";
                        }
                    }
                    if (MappingTableColumn != null)
                    {
                        return "Info2_Blue_16";
                    }
                    return null;
                }
            }
        }
            #endregion
            #region Properties
            #region GUI-Properties
        public MgmtApplication App { get; private set; }
        public string IconName
        {
            get
            {
                return GetValue<string>();
            }
            private set
            {
                SetValue(value);
            }
        }
        /// <summary>
        /// Both branches assign the same icon name, so read-only and editable interfaces currently
        /// show the same icon.
        /// </summary>
        private void SetImage()
        {
            if (Interface.IsReadOnly)
            {
                IconName = "Schnittstelle_16";
            }
            else
            {
                IconName = "Schnittstelle_16";
            }
        }
            #endregion
        /// <summary>
        /// A service registered on this view model wins; otherwise the parent's service is used.
        /// Several methods below call Parent.HelperService directly instead.
        /// </summary>
        public ISMEHelperService HelperService
        {
            get
            {
                return this.GetService<ISMEHelperService>() ?? Parent.HelperService;
            }
        }
        public int InterfaceId
        {
            get
            {
                return Interface.Id;
            }
        }
        public AppManagementModel Parent
        {
            get
            {
                return GetValue<AppManagementModel>();
            }
            private set
            {
                SetValue(value);
            }
        }
        #region Commands
        /// <summary>
        /// Executes PerformSave; CanPerformSave, and through it HasChanges, decides whether it is
        /// enabled.
        /// </summary>
        public DelegateCommand SaveCommand
        {
            get
            {
                return GetValue<DelegateCommand>();
            }
            private set
            {
                SetValue(value);
            }
        }
        /// <summary>
        /// Reloads the stored Interface; it is enabled only while HasChanges is true.
        /// </summary>
        public DelegateCommand RevertCommand
        {
            get
            {
                return GetValue<DelegateCommand>();
            }
            private set
            {
                SetValue(value);
            }
        }
        public DelegateCommand AddColumnCommand
        {
            get
            {
                return GetValue<DelegateCommand>();
            }
            private set
            {
                SetValue(value);
            }
        }
        /// <summary>
        /// Enabled only while a selected column reports IsReadOnly == false.
        /// </summary>
        public DelegateCommand RemoveColumnCommand
        {
            get
            {
                return GetValue<DelegateCommand>();
            }
            private set
            {
                SetValue(value);
            }
        }
        /// <summary>
        /// Receives the raw mouse event so DoSelectIcon can filter for a left-button press.
        /// </summary>
        public DelegateCommand<MouseButtonEventArgs> SelectIconCommand
        {
            get
            {
                return GetValue<DelegateCommand<MouseButtonEventArgs>>();
            }
            private set
            {
                SetValue(value);
            }
        }
        /// <summary>
        /// Clears the external-reference column mapping; it is enabled only while
        /// MappingTableColumn is set.
        /// </summary>
        public DelegateCommand ResetMappingCommand
        {
            get
            {
                return GetValue<DelegateCommand>();
            }
            private set
            {
                SetValue(value);
            }
        }
            #endregion
        /// <summary>
        /// Bezeichnung der Schnittstelle
        /// </summary>
        public string DisplayName
        {
            get
            {
                return GetValue<string>();
            }
            private set
            {
                SetValue(value);
            }
        }
        /// <summary>
        /// Gesetzt wenn die Daten für die Schnittstelle mindestens in einer unserer SMEs benötigt werden.
        /// </summary>
        public bool Mandatory
        {
            get
            {
                return GetValue<bool>();
            }
            // StatusIcon depends on Mandatory, so it is refreshed only when SetValue reports an
            // actual change.
            set
            {
                if (SetValue(value))
                {
                    RaisePropertyChanged("StatusIcon");
                }
            }
        }
        /// <summary>
        /// Gibt an ob die Tabelle kombatibel mit der Map ist bzw obwohl sie mit der Map 
        /// kompatibel ist, geändert werden kann
        /// </summary>
        public bool CanChangeTable
        {
            get
            {
                return GetValue<bool>();
            }
            // Assigned only in UpdateData: true only for a Normal interface that had no mapping
            // table when it was loaded, and it stays fixed while the user edits.
            private set
            {
                SetValue(value);
            }
        }
        /// <summary>
        /// Gibt die erweiterte Konfiguration des Interface als JSON zurück
        /// Der Inhalt ist abhängig von der Verwendung des Interface
        /// </summary>
        public string ExtConfiguration
        {
            get
            {
                return GetValue<string>();
            }
            // HasChanges compares this string with Interface.ExtendedConfiguration by value.
            set
            {
                SetValue(value);
            }
        }
        /// <summary>
        /// Liste der Spalten des Interface
        /// </summary>
        public ObservableCollection<MgmtEditInterfaceColumnModel> Columns
        {
            get
            {
                return GetValue<ObservableCollection<MgmtEditInterfaceColumnModel>>();
            }
            // UpdateData replaces the whole collection; adding and removing columns changes it in
            // place. HasChanges compares its order position by position with the stored fields.
            private set
            {
                SetValue(value);
            }
        }
        /// <summary>
        /// Zuordnungsvorschläge für das aktuelle Interface
        /// </summary>
        public MappingProposal[] MappingProposals
        {
            get
            {
                return GetValue<MappingProposal[]>();
            }
            // Set only by UpdateMappingProposals, which keeps at most one entry per table id.
            private set
            {
                SetValue(value);
            }
        }
        /// <summary>
        /// Die Id der ausgewählten Tabelle für die Mapping Expression bzw. die Mappingtabelle
        /// </summary>
        public int? MappedTableId
        {
            get
            {
                return GetValue<int?>();
            }
            // Derived from MappingTable or from the parent of MappingTableColumn. A real change
            // clears MappingViewGroup, so a view group picked for one table never remains after
            // the table changes.
            private set
            {
                if (SetValue(value))
                {
                    MappingViewGroup = null;
                    RaisePropertyChanged("StatusIcon");
                }
            }
        }
        /// <summary>
        /// Für Mapping Tabellen
        /// </summary>
        public MgmtTableWrapper MappingTable
        {
            get
            {
                return GetValue<MgmtTableWrapper>();
            }
            // The order matters: the view group is first checked against the new table's
            // application, then MappedTableId is updated (which can clear the group again), and
            // only then is the proposal applied.
            set
            {
                if (SetValue(value))
                {
                    // A view group from another application is dropped. Example: group of
                    // application 2 with a new table of application 3 gives null.
                    if (MappingViewGroup?.ApplicationId != MappingTable?.ApplicationId)
                    {
                        MappingViewGroup = null;
                    }
                    MappedTableId = value?.TableId;
                    // Skipped during UpdateData so loaded column mappings are not overwritten by
                    // proposals.
                    if (!m_inUpdate)
                    {
                        // Null when the table is cleared or no proposal exists for it; in that
                        // case every column's expression and path are set to null below.
                        var proposal = value == null ? null : MappingProposals?.FirstOrDefault(a => a.Table.Id == value.TableId)?.Mapping;
                        // The cache is queried only when the proposal names a view group different
                        // from the current one; a proposal without a group name clears the group.
                        if (proposal?.ViewGroupName != MappingViewGroup?.Name)
                        {
                            if (proposal?.ViewGroupName != null)
                            {
                                MappingViewGroup = ElementCache.GetMgmtViewGroup(proposal.ViewGroupName);
                            }
                            else
                            {
                                MappingViewGroup = null;
                            }
                        }

                        if (Columns != null)
                        {
                            foreach (var col in Columns)
                            {
                                // Columns are matched to proposal field mappings by FieldName.
                                // Example: a ColumnPath mapping for field Name sets
                                // MappingColumnPath to its value and MappingExpression to null; an
                                // Expression mapping does the reverse.
                                var mapping = proposal?.FieldMapping?.FirstOrDefault(a => a.InterfaceFieldName == col.FieldName);
                                col.MappingExpression = mapping?.Type == MgmtInterfaceFieldMappingType.Expression ? mapping?.Mapping : null;
                                col.MappingColumnPath = mapping?.Type == MgmtInterfaceFieldMappingType.ColumnPath ? mapping?.Mapping : null;
                            }
                            // Raised once after all columns have been updated, not once per
                            // column.
                            ColumnsChanged?.Invoke(this, EventArgs.Empty);
                        }
                    }
                    // TableWrapper is computed from MappingTable and has no notification of its
                    // own.
                    RaisePropertyChanged("TableWrapper");
                }
            }
        }
        /// <summary>
        /// Zu verwendende View-Gruppe
        /// </summary>
        public MgmtViewGroup MappingViewGroup
        {
            get
            {
                return GetValue<MgmtViewGroup>();
            }
            set
            {
                SetValue(value);
            }
        }
        /// <summary>
        /// Für externe Referenzen
        /// </summary>
        public ObservableCollection<ColumnPickItem> ExtRefColumns
        {
            get
            {
                return GetValue<ObservableCollection<ColumnPickItem>>();
            }
            private set
            {
                SetValue(value);
            }
        }
        public ColumnPickItem SelectedRefColumn
        {
            get
            {
                return GetValue<ColumnPickItem>();
            }
            set
            {
                // A picked item is wrapped as a field of a new table wrapper for its table, and a
                // null pick clears the mapping. Both go through the MappingTableColumn setter,
                // which applies proposals outside UpdateData.
                if (SetValue(value))
                {
                    if (value == null)
                    {
                        MappingTableColumn = null;
                    }
                    else
                    {
                        MappingTableColumn = new MgmtTableFieldWrapper(value.Column
                            , new MgmtTableWrapper(value.Table, ElementCache));
                    }
                }
            }
        }
        /// <summary>
        /// One candidate Reference column for an external reference. Interface is set when the
        /// column refers to an interface, Mapping holds the newest matching mapping, and IconName
        /// is Tables_16 or RefItems_16.
        /// </summary>
        public class ColumnPickItem : ViewModelBase
        {
            public MgmtApplication Application { get; set; }
            public MgmtTable Table { get; set; }
            public MgmtTableColumn Column { get; set; }
            public MgmtInterface Interface { get; set; }
            public MgmtInterfaceMapping Mapping { get; set; }
            public string IconName { get; set; }
        }
        public MgmtTableFieldWrapper MappingTableColumn
        {
            get
            {
                return GetValue<MgmtTableFieldWrapper>();
            }
            set
            {
                // Mirrors the MappingTable setter. The value is stored first, so the application
                // check below reads the new column's parent.
                var previous = value;
                if (SetValue(previous))
                {
                    if (MappingViewGroup?.ApplicationId != MappingTableColumn?.Parent.ApplicationId)
                    {
                        MappingViewGroup = null;
                    }
                    // Null when the column's parent is not an MgmtTableWrapper, which also clears
                    // the view group through MappedTableId.
                    MappedTableId = (value?.Parent as MgmtTableWrapper)?.TableId;
                    if (!m_inUpdate)
                    {
                        // The proposal is the Mapping of the ExtRefColumns entry with the same
                        // column Id; a null value or an unlisted column clears every column
                        // mapping below.
                        var proposal = value == null ? null : ExtRefColumns?.FirstOrDefault(a => a.Column.Id == value.Id)?.Mapping;
                        if (proposal?.ViewGroupName != MappingViewGroup?.Name)
                        {
                            if (proposal?.ViewGroupName != null)
                            {
                                MappingViewGroup = ElementCache.GetMgmtViewGroup(proposal.ViewGroupName);
                            }
                            else
                            {
                                MappingViewGroup = null;
                            }
                        }
                        if (Columns != null)
                        {
                            foreach (var col in Columns)
                            {
                                var mapping = proposal?.FieldMapping?.FirstOrDefault(a => a.InterfaceFieldName == col.FieldName);
                                col.MappingExpression = mapping?.Type == MgmtInterfaceFieldMappingType.Expression ? mapping?.Mapping : null;
                                col.MappingColumnPath = mapping?.Type == MgmtInterfaceFieldMappingType.ColumnPath ? mapping?.Mapping : null;
                            }
                            ColumnsChanged?.Invoke(this, EventArgs.Empty);
                        }
                    }
                    // StatusIcon for external references depends on this property, so it is raised
                    // together with TableWrapper.
                    RaisePropertiesChanged("TableWrapper", "StatusIcon");
                }
            }
        }
        /// <summary>
        /// Gibt an ob die Schnittstelle geändert wurde
        /// </summary>
        public bool HasChanges
        {
            get
            {
                // Checks run in order and stop at the first difference.
                if (DisplayName != Interface.DisplayName)
                {
                    return true;
                }
                if (Mandatory != Interface.Mandatory)
                {
                    return true;
                }
                if (ExtConfiguration != Interface.ExtendedConfiguration)
                {
                    return true;
                }
                if (Columns != null)
                {
                    if (Columns.Any(a => a.HasChanges))
                    {
                        return true;
                    }
                }
                // Only the mapping that matches the interface type is compared; the other id is
                // ignored.
                if (Interface.Type == MgmtInterfaceType.Normal)
                {
                    if (MappingTable?.TableId != Interface.MappingTableId)
                    {
                        return true;
                    }
                }
                else
                {
                    if (MappingTableColumn?.Id != Interface.MappingTableColumnId)
                    {
                        return true;
                    }
                }
                if (MappingViewGroup?.Id != Interface.MappingViewGroupId)
                {
                    return true;
                }
                if (Columns != null)
                {
                    // Stored system fields are excluded because Columns never contains them.
                    var fields = Interface.Fields.Where(f => !f.IsSystemField).ToArray();
                    // Order-sensitive comparison. Example: stored fields A,B against columns A,B,C
                    // gives 3 ≠ 2, so true; columns B,A give a name mismatch at index 0, also
                    // true.
                    if (Columns.Count != fields.Length)
                    {
                        return true;
                    }
                    for (int i = 0; i < Columns.Count; i++)
                    {
                        if (Columns[i].FieldName != fields[i].FieldName)
                        {
                            return true;
                        }
                    }
                }
                // Pending removals count as changes even when nothing else differs.
                if (m_toDelete.Count > 0)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Ausgewählte Spalte, wenn vorhanden
        /// </summary>
        public MgmtEditInterfaceColumnModel SelectedColumn
        {
            get
            {
                return GetValue<MgmtEditInterfaceColumnModel>();
            }
            set
            {
                SetValue(value);
            }
        }
        #endregion
        #region Methods

        /// <summary>
        /// Loads the editable state from iface. It is called from the constructor, after a save
        /// with the stored result, and on revert with the current Interface.
        /// </summary>
        private void UpdateData(MgmtInterface iface)
        {
            try
            {
                m_inUpdate = true;
                // The selection is remembered by position because the column models are rebuilt
                // below and the old instances are discarded.
                int colIndex = -1;
                if (SelectedColumn != null)
                {
                    colIndex = Columns.IndexOf(SelectedColumn);
                }
                Interface = iface;
                // Pending removals belong to the previous state and are discarded.
                m_toDelete.Clear();
                ExtConfiguration = iface.ExtendedConfiguration;
                DisplayName = iface.DisplayName;
                Mandatory = iface.Mandatory;
                bool showHints = false;
                if (iface.Type == MgmtInterfaceType.Normal)
                {
                    // Proposals are computed before MappingTable is assigned; because m_inUpdate
                    // is set, the setter does not copy them into the columns.
                    showHints = UpdateMappingProposals();
                    if (iface.MappingTableId == null)
                    {
                        MappingTable = null;
                    }
                    else
                    {
                        // A stored table id that the cache cannot find leaves the interface
                        // without a mapping table.
                        var tbl = ElementCache.GetTables(new int[] { iface.MappingTableId.Value }).FirstOrDefault();
                        if (tbl == null)
                        {
                            MappingTable = null;
                        }
                        else
                        {
                            MappingTable = new MgmtTableWrapper(tbl, ElementCache);
                        }
                    }
                    // Raised explicitly because SetValue does not notify when the value is
                    // unchanged.
                    RaisePropertyChanged("MappingTable");
                }
                else if (iface.Type == MgmtInterfaceType.ExternalReference)
                {
                    // Also sets the preselected column through SelectedRefColumn while m_inUpdate
                    // is set.
                    UpdateExtRefList();
                }

                CanChangeTable = MappingTable == null && iface.Type == MgmtInterfaceType.Normal;

                // The stored view group is restored only if it is still in the cache, belongs to
                // the same application as TableWrapper, and either has no view or its view's table
                // equals MappedTableId; otherwise it stays null.
                MappingViewGroup = null;
                if (iface.MappingViewGroupId != null)
                {
                    if (MappingTable != null || MappingTableColumn != null)
                    {
                        var vg = ElementCache.GetMgmtViewGroups(new int[] { iface.MappingViewGroupId.Value })
                            .FirstOrDefault();
                        MgmtView view = null;
                        if (vg != null && vg.HasView)
                        {
                            view = ElementCache.GetView(vg.Id);
                        }
                        if (vg != null && vg.ApplicationId == TableWrapper?.ApplicationId
                        && (!vg.HasView || view?.TableId == MappedTableId))
                        {
                            MappingViewGroup = vg;
                        }
                    }
                }
                RaisePropertyChanged("TableWrapper");
                // Built from the non-system fields in stored order, which is the order HasChanges
                // compares against.
                Columns = new ObservableCollection<MgmtEditInterfaceColumnModel>(Interface.Fields.Where(f => !f.IsSystemField)
                    .Select((f) => new MgmtEditInterfaceColumnModel(this, f)));
                // Runs only in SimpleMode when the interface's own mapping differed from a table
                // mapping. It fills columns without a column path from the first proposal, and
                // only if that proposal's table is the stored mapping table.
                if (SimpleMode && showHints)
                {
                    if (Columns.Any(a => string.IsNullOrEmpty(a.MappingColumnPath)))
                    {
                        var proposal = MappingProposals.FirstOrDefault();
                        if (proposal != null && proposal.Table.Id == Interface.MappingTableId)
                        {
                            foreach (var col in Columns.Where(a => string.IsNullOrEmpty(a.MappingColumnPath)))
                            {
                                // Only ColumnPath and Expression mappings are copied; other
                                // mapping types leave the column unchanged.
                                var mapping = proposal.Mapping.FieldMapping.FirstOrDefault(a => a.InterfaceFieldName == col.FieldName);
                                if (mapping != null)
                                {
                                    switch (mapping.Type)
                                    {
                                        case MgmtInterfaceFieldMappingType.ColumnPath:
                                            col.MappingColumnPath = mapping.Mapping;
                                            break;
                                        case MgmtInterfaceFieldMappingType.Expression:
                                            col.MappingExpression = mapping.Mapping;
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
                // The old position is reselected if it still exists, otherwise the first column,
                // or null when there are none. Example: index 3 before a reload that yields 2
                // columns selects the first column.
                SelectedColumn = null;
                if (colIndex >= 0)
                {
                    if (Columns.Count > colIndex)
                    {
                        SelectedColumn = Columns[colIndex];
                    }
                }
                if (SelectedColumn == null)
                {
                    SelectedColumn = Columns.FirstOrDefault();
                }
                RaisePropertyChanged("StatusIcon");
            }
            finally
            {
                // Reset even if loading throws, so later edits are not silently ignored by the
                // setters.
                m_inUpdate = false;
            }
        }
        /// <summary>
        /// Für Mapping-Tabellen
        /// </summary>
        private bool UpdateMappingProposals()
        {
            if (Interface.Type != MgmtInterfaceType.Normal)
            {
                return false;
            }
            var proposals = new List<MappingProposal>();
            bool showHints = false;
            foreach (var table in ElementCache.GetTables())
            {
                if (Interface.Type == MgmtInterfaceType.Normal)
                {
                    // Only table-level mappings count here: same application, same interface name,
                    // and an empty FieldName.
                    foreach (var im in table.InterfaceMapping.Where(im=> im.ApplicationId == App.ApplicationId 
                    && im.InterfaceName == Interface.Name && string.IsNullOrEmpty(im.FieldName)))
                    {
                        var existing = proposals.FirstOrDefault(a => a.Table.Id == table.Id);
                        // The lifted comparison yields null, and so false, when there is no
                        // existing proposal, so the first match is always added. A later one
                        // replaces it only if strictly newer. Example: existing 5, new 7 replaces;
                        // existing 7, new 7 keeps the existing one.
                        if (!(existing?.Mapping?.Timestamp >= im.Timestamp))
                        {
                            // When there is no existing proposal this removes null, which finds
                            // nothing and leaves the list unchanged.
                            proposals.Remove(existing);
                            proposals.Add(new MappingProposal { Table = table, Mapping = im });
                        }
                    }
                    if (Interface.InterfaceMapping != null)
                    {
                        if (table.TableName == Interface.InterfaceMapping.TableName)
                        {
                            // The table's application record is looked up because the interface
                            // mapping names an ApplicationId rather than a table id.
                            var app = ElementCache.GetMgmtApplications(new int[] { table.ApplicationId }).FirstOrDefault();
                            if (app?.ApplicationId == Interface.InterfaceMapping.ApplicationId)
                            {
                                var existing = proposals.FirstOrDefault(a => a.Table.Id == table.Id);
                                bool differentMapping = false;
                                if (existing != null)
                                {
                                    // Example: the interface mapping lists fields A and C while
                                    // the proposal maps A and B; C is missing, so the mappings
                                    // differ.
                                    differentMapping = Interface.InterfaceMapping.FieldMapping.Any(a => !existing.Mapping.FieldMapping.Any(c => c.InterfaceFieldName == a.InterfaceFieldName));
                                }
                                // The interface's own mapping replaces the proposal when it is
                                // newer, when there is none, or when its fields differ; only the
                                // last case sets the return value.
                                if (!(existing?.Mapping?.Timestamp >= Interface.InterfaceMapping.Timestamp) || differentMapping)
                                {
                                    proposals.Remove(existing);
                                    proposals.Add(new MappingProposal { Table = table, Mapping = Interface.InterfaceMapping });
                                    showHints |= differentMapping;
                                }
                            }
                        }
                    }
                }
            }
            MappingProposals = proposals.ToArray();
            return showHints;
        }
        /// <summary>
        /// Für MappingTableColumn
        /// </summary>
        /// <param name="changedInterfaces">veränderte Interfaces für Mockup dialoog</param>
        public void UpdateExtRefList(IEnumerable<MgmtInterface> changedInterfaces = null)
        {
            if (Interface.Type != MgmtInterfaceType.ExternalReference)
            {
                return;
            }
            // Without a referencing column there is nothing to choose from, so both the list and
            // the mapping are cleared.
            if (Interface.ReferencingColumn == null)
            {
                MappingTableColumn = null;
                ExtRefColumns = null;
            }
            else
            {
                var colList = new List<ColumnPickItem>();
                var colPreSelect = default(ColumnPickItem);
                // Both dictionaries are keyed by Id, and ToDictionary throws on a duplicate key.
                var appList = ElementCache.GetMgmtApplications().ToDictionary(a => a.Id);
                var ifaces = ElementCache.GetInterfaces().ToDictionary(a => a.Id);
                // Changed interfaces replace the cached ones with the same id, so candidates
                // reflect edits not yet saved.
                if (changedInterfaces != null && changedInterfaces.Any())
                {
                    foreach (var chIface in changedInterfaces)
                    {
                        ifaces[chIface.Id] = chIface;
                    }
                }
                // ExtReference columns of the referencing table; they are used below to exclude
                // candidates that another reference already covers.
                var colRef = ElementCache.GetTables(new int[] { Interface.ReferencingColumn.TableId })
                    .First().TableColumns.Where(a => a.Type == ERPDataType.ExtReference).ToArray();

                foreach (var table in ElementCache.GetTables())
                {
                    foreach (var col in table.TableColumns.Where(a => a.Type == ERPDataType.Reference))
                    {
                        if (col.ReferencedInterfaceId != null)
                        {
                            if (ifaces[col.ReferencedInterfaceId.Value].Type != MgmtInterfaceType.Normal)
                            {
                                continue;
                            }
                            if (ifaces[col.ReferencedInterfaceId.Value].MappingTableId != Interface.ReferencingColumn.TableId)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            if (col.ReferencedTableId != Interface.ReferencingColumn.TableId)
                            {
                                continue;
                            }
                        }
                        // A candidate is dropped when another ExtReference column already targets
                        // it: through an ExternalReference interface mapped to this column, or
                        // directly by table id and column name.
                        bool existing = false;
                        foreach (var exCol in colRef)
                        {
                            if (exCol.ReferencedInterfaceId != null)
                            {
                                if (ifaces[exCol.ReferencedInterfaceId.Value].Type != MgmtInterfaceType.ExternalReference)
                                {
                                    continue;
                                }
                                if (ifaces[exCol.ReferencedInterfaceId.Value].MappingTableColumnId != col.Id)
                                {
                                    continue;
                                }
                                // The current interface's own reference is skipped so its selected
                                // column stays in the list.
                                if (exCol.ReferencedInterfaceId.Value == Interface.Id)
                                {
                                    continue;
                                }
                                existing = true;
                                break;
                            }
                            else
                            {
                                if (exCol.ReferencedTableId == table.Id && exCol.ReferencedColumnName == col.ColumnName)
                                {
                                    existing = true;
                                    break;
                                }
                            }
                        }
                        if (!existing)
                        {                            
                            var val = new ColumnPickItem
                            {
                                Application = appList[table.ApplicationId],
                                Table = table,
                                Column = col,
                                IconName = "Tables_16"
                            };
                            if (col.ReferencedInterfaceId != null)
                            {
                                val.Interface = ifaces[col.ReferencedInterfaceId.Value];
                                val.IconName = "RefItems_16";
                            }
                            // Only field-level mappings whose FieldName equals the column name
                            // count. The newest one wins, and the first match is always taken
                            // because the lifted comparison is false while val.Mapping is null.
                            foreach (var mapping in table.InterfaceMapping.Where(a => a.ApplicationId == App.ApplicationId
                            && a.InterfaceName == Interface.Name && a.FieldName == col.ColumnName))
                            {
                                if (!(val.Mapping?.Timestamp >= mapping.Timestamp))
                                {
                                    val.Mapping = mapping;
                                }
                            }
                            if (Interface.InterfaceMapping?.ApplicationId == val.Application.ApplicationId)
                            {
                                if (Interface.InterfaceMapping?.TableName == val.Table.TableName)
                                {
                                    if (Interface.InterfaceMapping?.FieldName == val.Column.ColumnName)
                                    {
                                        // The interface's own mapping overrides an older table
                                        // mapping. When there is no table mapping, the interface's
                                        // own mapping is used.
                                        if (!(val.Mapping?.Timestamp >= Interface.InterfaceMapping.Timestamp))
                                        {
                                            val.Mapping = Interface.InterfaceMapping;
                                        }
                                    }
                                }
                            }
                            colList.Add(val);
                            // Marks the column stored as this interface's mapping so it can be
                            // reselected.
                            if (Interface.MappingTableColumnId == col.Id)
                            {
                                colPreSelect = val;
                            }
                        }
                    }
                }
                // Sorted by application, then table, then column display name; PreselectProposal
                // takes the first matching item in this order.
                ExtRefColumns = new ObservableCollection<ColumnPickItem>(colList
                    .OrderBy(a => a.Application.DisplayName)
                    .ThenBy(a => a.Table.DisplayName)
                    .ThenBy(a => a.Column.DisplayName));
                // Setting this also sets MappingTableColumn, which applies proposals unless
                // UpdateData is running.
                SelectedRefColumn = colPreSelect;
            }
            // Raised even when nothing was set, so bindings reread the value.
            RaisePropertyChanged("MappingTableColumn");
        }
        /// <summary>
        /// Bearbeitet Selektion falls es nur einen Vorschlag gibt
        /// </summary>
        /// <param name="app"></param>
        public void PreselectProposal(MgmtApplication app)
        {
            if (MappingTable == null && MappingTableColumn == null)
            {
                if (Interface.Type == MgmtInterfaceType.Normal)
                {
                    // Auto-selection needs exactly one proposal; a null array gives a null count,
                    // so it does not qualify.
                    if (MappingProposals?.Count() == 1)
                    {
                        // Either the interface or the proposed table must belong to app; the
                        // proposal's field mappings are then applied through the MappingTable
                        // setter.
                        if (Interface.ApplicationId == app?.Id || MappingProposals[0].Table.ApplicationId == app?.Id)
                        {
                            MappingTable = new MgmtTableWrapper(MappingProposals[0].Table, ElementCache);
                            return;
                        }
                    }
                }
                else if (Interface.Type == MgmtInterfaceType.ExternalReference)
                {
                    // Unlike the normal branch, this branch dereferences ExtRefColumns without a
                    // null check.
                    var proposal = ExtRefColumns.FirstOrDefault(a=>a.Mapping != null && (Interface.ApplicationId == app?.Id || a.Table.ApplicationId == app?.Id));
                    // The first sorted candidate that has a mapping and meets the application
                    // condition is taken.
                    if(proposal != null)
                    {
                        SelectedRefColumn = proposal;
                    }
                }
            }
        }
        /// <summary>
        /// returns this interface with all changed and new fields
        /// </summary>
        /// <returns></returns>
        public MgmtInterface GetInterface()
        {
            var iface = Interface.Clone(ElementCache.Addon.ERPConnection);
            // During UpdateData the clone is returned without edits, so intermediate loading state
            // is never written into it.
            if (!m_inUpdate)
            {
                iface.DisplayName = DisplayName;
                iface.Mandatory = Mandatory;
                iface.ExtendedConfiguration = ExtConfiguration;
                var fields = new List<MgmtInterfaceField>();
                if (Columns?.Any() == true)
                {
                    fields.AddRange(Columns.Select(a => a.ToColumn()));
                }
                if (m_toDelete?.Any() == true)
                {
                    // A deletion entry carries only the field name, the Deleted state and the
                    // String type.
                    fields.AddRange(m_toDelete.Select(a => new MgmtInterfaceField { FieldName = a, State = MgmtChangeState.Deleted, Type = ERPDataType.String }));
                }
                iface.Fields = fields.ToArray();

                // Map
                if (Interface.Type == MgmtInterfaceType.Normal)
                {
                    iface.MappingTableId = MappingTable?.TableId;
                    iface.MappingTableColumnId = null;
                }
                else
                {
                    iface.MappingTableId = null;
                    iface.MappingTableColumnId = MappingTableColumn?.Id;
                }

                // Without any mapping the clone keeps its copied view group id.
                if (iface.MappingTableId != null || iface.MappingTableColumnId != null)
                {
                    iface.MappingViewGroupId = MappingViewGroup?.Id;
                }

                // The state is only set to Changed; otherwise it keeps the clone's state.
                if (HasChanges)
                {
                    iface.State = MgmtChangeState.Changed;
                }
            }
            return iface;
        }
        private void PerformAddColumn()
        {
            // The dialog receives the edited interface, so it sees columns that are not saved yet.
            CreateInterfaceField dlg = new CreateInterfaceField(App.Id, ElementCache, GetInterface());
            if (Parent.HelperService.HostDialog(dlg) == true)
            {
                var wrapper = GetInterfaceWrapper(false);
                var model = new MgmtEditInterfaceColumnModel(this, dlg.Column);
                Columns.Add(model);
                SelectedColumn = model;
            }
            // Raised even when the dialog is cancelled.
            ColumnsChanged?.Invoke(this, EventArgs.Empty);
        }
        public event EventHandler ColumnsChanged;

        public void PerformRemoveColumn()
        {
            if (SelectedColumn != null)
            {
                var col = SelectedColumn;
                // The question defaults to No.
                if (HelperService.ShowMessage(tr._("Wollen Sie die Spalte {0} wirklich entfernen? Die Änderung muss noch gespeichert werden."
                    , col.DisplayName), tr._("Info")
                    , MessageButton.YesNo, MessageIcon.Question, MessageResult.No) == MessageResult.Yes)
                {
                    try
                    {
                        Columns.Remove(col);
                        var column = col.ToColumn();
                        // Columns whose state is Added were never stored, so removing them just
                        // drops them; others are recorded to be deleted on save.
                        if (column.State != MgmtChangeState.Added)
                        {
                            m_toDelete.Add(column.FieldName);
                        }
                        ColumnsChanged?.Invoke(this, EventArgs.Empty);
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                        HelperService.ShowMessage(tr._("Fehler beim Löschen\n{0}"
                            , ex.Message), tr._("Fehler"), MessageButton.OK, MessageIcon.Error);
                    }
                }
            }
        }
        private bool CanRemoveColumn()
        {
            return SelectedColumn?.IsReadOnly == false;
        }
        /// <summary>
        /// Gibt an ob die Speicheraktion ausgeführt werden kann
        /// </summary>
        public bool CanPerformSave()
        {
            try
            {
                // Save needs changes, a column list, and a non-empty DisplayName on every column.
                // Example: a new column without a display name disables Save. Any exception during
                // the check yields false.
                return HasChanges && Columns != null
                    && Columns.All(a =>
                    {
                        if (string.IsNullOrEmpty(a.DisplayName))
                        {
                            return false;
                        }
                        return true;
                    }
                    );
            }
            catch { }
            return false;
        }
        /// <summary>
        /// Gibt an ob die Änderungen zurückgesetzt werden können
        /// </summary>
        /// <returns></returns>
        private bool CanPerformRevert()
        {
            return HasChanges;
        }
        public int GridHeight
        {
            get
            {
                // Height of the column grid: 250 normally, 100 in SimpleMode.
                if (!SimpleMode)
                {
                    return 250;
                }
                return 100;
            }
        }
        /// <summary>
        /// Speichert das Interface
        /// </summary>
        public void PerformSave()
        {
            try
            {

                var iface = GetInterface();
                WaitWindowStatus status = new WaitWindowStatus();
                status.WaitMessage = tr._("Interface wird gespeichert.\nBitte haben Sie einen Augenblick Geduld.");
                // The save runs on the thread pool. It reassigns iface, so the steps after
                // WaitWindow.Show use the interface returned by SaveInterface.
                Task task = Task.Run(async () =>
                {
                    iface = await ElementCache.SaveInterface(iface, new WaitWindowProgressModel(status, HelperService));
                });
                WaitWindow.Show(status, task, HelperService);
                // Reloading discards the edit state and replaces Interface with the saved version,
                // so HasChanges becomes false.
                UpdateData(iface);
                m_treeItem?.SetInterface(iface);
                Parent.ReloadTree();
                var views = ElementCache.GetViews().Where((a) => a.TableId == iface.Id);
                foreach (var v in views)
                {
                    ElementCache.Addon.OnViewChanged(v.Id);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and shown; edits stay in place.
                Logging.WriteException(ex);
                HelperService.ShowMessage(tr._("Fehler beim Speichern\n{0}", ex.Message), tr._("Fehler"), MessageButton.OK, MessageIcon.Error);
            }
        }
        /// <summary>
        /// Setzt die Änderungen am Interface zurück
        /// </summary>
        private void PerformRevert()
        {
            // Discards all edits and pending removals by reloading the stored interface.
            UpdateData(Interface);
        }
            #region Commands
                #region PerformResetMapping
        private void PerformResetMapping()
        {
            // Setting null clears MappingTableColumn, and through its setter every column's
            // expression and path.
            SelectedRefColumn = null;
        }
        private bool CanResetMapping()
        {
            return MappingTableColumn != null;
        }
        #endregion
            #endregion
        /// <summary>
        /// Gibt an ob das Interface direkt genutzt wird
        /// </summary>
        public bool SimpleMode { get; private set; }
        /// <summary>
        /// Löscht das Interface
        /// </summary>
        /// <returns></returns>
        public bool DeleteInterface()
        {
            // The dialog's check box extends the deletion to other interfaces of the same
            // application.
            var dlg = new MessageBoxExt();
            dlg.Message = tr._("Wollen Sie die Schnittstelle {0} wirklich löschen?", Interface.DisplayName);
            dlg.Title = tr._("Info");
            dlg.ConfirmText = tr._("Löschen");
            dlg.CancelText = tr._("Abbrechen");
            dlg.CheckBoxMessage = tr._("Alle Schnittstellen der Applikation die dieselbe ExtendedConfiguration haben löschen");
            if (HelperService.HostDialog(dlg) == true)
            {
                try
                {
                    WaitWindowStatus status = new WaitWindowStatus();
                    status.WaitMessage = tr._("Schnittstelle wird gelöscht.\nBitte haben Sie einen Augenblick Geduld.");
                    Task task = Task.Run(async () =>
                    {
                        // This marks the loaded Interface itself, not a clone.
                        Interface.State = MgmtChangeState.Deleted;
                        // With the box ticked, clones of the application's other interfaces with the
                        // same (non-empty) extended configuration are deleted along with it.
                        var ifaces = new List<MgmtInterface> { Interface };
                        if (dlg.IsChecked && !string.IsNullOrEmpty(Interface.ExtendedConfiguration))
                            ifaces.AddRange(ElementCache.GetApplicationInterfaces(Interface.ApplicationId).Where(a => a.Id != Interface.Id && a.ExtendedConfiguration == Interface.ExtendedConfiguration).Select(a => a.Clone(ElementCache.Addon.ERPConnection)));
                        ifaces.ForEach(a => a.State = MgmtChangeState.Deleted);

                        await ElementCache.SaveInterfaces(ifaces.ToArray(), new WaitWindowProgressModel(status, HelperService));
                    });
                    WaitWindow.Show(status, task, HelperService);
                    // Returns true after the deletion and tree reload; cancelling or an error
                    // returns false.
                    Parent.ReloadTree();
                    return true;
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                    HelperService.ShowMessage(ex.Message, tr._("Fehler"), MessageButton.OK, MessageIcon.Error);
                }
            }
            return false;
        }
        private void DoSelectIcon(MouseButtonEventArgs args)
        {
            if (args == null)
            {
                return;
            }
            // Only a left-button press opens the name dialog; other mouse events are ignored.
            if (args.ButtonState == MouseButtonState.Pressed && args.ChangedButton == MouseButton.Left)
            {
                var ctx = new NameEditModel(DisplayName);
                var dlg = new EditName()
                {
                    DataContext = ctx
                };
                if (Parent.HelperService.HostDialog(dlg) == true)
                {
                    // The new name is an edit like any other: it appears in HasChanges and is
                    // stored on save.
                    DisplayName = ctx.Name;
                }
            }
        }
        #endregion

        public ERPDataInfo GetDataInfo(bool allowFieldsInExpression)
        {
            // With a mapped table, expressions can use its fields; otherwise the parent's
            // application-level info is returned.
            if (allowFieldsInExpression && TableWrapper != null)
            {
                return ERPDataInfo.CreateFromTable(TableWrapper, true, null, true);
            }
            return Parent.GetDataInfo(App.Id);
        }
        /// <summary>
        /// External references use the table of the selected column; Normal interfaces use
        /// MappingTable.
        /// </summary>
        public MgmtTableWrapperBase TableWrapper
        {
            get
            {
                if (IsExtReference)
                {
                    return MappingTableColumn?.Parent;
                }
                return MappingTable;
            }
            set
            {
                // Ignored for external references, whose table follows from the chosen column.
                if (IsExtReference)
                {
                    return;
                }
                // Any value that is not an MgmtTableWrapper clears the mapping table.
                if (value is MgmtTableWrapper)
                {
                    MappingTable = value as MgmtTableWrapper;
                }
                else
                {
                    MappingTable = null;
                }
            }
        }
        /// <summary>
        /// Always false for interfaces.
        /// </summary>
        public bool IsDashboardTable { get => false; }

        public IParentWindow ParentWindow
        {
            get => Parent.HelperService;
        }
        #endregion

        /// <summary>
        /// Pairs a table with the newest interface mapping found for it.
        /// </summary>
        public class MappingProposal : ViewModelBase
        {
            public MgmtTable Table { get; set; }
            public MgmtInterfaceMapping Mapping { get; set; }
        }
    }
}
