/*
 * View models for nodes in the export field mapping tree. A group node holds a named set of
 * subfields. A field node maps one export field to a table column or an expression and restricts
 * which column types can be chosen. Both are built from a MgmtExportField, turn back into one
 * through GetField, and report HasChanged by comparing their current values with that source.
 * Read-only state comes from walking up to the first ancestor that is not an export base model.
 * When a field's column changes, it updates its children's table and data source and, for dynamic
 * fields, links or unlinks a table model held by the owning configuration model.
 */
using System;

using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.ERP.Connection;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data.Filtering;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models {
    internal class MgmtEditExportFieldGroupModel : MgmtEditExportBaseModel {

        #region Constructor

        /// <summary>
        /// The two-argument constructor inherits IsNew from the parent node.
        /// </summary>
        public MgmtEditExportFieldGroupModel(MgmtExportField fieldGroup, MgmtEditExportBaseModel parent) : this(fieldGroup, parent, parent.IsNew) {
        }
        public MgmtEditExportFieldGroupModel(MgmtExportField fieldGroup, IMgmtExportModel parent , bool isNew) : base(parent, isNew) {
            m_Group = fieldGroup;
            FieldName = fieldGroup.Name;
            SetChildren(fieldGroup.SubFields);
        }
        #endregion

        private MgmtExportField m_Group;
        public override bool AllowAddFields { get => true; }
        public override bool IsReadOnly {
            get {
                IMgmtExportModel parent = Parent;
                // Walks up through nested export models to the root model and uses that model's
                // IsReadOnly, so every node in a tree shares one read-only state.
                while(parent is MgmtEditExportBaseModel parentExport) {

                   parent= parentExport.Parent;
                }

                return parent.IsReadOnly;
            }
        }

        public override MgmtFieldWrapperBase TableColumn { get; set; }

        public override bool IsValid {
            get => !string.IsNullOrEmpty(FieldName) && ChildNamesAreSetAndUnique();
        }

        public override bool HasChanged {
            // Renaming the group counts as a change. The comparison is case-sensitive, and
            // base.HasChanged adds any changes in the children.
            get => string.Compare(FieldName, m_Group.Name) != 0 || base.HasChanged;
        }
        
        public override string FieldName {
            get => GetValue<string>();
            set { if (SetValue(value)) { RaisePropertiesChanged("Name", "IsValid", "Tooltip"); } }
        }

        public override string RootPath {
            // A group has no column of its own, so it passes its parent's root path through. The
            // path is null when the parent is not an export base model.
            get => (Parent as MgmtEditExportBaseModel)?.RootPath;
        }
        
        public override bool ShowFieldSelection {
            get => false;
        }
        public override bool BoldText {
            get => false;
        }
        public override bool IsDynamicField {
            get => m_Group.IsDynamicField;
        }

        public override bool AllowEditingOfName {
            get => true;
        }
        #region Reset

        public override void Reset() {
            // A group has no value of its own, so resetting only clears its children.
            ResetChilds();
        }
        #endregion

        /// <summary>
        /// The group's name is used as both Name and DisplayName. ShowInDialog is always false,
        /// while the dynamic and optional flags come from the original group.
        /// </summary>
        protected override MgmtExportField GetField() {
            return new MgmtExportField() {
                Name = FieldName,
                DisplayName = FieldName,
                SubFields = GetFields(),
                IsGroup = true,
                IsDynamicField = m_Group.IsDynamicField,
                ShowInDialog = false,
                Optional = m_Group.Optional,
            };
        }

    }

    internal class MgmtEditExportFieldModel : MgmtEditExportBaseModel, ISelectColumnModel {
        /// <summary>
        /// Cached owning configuration model, found lazily by CfgModel.
        /// </summary>
        private MgmtEditExportConfigModel m_cfgModel;
        /// <summary>
        /// Table model this field is currently linked to. It is set only by Link and cleared by
        /// Unlink.
        /// </summary>
        private MgmtEditExportTableModel m_linkedTable;
        #region Constructor

        public MgmtEditExportFieldModel(MgmtExportField field, MgmtEditExportBaseModel parent) : this(field, parent, parent.IsNew) {
        }
        public MgmtEditExportFieldModel(MgmtExportField field, IMgmtExportModel parent, bool isNew) : base(parent, isNew) {
            Field = field;
            UpdateData();
        }

        #endregion

        #region Update

        public ERPTreeItem TreeItem { get; set; }
        public CustomFunctionCollection CustomFunctions => ElementCache?.Addon?.CustomFunctions;
        public override bool AllowAddFields {
            get {
                return false;
            }
        }

        public override bool IsDynamicField => Field.IsDynamicField;
        public override bool ShowFieldSelection => true;

        /// <summary>
        /// Configures the column selector from the field's data type and loads children only for
        /// Ref and plain types. For example, a Ref field with CanBeRef allows {Ref, SubTable}. A
        /// plain non-dynamic field without CanBeRef rejects {Ref, Table, Expression, SubTable}.
        /// </summary>
        private void UpdateData() {
            if (Field != null) {
                var addChilds = false;
                TableColumnName = Field.TableColumnName;
                Expression = Field.Expression;
                ChildSelector = new TableColumnChildSelector(Parent.ElementCache);


                HashSet<ERPDataType> allowedTypes = new HashSet<ERPDataType>();
                HashSet<ERPDataType> invalidTypes = new HashSet<ERPDataType>();

                switch(Field.DataType) {
                case ERPDataType.Ref:
                    allowedTypes.Add(ERPDataType.Ref);
                    addChilds = true;
                    break;
                case ERPDataType.Table:
                    allowedTypes.Add(ERPDataType.Table);
                    break;
                case ERPDataType.Expression:
                    allowedTypes.Add(ERPDataType.Expression);
                    break;
                default:
                    // Dynamic plain fields may still pick Ref or Table columns; only Expression is
                    // excluded for them.
                    if (!Field.IsDynamicField) {
                        invalidTypes.Add(ERPDataType.Ref);
                        invalidTypes.Add(ERPDataType.Table);
                    }

                    invalidTypes.Add(ERPDataType.Expression);
                    addChilds = true;
                    break;
                }

                if (!Field.CanBeRef) {
                    invalidTypes.Add(ERPDataType.SubTable);
                    invalidTypes.Add(ERPDataType.Ref);
                }
                else if (allowedTypes.Any()) {
                    allowedTypes.Add(ERPDataType.SubTable);
                }

                ChildSelector.AllowedTypes = allowedTypes;
                ChildSelector.InvalidTypes = invalidTypes;
                ChildSelector.WithSystemFields = Field.CanBeSystemField;

                // For non-dynamic fields the stored value is never read back, because the
                // FieldName getter returns Name.
                FieldName = Field.Name;
                if (addChilds) {

                    SetChildren(Field.SubFields);
                }
            }
        }



        public bool CanBeExpression { get => Field.CanBeExpression; }
        public MgmtExportField Field { get; private set; }

        public override bool IsValid {
            get {
                // A required field needs either an expression or a column. Every field also needs
                // a name and valid, unique child names.
                if (!Field.Optional && string.IsNullOrEmpty(Expression) && string.IsNullOrEmpty(TableColumnName)) {
                    return false;
                }

                if (string.IsNullOrEmpty(FieldName)) {
                    return false;
                }

                return ChildNamesAreSetAndUnique();
            }
        }

        public TableColumnChildSelector ChildSelector { get; private set; }
        public bool HasValue => !string.IsNullOrEmpty(TableColumnName) || !string.IsNullOrEmpty(Expression);

        public bool AllowReferenceFieldSelection => IsDynamicField;
        #endregion

        #region GetConfig
        protected override MgmtExportField GetField() {
            var field = new MgmtExportField() {
                DMSField = Field.DMSField,
                Expression = Expression,
                Name = Field.Name,
                DisplayName = Field.DisplayName,
                Optional = Field.Optional,
                SubFields = GetFields(),
                TableColumnName = TableColumnName,
                CanBeExpression = Field.CanBeExpression,
                DataType = Field.DataType,
                CanBeRef = Field.CanBeRef,
                IsDynamicField = Field.IsDynamicField,
                CanBeSystemField = Field.CanBeSystemField,
                DMSSubField = Field.DMSSubField
            };
            if (IsDynamicField) {
                // Dynamic fields take the edited FieldName as both Name and DisplayName. Other
                // fields keep their original names.
                field.Name = field.DisplayName = FieldName;
            }
            // New fields are shown in the dialog only when they can be neither an expression nor a
            // reference. Existing fields keep their saved setting.
            if (IsNew) {
                field.ShowInDialog = !Field.CanBeExpression && !Field.CanBeRef; 
            }else {
                field.ShowInDialog = Field.ShowInDialog;
            }

            return field;
        }
        #endregion

        public override bool AllowEditingOfName { get => true; }
        public string Name {
            get {
                string name = Field.DisplayName;
                if (!Field.Optional) {
                    // Required fields get a marker, so "Customer" becomes "Customer *".
                    name += " *";
                }

                return name;
            }
        }
        public override string FieldName {
            get {
                if (IsDynamicField) {
                    return GetValue<string>();
                }
                return Name;
            }
            set {
                if (SetValue(value)) { RaisePropertiesChanged("Name", "IsValid"); }
            }
        }

        public virtual string Expression {
            get => GetValue<string>();
            set { if (SetValue(value)) { RaisePropertyChanged("IsValid"); } }
        }
        public string TableColumnName {
            get => GetValue<string>();
            set {
                if (SetValue(value)) {
                    // Vorgängerspalte geändert also Childs resetten
                    ResetChilds();
                    RaisePropertyChanged("IsValid");
                }
            }
        }

        #region Reset

        public override void Reset() {
            Expression = null;
            TableColumnName = null;
            ResetChilds();
        }

        #endregion

        /// <summary>
        /// Vorgängerspalte wurde geändert, Tabelle und Datenquelle aktualisieren
        /// </summary>
        private void ParentColumnChanged() {
            // A child's table follows the parent's column. A Ref column of a field-model parent
            // uses that parent's cached referenced table. Another Ref parent with a table id loads
            // the table by that id. A non-Ref column keeps the parent's table. With no column, the
            // table and data source are cleared.
            if (Parent.TableColumn != null && Parent.TableColumn.Type == ERPDataType.Ref && Parent is MgmtEditExportFieldModel model) {
                Table = model.ReferencedTable;
                DataInfo = model.ReferencedDataInfo;
            }
            else if (Parent.TableColumn != null && Parent.TableColumn.Type == ERPDataType.Ref && Parent.TableColumn.ReferencedTableId.HasValue) {
                Table = GetTable(Parent.TableColumn.ReferencedTableId.Value);
                DataInfo = ERPDataInfo.CreateFromTable(Table, true, null);
            }
            else if (Parent.TableColumn != null) {
                Table = Parent.Table;
                DataInfo = Parent.DataInfo;
            }
            else {
                Table = null;
                DataInfo = null;
            }
        }

        private MgmtTableWrapperBase ReferencedTable {
            get;
            set;
        }

        private ERPDataInfo ReferencedDataInfo {
            get;
            set;
        }

        public override bool HasChanged {
            get {
                // Comparisons use string equality, so a value changed from null to an empty string
                // counts as changed.
                if (IsDynamicField && FieldName != Field.Name) {
                    return true;
                }

                if (Expression != Field.Expression) {
                    return true;
                }
                if (TableColumnName != Field.TableColumnName) {
                    return true;
                }

                return base.HasChanged;
            }
        }


        public override bool IsReadOnly {
            get {
                IMgmtExportModel parent = Parent;
                while (parent is MgmtEditExportBaseModel parentExport) {

                    parent = parentExport.Parent;
                }

                return parent.IsReadOnly;
            }
        }

        public override bool BoldText {
            get => false;
        }

        public override MgmtFieldWrapperBase TableColumn {
            get => GetValue<MgmtFieldWrapperBase>();
            set {
                // All follow-up work runs only when the value actually changed and ChildModels is
                // not null. Otherwise just the value is stored, with no link update and no child
                // notification.
                if (SetValue(value)) {
                    if (ChildModels != null) {
                        // The referenced table is cached here so that children can take it in
                        // ParentColumnChanged without loading it again.
                        if (value != null && value.Type == ERPDataType.Ref && value.ReferencedTableId.HasValue) {
                            ReferencedTable = GetTable(value.ReferencedTableId.Value);
                            ReferencedDataInfo = ERPDataInfo.CreateFromTable(ReferencedTable, true, null);
                        }
                        else {
                            ReferencedTable = null;
                            ReferencedDataInfo = null;
                        }

                        // Feldbeziehung einfügen
                        if (IsDynamicField) {
                            UpdateTableLink();
                        }

                        // Each child is treated as a field model when it is notified of the new
                        // column.
                        foreach (var child in ChildModels) {
                            (child as MgmtEditExportFieldModel).ParentColumnChanged();
                        }
                    }
                }

            }
        }
        /// <summary>
        /// Liefert Export-Konfiguration des ersten Elements das nicht MgmtEditExportBaseModel ist
        /// </summary>
        private MgmtEditExportConfigModel CfgModel {
            get {
                if (m_cfgModel == null) {
                    MgmtEditExportBaseModel test = this;
                    // Climbs to the topmost export model and takes its parent when that parent is
                    // a configuration model. If none is found, the result stays null and the
                    // search repeats on the next access.
                    while(test.Parent is MgmtEditExportBaseModel parent) {
                        test = parent;
                    }
                    if(test.Parent is MgmtEditExportConfigModel cfgModel) { 
                        m_cfgModel = cfgModel;
                    }
                }

                return m_cfgModel;
            }
        }

        /// <summary>
        /// Verknüpft das aktuelle Modell mit der spezifizierten Tabelle anhand der aktuellen Spalten-Auswahl
        /// </summary>
        private void UpdateTableLink() {
            // Links only for non-system column items of SubTable or Ref type. When nothing is
            // linked yet, it gets or adds a table. When the linked table's UniqueId differs, it
            // unlinks, prunes unlinked tables and links the new one. The same table is left alone,
            // and any other column removes the link.
            if (TreeItem is ERPTableColumnTreeItem colItem && !colItem.IsSystemGroup && ( colItem.Type == ERPDataType.SubTable || colItem.Type == ERPDataType.Ref)) {
                if (m_linkedTable == null) {
                    var newTable = CfgModel?.GetOrAddTable(colItem.Column?.ReferencedTable, RootPath, FieldName);
                    if (newTable != null) {
                        Link(newTable);
                    }
                }
                else if(!string.Equals(m_linkedTable.Table.UniqueId, colItem.Column?.ReferencedTable.UniqueId)){
                    Unlink();
                    // unverküpfte Tabellen entfernen
                    CfgModel?.RemoveUnlinkedTables();
                    var newTable = CfgModel?.GetOrAddTable(colItem.Column?.ReferencedTable, RootPath, FieldName);
                    if (newTable != null) {
                        Link(newTable);
                    }
                }
            }
            else {
                if (m_linkedTable != null) {
                    Unlink();
                    // nicht verknüpfte Tabellen entfernen
                    CfgModel?.RemoveUnlinkedTables();
                }

            }
        }

        /// <summary>
        /// verknüpft sich mit der spezifizierten Tabelle
        /// </summary>
        /// <param name="table"></param>
        public void Link(MgmtEditExportTableModel table) {
            if (table == null) {
                return;
            }
            // An existing link is not released here. UpdateTableLink calls this only when nothing
            // is linked or right after Unlink.
            m_linkedTable = table;
            m_linkedTable.LinkField(this);
        }


        /// <summary>
        /// entfernt die bereits bestehende Verknüpfung zur verknüpften Tabelle
        /// </summary>
        /// <returns></returns>
        public MgmtEditExportTableModel Unlink() {
            if (m_linkedTable == null) {
                return null;
            }
            // Returns the previously linked table so callers can reuse it, or null when none was
            // linked.
            var result = m_linkedTable;
            m_linkedTable.UnlinkField(this);
            m_linkedTable = null;
            return result;
        }

        public override string RootPath {
            // Children and table links use this field's selected column name as their root path.
            get => TableColumnName;
        }
    }

}
