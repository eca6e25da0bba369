/*
 * View model for editing one permission group of an ERP application. It keeps editable copies of
 * the group's name, description, enabled flag, member entities, first rule (permission, deny,
 * condition) and, for column groups, the selected columns. Update loads a ConfPermissionGroup into
 * these properties, HasChanges compares them back against the stored Group, and ToGroup writes
 * them onto a clone. ColumnWrapper instances share the SelectedColumns collection, so ticking a
 * wrapper edits the selection directly. Collection-change handlers then refresh the summary
 * strings and warning flags.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI.Views;
using DevExpress.Data.Filtering;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP.Configuration
{
    internal class ApplicationPermissionGroupModel : ViewModelBase
    {
        /// <summary>
        /// One choosable permission; HasCondition decides whether a condition expression is kept
        /// for it, since the Condition getter returns null when it is false.
        /// </summary>
        public class PermissionInfo
        {
            public PermissionInfo(string name, string diplayName, bool hasCondition)
            {
                Name = name;
                DisplayName = diplayName;
                HasCondition = hasCondition;
            }

            public string Name { get; }
            public string DisplayName { get; }
            public bool HasCondition { get; }
        }

        public class ColumnWrapper : ViewModelBase
        {
            /// <summary>
            /// The same collection instance is passed to every wrapper of a group (the parent's
            /// SelectedColumns), so changes made here are seen by all wrappers and by the parent.
            /// </summary>
            private IList<ConfTableColumn> m_selection;

            public ColumnWrapper(ConfCache cache, ConfTableColumn column, IList<ConfTableColumn> selection)
            {
                var columnLocal = column;

                m_selection = selection;
                Column = columnLocal;
                TypeDisplayName = TypeHelpers.GetDisplayName(Column.Type);
                // Reference name and icon are resolved only for object and object-reference
                // columns; if no table in any cached application has the referenced Id, both stay
                // null.
                if (columnLocal.Type == ERPDataType.Object || columnLocal.Type == ERPDataType.ObjectReference)
                {
                    var foundTable = cache.Applications.SelectMany(a => a.Tables).FirstOrDefault(a => a.Id == columnLocal.ReferencedTable);
                    if (foundTable != null)
                    {
                        ReferenceDisplayName = foundTable.DisplayName;
                        ReferenceIconName = (foundTable.IsInterface ? "Edit_Templates_16x16.png" : "Entity_16x16.png");
                    }
                }
            }

            public string TypeDisplayName { get; }
            public string ReferenceDisplayName { get; }
            public string ReferenceIconName { get; }

            public ConfTableColumn Column { get; }

            public bool IsSelected
            {
                // Matches by Id rather than by reference, because selected columns come from
                // group.TableColumns while wrappers are built from group.Table's columns, which
                // may be different instances.
                get => m_selection.Any(s => s.Id == Column.Id);
                set
                {
                    // The guard keeps the shared list free of duplicates and avoids removing a
                    // column that is not there.
                    if (value != IsSelected)
                    {
                        if (value)
                        {
                            // Adding to the shared ObservableCollection also raises its
                            // CollectionChanged, which the parent model listens to for its summary
                            // properties.
                            m_selection.Add(Column);
                            RaisePropertyChanged(nameof(IsSelected));
                        }
                        else
                        {
                            // Removes the stored instance found by Id, since it may not be the
                            // same object as Column.
                            m_selection.Remove(m_selection.First(c => c.Id == Column.Id));
                            RaisePropertyChanged(nameof(IsSelected));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parent must be set before Update runs, because Update builds ColumnWrappers from
        /// Parent.Cache.
        /// </summary>
        public ApplicationPermissionGroupModel(ApplicationPermissionsModel parent, ConfPermissionGroup group)
        {
            Parent = parent;
            SelectedEntities = new ObservableCollection<ERPCredObject>();
            AddEntityCommand = new DelegateCommand(PerformAddEntity, CanPerformAddEntity);
            RemoveEntityCommand = new DelegateCommand(PerformRemoveEntity, CanPerformRemoveEntity);
            Update(group);
        }

        /// <summary>
        /// Permissions offered for groups without a column list; Read, Create, Modify and Delete
        /// accept a condition.
        /// </summary>
        public static readonly PermissionInfo[] TablePermissions = new[]
        {
                new PermissionInfo("Read", tr._("Read entities"), true),
                new PermissionInfo("Write", tr._("Write entities"), false),
                new PermissionInfo("Create", tr._("Create entities"), true),
                new PermissionInfo("Modify", tr._("Modify entities"), true),
                new PermissionInfo("Delete", tr._("Delete entities"), true),
                new PermissionInfo("Link", tr._("Create and delete linkes"), false),
                new PermissionInfo("Execute", tr._("Execute stored procedures"), false)
        };
        /// <summary>
        /// Permissions offered for column groups; only Write accepts a condition.
        /// </summary>
        public static readonly PermissionInfo[] ColumnPermissions = new[]
        {
                new PermissionInfo("Read", tr._("Read column"), false),
                new PermissionInfo("Write", tr._("Write column"), true)
        };

        public CustomFunctionCollection CustomFunctions => Parent.Cache.Addon.CustomFunctions;


        /// <summary>
        /// Reloads all editable state from a group; clearing m_dataInfo makes DataInfo rebuild for
        /// the new group's table on next access.
        /// </summary>
        public void Update(ConfPermissionGroup group)
        {
            m_dataInfo = null;
            Group = group;
            DisplayName = group.DisplayName;
            Description = group.Description;
            Enabled = !group.Disabled;
            // Handlers on the previous collections are detached before they are replaced, so old
            // collections stop triggering refreshes on this model.
            if (Columns != null)
                WeakEventManager<ObservableCollection<ConfTableColumn>, NotifyCollectionChangedEventArgs>.RemoveHandler(SelectedColumns, "CollectionChanged", ColumnsCollectionChanged);
            if (Entities != null)
                WeakEventManager<ObservableCollection<ERPCredObject>, NotifyCollectionChangedEventArgs>.RemoveHandler(Entities, "CollectionChanged", EntitiesCollectionChanged);
            // A non-null TableColumns marks a column group; system columns are excluded both from
            // the selection and from the offered list.
            if (group.TableColumns != null)
            {
                SelectedColumns =
                    new ObservableCollection<ConfTableColumn>(group.TableColumns.Where(a => !a.IsSystemColumn));
                // One wrapper per non-system column of the group's table, all bound to the
                // SelectedColumns collection created just above.
                Columns = new ObservableCollection<ColumnWrapper>(
                                  group.Table.TableColumns.Where(a => !a.IsSystemColumn)
                                  .Select(a => new ColumnWrapper(Parent.Cache, a, SelectedColumns)));
                WeakEventManager<ObservableCollection<ConfTableColumn>, NotifyCollectionChangedEventArgs>.AddHandler(SelectedColumns, "CollectionChanged", ColumnsCollectionChanged);
                AvailablePermissions = ColumnPermissions;
                HasColumnSelection = true;
            }
            else
            {
                Columns = null;
                SelectedColumns = null;
                AvailablePermissions = TablePermissions;
                HasColumnSelection = false;
            }

            Entities = new ObservableCollection<ERPCredObject>(group.Objects);

            WeakEventManager<ObservableCollection<ERPCredObject>, NotifyCollectionChangedEventArgs>.AddHandler(Entities, "CollectionChanged", EntitiesCollectionChanged);

            // Only the first rule is used, so Rules must hold at least one entry. An unknown
            // permission name falls back to the first available one; for example, a stored "Link"
            // on a column group becomes "Read".
            Permission = AvailablePermissions.FirstOrDefault(a => a.Name == group.Rules.First().Permission) ?? AvailablePermissions.First();
            Deny = group.Rules.First().Deny;
            // A stored condition is dropped when the chosen permission does not accept one.
            Condition = Permission.HasCondition ? group.Rules.First().Condition : null;

            // Raised after every value is replaced so bindings re-read the whole model at once.
            RaisePropertiesChanged();
        }
        public bool ForVirtualGroups => Group.ManagementGroup;
        /// <summary>
        /// Management groups are never editable here, regardless of the parent's editability.
        /// </summary>
        public bool IsReadOnly => Group.ManagementGroup || !Parent.IsEditable;
        public bool Enabled
        {
            get => GetValue<bool>(nameof(Enabled));
            set => SetValue(value, nameof(Enabled));
        }

        /// <summary>
        /// Table groups have a null SelectedColumns, so the first check only blocks column groups
        /// with nothing ticked; every group needs at least one entity.
        /// </summary>
        public bool CanSave
        {
            get
            {
                if (SelectedColumns?.Count == 0)
                    return false;
                if (Entities.Count == 0)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// New groups always count as changed. Otherwise each editable value is compared against
        /// the stored group and the first difference returns true.
        /// </summary>
        public bool HasChanges
        {
            get
            {
                if (Group.State == ConfChangeState.New)
                    return true;

                if (Permission?.Name != Group.Rules.First().Permission)
                    return true;
                if (!string.Equals(DisplayName, Group.DisplayName))
                    return true;
                if (!string.Equals(Description, Group.Description))
                    return true;

                var deny = Deny;
                if (deny != Group.Rules.First().Deny)
                    return true;
                var condition = Condition;
                // String != compares values in C#, so an equal condition text in a different
                // instance is not a change.
                if (condition != Group.Rules.First().Condition)
                    return true;

                if (Entities.Count != Group.Objects.Length)
                    return true;

                if (Enabled != !Group.Disabled)
                    return true;

                // Entity sets are compared as sorted Ids joined with "|", so order does not
                // matter: Ids 3,1 and 1,3 both give "1|3".
                if (string.Join("|", Entities.OrderBy(a => a.Id).Select(a => a.Id)) != string.Join("|", Group.Objects.OrderBy(a => a.Id).Select(a => a.Id)))
                    return true;

                if (SelectedColumns != null) // If this is a column group, check the selected columns
                {
                    // If the stored group has no column list, the right side is null and never
                    // equals the count, so a change is reported.
                    if (SelectedColumns.Count != Group.TableColumns?.Length)
                        return true;

                    if (string.Join("|", SelectedColumns.OrderBy(a => a.Id).Select(a => a.Id)) != 
                        string.Join("|", Group.TableColumns.OrderBy(a => a.Id).Select(a => a.Id)))
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Builds the group to save as a clone; apart from Name for new groups, the stored Group
        /// itself is left unchanged.
        /// </summary>
        public ConfPermissionGroup ToGroup()
        {
            if (Group.State == ConfChangeState.New)
            {
                // New groups get a unique internal name derived from the display name, or from
                // "NewGroup" when it is blank. Names of the other groups in the parent are passed
                // in so ConvertName can avoid them, skipping this group and empty names.
                var displayName = "NewGroup";
                if (!string.IsNullOrWhiteSpace(DisplayName))
                    displayName = DisplayName;
                Group.Name = Group.Name = DBNameHelper.ConvertName(displayName, Parent.Groups.Collection.Where(g => g != this && !string.IsNullOrEmpty(g.Group.Name)).Select(g => g.Group.Name).ToArray());
            }
            var result = Group.Clone(Parent.Cache.Addon.ERPConnection);
            // Only existing groups are marked Modified, and only when HasChanges finds a
            // difference; new groups keep their New state.
            if (result.State != ConfChangeState.New && HasChanges)
                result.State = ConfChangeState.Modified;
            // Written even for read-only groups, so the enabled switch also applies to management
            // groups.
            result.Disabled = !Enabled;
            // For read-only groups the clone keeps the stored name, description, members, columns
            // and rules.
            if (!IsReadOnly)
            {
                result.DisplayName = DisplayName;
                result.Description = Description;
                result.Objects = Entities.ToArray();
                if (SelectedColumns != null)
                    result.TableColumns = SelectedColumns?.ToArray();
                // Rules are replaced by a single rule built from the edited values, so rules after
                // the first in the stored group are not carried over.
                result.Rules = new[]
                {
                    new ConfPermissionRule
                    {
                        Deny = Deny,
                        Condition = Condition,
                        Permission = Permission.Name
                    }
                };
            }
            return result;
        }

        private ERPDataInfo m_dataInfo;
        /// <summary>
        /// Built lazily on first access and cached until the next Update; stays null for groups
        /// without a table.
        /// </summary>
        public ERPDataInfo DataInfo
        {
            get
            {
                if (m_dataInfo == null && Group.Table != null)
                {
                    m_dataInfo = ERPDataInfo.CreateFromConfigTable(Parent.Cache, Group.Table);
                }

                return m_dataInfo;
            }
        }
        /// <summary>
        /// Refreshes the properties derived from Entities whenever members are added or removed.
        /// </summary>
        private void EntitiesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertiesChanged(nameof(EntitiesString), nameof(WarnEntities));
        }

        /// <summary>
        /// Refreshes the column summary, warning flag and tri-state checkbox whenever the shared
        /// column selection changes.
        /// </summary>
        private void ColumnsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertiesChanged(nameof(ColumnsString), nameof(WarnColumns), nameof(AllColumnSelection));
        }

        public ApplicationPermissionsModel Parent
        {
            get => GetValue<ApplicationPermissionsModel>(nameof(Parent));
            set => SetValue(value, nameof(Parent));
        }

        public ConfPermissionGroup Group
        {
            get => GetValue<ConfPermissionGroup>(nameof(Group));
            set => SetValue(value, nameof(Group));
        }

        /// <summary>
        /// Groups without a table apply to all tables and show the "&lt;all&gt;" label.
        /// </summary>
        public string TableName => Group.Table?.DisplayName ?? tr._("<all>");

        /// <summary>
        /// Returns "-" for table groups, a placeholder when nothing is selected, otherwise display
        /// names sorted alphabetically.
        /// </summary>
        public string ColumnsString
        {
            get
            {
                if (SelectedColumns == null)
                    return "-";
                if (SelectedColumns.Count == 0)
                    return tr._("<no column selected>");
                return string.Join(", ", SelectedColumns.OrderBy(a => a.DisplayName).Select(a => a.DisplayName));
            }
        }

        public bool WarnColumns => SelectedColumns?.Count == 0;
        public bool HasColumnSelection
        {
            get => GetValue<bool>(nameof(HasColumnSelection));
            set => SetValue(value, nameof(HasColumnSelection));
        }
        public string DisplayName
        {
            get => GetValue<string>(nameof(DisplayName));
            set => SetValue(value, nameof(DisplayName));
        }

        public string Description
        {
            get => GetValue<string>(nameof(Description));
            set => SetValue(value, nameof(Description));
        }

        /// <summary>
        /// Lists "Everyone" first, then functions, then other index entries, then users; entities
        /// of any other type are not shown. With no entities, it returns the placeholder text.
        /// </summary>
        public string EntitiesString
        {
            get
            {
                if (Entities.Count == 0)
                    return tr._("<no column selected>");
                var list = new List<string>();
                if (Entities.Any(a => a.Type == CredObjectType.Index && string.Equals(a.Name, "EVERYONE", StringComparison.OrdinalIgnoreCase)))
                    list.Add(tr._("Everyone"));
                list.AddRange(Entities.Where(a => a.Type == CredObjectType.Function).Select(a => a.Name));
                list.AddRange(Entities.Where(a => a.Type == CredObjectType.Index && !string.Equals(a.Name, "EVERYONE", StringComparison.OrdinalIgnoreCase)).Select(a => a.Name));
                list.AddRange(Entities.Where(a => a.Type == CredObjectType.User).Select(a => a.Name));
                return string.Join(", ", list);
            }
        }

        public bool WarnEntities => Entities.Count == 0;

        public DelegateCommand AddEntityCommand
        {
            get => GetValue<DelegateCommand>(nameof(AddEntityCommand));
            set => SetValue(value, nameof(AddEntityCommand));
        }

        public DelegateCommand RemoveEntityCommand
        {
            get => GetValue<DelegateCommand>(nameof(RemoveEntityCommand));
            set => SetValue(value, nameof(RemoveEntityCommand));
        }

        /// <summary>
        /// Condition's getter depends on Permission.HasCondition, so a real permission change also
        /// notifies Condition.
        /// </summary>
        public PermissionInfo Permission
        {
            get => GetValue<PermissionInfo>(nameof(Permission));
            set
            {
                if (SetValue(value, nameof(Permission)))
                {
                    RaisePropertyChanged(nameof(Condition));
                }
            }
        }

        public IEnumerable<PermissionInfo> AvailablePermissions
        {
            get => GetValue<IEnumerable<PermissionInfo>>(nameof(AvailablePermissions));
            set => SetValue(value, nameof(AvailablePermissions));
        }

        public bool Deny
        {
            get => GetValue<bool>(nameof(Deny));
            set => SetValue(value, nameof(Deny));
        }

        public string Condition
        {
            // The stored value is kept while hidden, so switching back to a conditional permission
            // shows the earlier condition again.
            get => Permission?.HasCondition == true ? GetValue<string>(nameof(Condition)) : null;
            set => SetValue(value, nameof(Condition));
        }

        public ObservableCollection<ERPCredObject> Entities
        {
            get => GetValue<ObservableCollection<ERPCredObject>>(nameof(Entities));
            set => SetValue(value, nameof(Entities));
        }

        public ObservableCollection<ColumnWrapper> Columns
        {
            get => GetValue<ObservableCollection<ColumnWrapper>>(nameof(Columns));
            set => SetValue(value, nameof(Columns));
        }


        public ObservableCollection<ConfTableColumn> SelectedColumns
        {
            get => GetValue<ObservableCollection<ConfTableColumn>>(nameof(SelectedColumns));
            set => SetValue(value, nameof(SelectedColumns));
        }

        public ObservableCollection<ERPCredObject> SelectedEntities
        {
            get => GetValue<ObservableCollection<ERPCredObject>>(nameof(SelectedEntities));
            set => SetValue(value, nameof(SelectedEntities));
        }

        public ConfTableColumn SelectedColumn
        {
            get => GetValue<ConfTableColumn>(nameof(SelectedColumn));
            set => SetValue(value, nameof(SelectedColumn));
        }

        /// <summary>
        /// Tri-state value for a select-all checkbox: true when every column is ticked, false when
        /// none are or there is no column list, null when mixed. An empty Columns list gives true.
        /// </summary>
        public bool? AllColumnSelection
        {
            get
            {
                if (Columns == null)
                    return false;
                if (Columns.All(a => a.IsSelected))
                    return true;
                if (Columns.All(a => !a.IsSelected))
                    return false;
                return null;
            }
            // Sets each wrapper in turn; every real change raises CollectionChanged on the shared
            // selection, so the refresh handler runs once per changed column.
            set
            {
                foreach (var column in Columns)
                    column.IsSelected = (bool)value;
            }
        }

        /// <summary>
        /// Opens a multi-select picker filtered to this application's group, hosted through
        /// HelperService when available, otherwise as a modal dialog. Picked entities already in
        /// Entities are reused by Id, so none are added twice; new ones are unwrapped and appended.
        /// SelectedEntities ends up holding the picked entries. If an entry cannot be unwrapped,
        /// the method returns at once and the entries added before it stay.
        /// </summary>
        private void PerformAddEntity()
        {
            var wnd = new EntityPickerWindow();
            var pickerModel = new ERP.EntityPickerModelEx(Parent.Cache.Addon, new[] { "Group_" + Parent.Application.Id.ToString() })
            {
                MultiSelection = true
            };
            wnd.DataContext = pickerModel;
            wnd.Owner = Parent.HelperService?.CurrentWindow;
            bool? dialogResult;
            if (Parent.HelperService != null)
                dialogResult = Parent.HelperService.HostDialog(wnd);
            else
                dialogResult = wnd.ShowDialog();
            if (dialogResult == true)
            {
                SelectedEntities.Clear();
                foreach (var entity in pickerModel.SelectedObjects)
                {
                    var oldEntity = Entities.FirstOrDefault(a => a.Id == entity.Id);
                    if (oldEntity == null)
                    {
                        oldEntity = (entity as CredentialObjectWrapperBase)?.GetObject();
                        if (oldEntity == null) // Cannot read the object, quit
                        {
                            return;
                        }
                        Entities.Add(oldEntity);
                    }
                    SelectedEntities.Add(oldEntity);
                }
            }
        }

        /// <summary>
        /// Adding is allowed whenever the parent is editable; it does not check IsReadOnly.
        /// </summary>
        private bool CanPerformAddEntity() => Parent.IsEditable;

        private void PerformRemoveEntity()
        {
            // The position of the first selected entity is kept so that a neighbour can be
            // selected after removal. For example, with A,B,C,D and C,D selected, the index is 2;
            // after removal only 2 remain, so it drops to 1 and B is selected. First needs a
            // non-empty selection, which CanPerformRemoveEntity ensures.
            var index = Entities.IndexOf(SelectedEntities.First());
            foreach (var entity in SelectedEntities.ToArray())
            {
                Entities.Remove(entity);
            }
            SelectedEntities.Clear();
            while (index >= Entities.Count)
                index--;
            if (index >= 0)
                SelectedEntities.Add(Entities[index]);
        }

        /// <summary>
        /// Removing needs both a selection and an editable parent.
        /// </summary>
        private bool CanPerformRemoveEntity() => SelectedEntities.Count > 0 && Parent.IsEditable;
    }
}
