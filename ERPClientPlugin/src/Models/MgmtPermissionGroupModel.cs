/*
 * Edits one permission group. It copies the group's display name, description, first rule,
 * entities and optional column selection into observable properties, then builds a new group from
 * them on save. Update loads that state and attaches weak collection-change handlers, so the
 * summary strings and warning flags refresh as lists change. HasChanges compares the edited state
 * with the loaded Group, and ToGroup clones that Group and writes the edits into the clone. The
 * ColumnWrapper items share the SelectedColumns list, so ticking a wrapper edits that list
 * directly.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.API.Credentials;
using MelnoTec.DMS.ClientPlugin.ERP.Configuration;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI.Models;
using MelnoTec.SME.GUI.Views;
using DevExpress.Data.Filtering;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;


namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
  internal class MgmtPermissionGroupModel : ViewModelBase
  {
    /// <summary>
    /// The entry of the OR category that the permission group's entity list shows first.
    /// </summary>
    public const string OR_STRING_DETAIL = "*OR*";

    /// <summary>
    /// Cached result of DataInfo. Update clears it so it is rebuilt for the new table.
    /// </summary>
    private ERPDataInfo m_dataInfo;

    /// <summary>
    /// Parent must be set before Update runs, because Update reads Parent.ElementCache to resolve
    /// the table.
    /// </summary>
    public MgmtPermissionGroupModel(MgmtPermissionGroupsModel parent, MgmtPermissionGroup group)
    {
      this.Parent = parent;
      this.SelectedEntities = new ObservableCollection<ERPCredObject>();
      this.AddEntityCommand = new DelegateCommand(new Action(this.PerformAddEntity), new Func<bool>(this.CanPerformAddEntity), new bool?());
      this.RemoveEntityCommand = new DelegateCommand(new Action(this.PerformRemoveEntity), new Func<bool>(this.CanPerformRemoveEntity), new bool?());
      this.Update(group);
    }

    public CustomFunctionCollection CustomFunctions => this.Parent.ElementCache.Addon.CustomFunctions;

    /// <summary>
    /// Reloads every edited value from the given group and can be called again to reset the model.
    /// The group needs at least one rule, because First throws on an empty Rules array. A group
    /// with TableColumns also needs a TableId, because Table is dereferenced when columns are
    /// mapped.
    /// </summary>
    public void Update(MgmtPermissionGroup group)
    {
      this.m_dataInfo = null;
      this.Group = group;
      this.DisplayName = group.DisplayName;
      this.Description = group.Description;
      // Handlers on the old collections are detached before the collections are replaced, so the
      // old lists stop raising summary notifications on this model.
      if (this.Columns != null)
        WeakEventManager<ObservableCollection<MgmtTableColumn>, NotifyCollectionChangedEventArgs>.RemoveHandler(this.SelectedColumns, "CollectionChanged", new EventHandler<NotifyCollectionChangedEventArgs>(this.ColumnsCollectionChanged));
      if (this.Entities != null)
        WeakEventManager<ObservableCollection<ERPCredObject>, NotifyCollectionChangedEventArgs>.RemoveHandler(this.Entities, "CollectionChanged", new EventHandler<NotifyCollectionChangedEventArgs>(this.EntitiesCollectionChanged));
      if (group.TableId.HasValue)
      {
        // First throws if the cache holds no table for the id.
        this.Table = this.Parent.ElementCache.GetTables(group.TableId.Value).First<MgmtTable>();
      }
      else
      {
        this.Table = null;
      }
      if (group.TableColumns != null)
      {
        // Maps stored column ids to column objects and silently drops ids the table no longer has.
        // For example, stored ids [3, 7] on a table holding only column 3 give a one-item
        // selection.
        this.SelectedColumns = new ObservableCollection<MgmtTableColumn>(group.TableColumns.Select<int, MgmtTableColumn>(c => this.Table.TableColumns.FirstOrDefault<MgmtTableColumn>(tc => tc.Id == c)).Where<MgmtTableColumn>(tc => tc != null));
        // Only non-system columns are offered. Every wrapper gets the same SelectedColumns
        // instance, so ticking a wrapper edits that list.
        this.Columns = new ObservableCollection<MgmtPermissionGroupModel.ColumnWrapper>(this.Table.TableColumns.Where<MgmtTableColumn>(a => !a.IsSystemField).Select<MgmtTableColumn, MgmtPermissionGroupModel.ColumnWrapper>(c => new MgmtPermissionGroupModel.ColumnWrapper(this.Parent.ElementCache, c, this.SelectedColumns)));
        WeakEventManager<ObservableCollection<MgmtTableColumn>, NotifyCollectionChangedEventArgs>.AddHandler(this.SelectedColumns, "CollectionChanged", new EventHandler<NotifyCollectionChangedEventArgs>(this.ColumnsCollectionChanged));
        // Groups with a column list choose from column-level permissions; the others choose from
        // table-level permissions.
        this.AvailablePermissions = ApplicationPermissionGroupModel.ColumnPermissions;
        this.HasColumnSelection = true;
      }
      else
      {
        this.Columns = null;
        this.SelectedColumns = null;
        this.AvailablePermissions = ApplicationPermissionGroupModel.TablePermissions;
        this.HasColumnSelection = false;
      }
      this.Entities = new ObservableCollection<ERPCredObject>(group.Objects);
      WeakEventManager<ObservableCollection<ERPCredObject>, NotifyCollectionChangedEventArgs>.AddHandler(this.Entities, "CollectionChanged", new EventHandler<NotifyCollectionChangedEventArgs>(this.EntitiesCollectionChanged));
      // Picks the permission named by the first rule. If no available permission has that name,
      // the first available one is used instead of leaving the choice empty.
      this.Permission = this.AvailablePermissions.FirstOrDefault<ApplicationPermissionGroupModel.PermissionInfo>(p => p.Name == group.Rules.First<MgmtPermissionRule>().Permission) ?? this.AvailablePermissions.First<ApplicationPermissionGroupModel.PermissionInfo>();
      this.Deny = group.Rules.First<MgmtPermissionRule>().Deny;
      // The stored condition is loaded only when the chosen permission supports one.
      this.Condition = this.Permission.HasCondition ? group.Rules.First<MgmtPermissionRule>().Condition : (string) null;
      this.RaisePropertiesChanged();
    }

    public bool ForVirtualGroups => true;

    public bool IsReadOnly => !this.Parent.IsEditable;

    /// <summary>
    /// A group needs at least one entity. A column-level group also needs at least one selected
    /// column; table-level groups, whose SelectedColumns is null, pass that check.
    /// </summary>
    public bool CanSave
    {
      get
      {
        return (this.SelectedColumns == null || this.SelectedColumns.Count != 0) && this.Entities.Count != 0;
      }
    }

    public bool HasChanges
    {
      get
      {
        // New groups always count as changed.
        if (this.Group.State == MgmtChangeState.New)
          return true;
        // Entity sets are compared by sorted ids joined with "|", so order does not matter. For
        // example, edited [b, a] and stored [a, b] both give "a|b" and count as unchanged.
        if (this.Permission?.Name != this.Group.Rules.First<MgmtPermissionRule>().Permission || this.DisplayName != this.Group.DisplayName || this.Description != this.Group.Description || this.Deny != this.Group.Rules.First<MgmtPermissionRule>().Deny || this.Condition != this.Group.Rules.First<MgmtPermissionRule>().Condition || this.Entities.Count != this.Group.Objects.Length || string.Join("|", this.Entities.OrderBy<ERPCredObject, string>(a => a.Id).Select<ERPCredObject, string>(a => a.Id)) != string.Join("|", this.Group.Objects.OrderBy<ERPCredObject, string>(a => a.Id).Select<ERPCredObject, string>(a => a.Id)))
          return true;
        if (this.SelectedColumns != null)
        {
          int count1 = this.SelectedColumns.Count;
          // If the stored group has no TableColumns, this is null and HasValue is false, so any
          // edited selection counts as a change. For example, 2 selected columns against a null
          // array returns true.
          int? tableColumns2 = this.Group.TableColumns?.Length;
          int valueOrDefault = tableColumns2.GetValueOrDefault();
          if (!(count1 == valueOrDefault & tableColumns2.HasValue))
            return true;
          if (string.Join<int>("|", this.SelectedColumns.OrderBy<MgmtTableColumn, int>(a => a.Id).Select<MgmtTableColumn, int>(a => a.Id)) != string.Join<int>("|", this.Group.TableColumns.OrderBy<int, int>(a => a)))
            return true;
        }
        return false;
      }
    }

    public MgmtPermissionGroup ToGroup()
    {
      // New groups get a technical name built from the display name, with "Unknown" used when it
      // is blank. The names of the sibling groups are passed so the result can avoid clashing with
      // them.
      if (this.Group.State == MgmtChangeState.New)
        this.Group.Name = this.Group.Name = DBNameHelper.ConvertName(string.IsNullOrWhiteSpace(this.DisplayName) ? "Unknown" : this.DisplayName, this.Parent.Groups.Collection.Where<MgmtPermissionGroupModel>(g => g != this && !string.IsNullOrEmpty(g.Group.Name)).Select<MgmtPermissionGroupModel, string>(g => g.Group.Name).ToArray<string>());
      // The edits go into a clone, so Group stays untouched as the baseline for HasChanges.
      MgmtPermissionGroup group = this.Group.Clone(this.Parent.ElementCache.Addon.ERPConnection);
      // Existing groups are marked Changed only when edits differ; New groups keep their New
      // state.
      if (group.State != MgmtChangeState.New && this.HasChanges)
        group.State = MgmtChangeState.Changed;
      group.DisplayName = this.DisplayName;
      group.Description = this.Description;
      group.Objects = this.Entities.ToArray<ERPCredObject>();
      // Table-level groups keep whatever TableColumns the clone carried.
      if (this.SelectedColumns != null)
        group.TableColumns = this.SelectedColumns?.Select<MgmtTableColumn, int>(a => a.Id).ToArray<int>();
      // Any rules the group had are replaced by exactly one rule built from the edited values.
      group.Rules = new MgmtPermissionRule[1]
      {
        new MgmtPermissionRule()
        {
          Deny = this.Deny,
          Condition = this.Condition,
          Permission = this.Permission.Name
        }
      };
      return group;
    }

    public ERPDataInfo DataInfo
    {
      get
      {
        // Built on first access only. It stays null while the group has no table.
        if (this.m_dataInfo == null && this.Table != null)
          this.m_dataInfo = ERPDataInfo.CreateFromTable(new MgmtTableWrapper(this.Table, this.Parent.ElementCache), true, null, true);
        return this.m_dataInfo;
      }
    }

    private void EntitiesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      this.RaisePropertiesChanged("EntitiesString", "WarnEntities");
    }

    private void ColumnsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      this.RaisePropertiesChanged("ColumnsString", "WarnColumns", "AllColumnSelection");
    }

    public MgmtPermissionGroupsModel Parent
    {
      get => this.GetValue<MgmtPermissionGroupsModel>(nameof (Parent));
      set => this.SetValue<MgmtPermissionGroupsModel>(value, nameof (Parent));
    }

    public MgmtPermissionGroup Group
    {
      get => this.GetValue<MgmtPermissionGroup>(nameof (Group));
      set => this.SetValue<MgmtPermissionGroup>(value, nameof (Group));
    }

    public MgmtTable Table
    {
      get => this.GetValue<MgmtTable>(nameof (Table));
      set => this.SetValue<MgmtTable>(value, nameof (Table));
    }

    /// <summary>
    /// Groups without a table show a translated fallback label.
    /// </summary>
    public string TableName => this.Table?.DisplayName ?? tr.@_("Tasks & Information");

    public string ColumnsString
    {
      get
      {
        // Table-level groups show "-". A column-level group with nothing selected shows a
        // translated placeholder; otherwise names are sorted alphabetically.
        if (this.SelectedColumns == null)
          return "-";
        return this.SelectedColumns.Count == 0 ? tr.@_("instanceID") : string.Join(", ", this.SelectedColumns.OrderBy<MgmtTableColumn, string>(a => a.DisplayName).Select<MgmtTableColumn, string>(a => a.DisplayName));
      }
    }

    /// <summary>
    /// True only for a column-level group whose selection is empty. For a table-level group the
    /// null comparison gives false.
    /// </summary>
    public bool WarnColumns => this.SelectedColumns?.Count == 0;

    public bool HasColumnSelection
    {
      get => this.GetValue<bool>(nameof (HasColumnSelection));
      set => this.SetValue<bool>(value, nameof (HasColumnSelection));
    }

    public string DisplayName
    {
      get => this.GetValue<string>(nameof (DisplayName));
      set => this.SetValue<string>(value, nameof (DisplayName));
    }

    public string Description
    {
      get => this.GetValue<string>(nameof (Description));
      set => this.SetValue<string>(value, nameof (Description));
    }

    /// <summary>
    /// Lists "Everyone" first, matched case-insensitively among Windows groups. After it come
    /// virtual groups, then other Windows groups, then Windows users. Entities of any other type do
    /// not appear in the text.
    /// </summary>
    public string EntitiesString
    {
      get
      {
        if (this.Entities.Count == 0)
          return tr.@_("instanceID");
        List<string> stringList = new List<string>();
        if (this.Entities.Any<ERPCredObject>(a => a.Type == CredObjectType.WindowsGroup && string.Equals(a.Name, "Everyone", StringComparison.OrdinalIgnoreCase)))
          stringList.Add(tr.@_("Everyone"));
        stringList.AddRange(this.Entities.Where<ERPCredObject>(a => a.Type == CredObjectType.VirtualGroup).Select<ERPCredObject, string>(a => a.Name));
        stringList.AddRange(this.Entities.Where<ERPCredObject>(a => a.Type == CredObjectType.WindowsGroup && !string.Equals(a.Name, "Everyone", StringComparison.OrdinalIgnoreCase)).Select<ERPCredObject, string>(a => a.Name));
        stringList.AddRange(this.Entities.Where<ERPCredObject>(a => a.Type == CredObjectType.WindowsUser).Select<ERPCredObject, string>(a => a.Name));
        return string.Join(", ", stringList);
      }
    }

    public bool WarnEntities => this.Entities.Count == 0;

    public DelegateCommand AddEntityCommand
    {
      get => this.GetValue<DelegateCommand>(nameof (AddEntityCommand));
      set => this.SetValue<DelegateCommand>(value, nameof (AddEntityCommand));
    }

    public DelegateCommand RemoveEntityCommand
    {
      get => this.GetValue<DelegateCommand>(nameof (RemoveEntityCommand));
      set => this.SetValue<DelegateCommand>(value, nameof (RemoveEntityCommand));
    }

    public ApplicationPermissionGroupModel.PermissionInfo Permission
    {
      get
      {
        return this.GetValue<ApplicationPermissionGroupModel.PermissionInfo>(nameof (Permission));
      }
      set
      {
        // SetValue returns false when the value is unchanged. Otherwise Condition is re-announced,
        // because its getter depends on Permission.
        if (!this.SetValue<ApplicationPermissionGroupModel.PermissionInfo>(value, nameof (Permission)))
          return;
        this.RaisePropertyChanged("Condition");
      }
    }

    public IEnumerable<ApplicationPermissionGroupModel.PermissionInfo> AvailablePermissions
    {
      get
      {
        return this.GetValue<IEnumerable<ApplicationPermissionGroupModel.PermissionInfo>>(nameof (AvailablePermissions));
      }
      set
      {
        this.SetValue<IEnumerable<ApplicationPermissionGroupModel.PermissionInfo>>(value, nameof (AvailablePermissions));
      }
    }

    public bool Deny
    {
      get => this.GetValue<bool>(nameof (Deny));
      set => this.SetValue<bool>(value, nameof (Deny));
    }

    public string Condition
    {
      get
      {
        // The stored text is kept while hidden. It shows again if a permission with a condition is
        // chosen later.
        if (this.Permission?.HasCondition != true)
          return null;
        return this.GetValue<string>(nameof (Condition));
      }
      set => this.SetValue<string>(value, nameof (Condition));
    }

    public ObservableCollection<ERPCredObject> Entities
    {
      get => this.GetValue<ObservableCollection<ERPCredObject>>(nameof (Entities));
      set => this.SetValue<ObservableCollection<ERPCredObject>>(value, nameof (Entities));
    }

    public ObservableCollection<MgmtPermissionGroupModel.ColumnWrapper> Columns
    {
      get
      {
        return this.GetValue<ObservableCollection<MgmtPermissionGroupModel.ColumnWrapper>>(nameof (Columns));
      }
      set
      {
        this.SetValue<ObservableCollection<MgmtPermissionGroupModel.ColumnWrapper>>(value, nameof (Columns));
      }
    }

    public ObservableCollection<MgmtTableColumn> SelectedColumns
    {
      get => this.GetValue<ObservableCollection<MgmtTableColumn>>(nameof (SelectedColumns));
      set => this.SetValue<ObservableCollection<MgmtTableColumn>>(value, nameof (SelectedColumns));
    }

    public ObservableCollection<ERPCredObject> SelectedEntities
    {
      get => this.GetValue<ObservableCollection<ERPCredObject>>(nameof (SelectedEntities));
      set => this.SetValue<ObservableCollection<ERPCredObject>>(value, nameof (SelectedEntities));
    }

    public ConfTableColumn SelectedColumn
    {
      get => this.GetValue<ConfTableColumn>(nameof (SelectedColumn));
      set => this.SetValue<ConfTableColumn>(value, nameof (SelectedColumn));
    }

    /// <summary>
    /// Tri-state for a select-all box: true when all columns are ticked, null when mixed, false
    /// when none are ticked or there is no column list. An empty Columns list gives true.
    /// </summary>
    public bool? AllColumnSelection
    {
      get
      {
        if (this.Columns == null)
          return new bool?(false);
        if (this.Columns.All<MgmtPermissionGroupModel.ColumnWrapper>(a => a.IsSelected))
          return new bool?(true);
        return !this.Columns.All<MgmtPermissionGroupModel.ColumnWrapper>(a => !a.IsSelected) ? new bool?() : new bool?(false);
      }
      set
      {
        // Needs a non-null value and a column list. Each wrapper change adds or removes one item
        // in SelectedColumns, and each raises ColumnsCollectionChanged.
        foreach (MgmtPermissionGroupModel.ColumnWrapper column in this.Columns)
          column.IsSelected = value.Value;
      }
    }

    private void PerformAddEntity()
    {
      // The picker offers only the virtual groups of the parent's application, with
      // multi-selection.
      MgmtApplication app = this.Parent.ElementCache.GetMgmtApplications(this.Parent.Application.Id).First<MgmtApplication>();
      EntityPickerWindow entityPickerWindow = new EntityPickerWindow();
      EntityPickerModel entityPickerModel = new EntityPickerModel()
      {
        CredObjects = app.VirtualGroups.Select<MgmtVirtualGroup, MgmtVirtualGroupCredentialObjectWrapper>(n => new MgmtVirtualGroupCredentialObjectWrapper(app, n)).ToArray<MgmtVirtualGroupCredentialObjectWrapper>(),
        MultiSelection = true
      };
      entityPickerWindow.DataContext = entityPickerModel;
      entityPickerWindow.Owner = ((IHelperService) this.Parent.HelperService)?.CurrentWindow;
      // Shows the picker through the helper service when one exists, otherwise as a modal window.
      // A cancelled dialog or a null result leaves the entities unchanged.
      bool? nullable = this.Parent.HelperService != null ? this.Parent.HelperService.HostDialog(entityPickerWindow) : entityPickerWindow.ShowDialog();
      if (!nullable.GetValueOrDefault())
        return;
      // The selection becomes exactly the picked objects. Entities already present are matched by
      // id and reused, so none are added twice.
      this.SelectedEntities.Clear();
      foreach (ICredentialObject credentialObject in entityPickerModel.SelectedObjects)
      {
        ERPCredObject erpCredObject = this.Entities.FirstOrDefault<ERPCredObject>(s => s.Id == credentialObject.Id);
        if (erpCredObject == null)
        {
          // Assumes every picked object derives from CredentialObjectWrapperBase.
          erpCredObject = (credentialObject as CredentialObjectWrapperBase).GetObject();
          this.Entities.Add(erpCredObject);
        }
        this.SelectedEntities.Add(erpCredObject);
      }
    }

    private bool CanPerformAddEntity() => this.Parent.IsEditable;

    private void PerformRemoveEntity()
    {
      // Remembers where the first selected entity sat, so a neighbour can be selected after
      // removal. The command's guard ensures the selection is not empty here.
      int index = this.Entities.IndexOf(this.SelectedEntities.First<ERPCredObject>());
      foreach (ERPCredObject selectedEntity in this.SelectedEntities.ToArray<ERPCredObject>())
        this.Entities.Remove(selectedEntity);
      // Clamps the remembered index to the last remaining entity. For example, with [a, b, c] and
      // c selected, index 2 becomes 1 after removal, so b is selected. If every entity was
      // removed, the index becomes -1 and nothing is selected.
      for (; index >= this.Entities.Count; --index)
      {
      }
      if (index < 0)
        return;
      this.SelectedEntities.Add(this.Entities[index]);
    }

    private bool CanPerformRemoveEntity()
    {
      return this.SelectedEntities.Count > 0 && this.Parent.IsEditable;
    }

    /// <summary>
    /// One checkbox row per table column. Its selected state lives entirely in the shared selection
    /// list rather than in a field of its own.
    /// </summary>
    public class ColumnWrapper : ViewModelBase
    {
      private IList<MgmtTableColumn> m_selection;

      public ColumnWrapper(MgmtCache cache, MgmtTableColumn column, IList<MgmtTableColumn> selection)
      {
        this.m_selection = selection;
        this.Column = column;
        this.TypeDisplayName = TypeHelpers.GetDisplayName(this.Column.Type);
        // Reference name and icon are set only for Guid and Object columns and stay null for all
        // other types.
        if (column.Type != ERPDataType.Guid && column.Type != ERPDataType.Object)
          return;
        this.ReferenceDisplayName = column.ReferencedTableDisplayName;
        // The icon depends on whether the column has a ReferencedInterfaceId value.
        this.ReferenceIconName = column.ReferencedInterfaceId.HasValue ? "Table_16.png" : "Table_InterfaceView_16.png";
      }

      public string TypeDisplayName { get; }

      public string ReferenceDisplayName { get; }

      public string ReferenceIconName { get; }

      public MgmtTableColumn Column { get; }

      public bool IsSelected
      {
        get
        {
          // Membership is tested by column id rather than by reference, since the selection may
          // hold other instances of the same column.
          return this.m_selection.Any<MgmtTableColumn>(s => s.Id == this.Column.Id);
        }
        set
        {
          // Returning early when the state is unchanged prevents duplicate adds and removals of
          // missing items.
          if (value == this.IsSelected)
            return;
          if (value)
          {
            this.m_selection.Add(this.Column);
            this.RaisePropertyChanged("IsSelected");
          }
          else
          {
            // Removes the entry with the matching id, which may be a different instance from
            // Column.
            this.m_selection.Remove(this.m_selection.First<MgmtTableColumn>(c => c.Id == this.Column.Id));
            this.RaisePropertyChanged("IsSelected");
          }
        }
      }
    }
  }
}
