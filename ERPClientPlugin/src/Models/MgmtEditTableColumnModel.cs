/*
 * Wraps one column of a table under edit. It copies the display name, description and the
 * archivable and translateable flags from the wrapped field, adds a permission model for some
 * field types, and builds a type-specific config model on request. HasChanges compares these edits
 * with the column, then checks permission and config-model edits. ToColumn writes everything back
 * onto the field object, and the Archivable and IsTranslateable setters ask the user before
 * certain switches.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.ERP.Connection;
using Newtonsoft.Json;
using MelnoTec.Reporting;
using DevExpress.Mvvm;
using DevExpress.Xpf.RichEdit;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.API.Native;
using DevExpress.Xpf.Core;
using System.Xml.XPath;
using DevExpress.XtraReports.UI;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models;

internal class MgmtEditTableColumnModel : MgmtConfigEditBase<MgmtEditTableModel>
{
    public MgmtEditTableColumnModel(MgmtEditTableModel parent, MgmtFieldWrapperBase column) : base(parent)
    {
        CopyInternalNameCommand = new DelegateCommand(DoCopyInternalName, CanCopyInternalName);
        Column = column;
        // Only table field wrappers of the Dereferenceable, Dependent or SerialNumber types get a
        // permission model; otherwise PermissionConfig stays null, which HasChanges and ToColumn
        // tolerate through their null checks.
        if (Column as MgmtTableFieldWrapper is not null)
        {
            if (Column.Type == ERPDataType.Dereferenceable || Column.Type == ERPDataType.Dependent || Column.Type == ERPDataType.SerialNumber)
            {
                PermissionConfig = new DMSPermissionConfigsModel(this, ((MgmtTableFieldWrapper)Column).GetField(false).DMSPermissions);
            }
        }

        DisplayName = Column.DisplayName;

        Description = Column.Description;

        // SetValue is called directly to bypass the Archivable and IsTranslateable setters, so
        // loading the stored values never shows a prompt.
        SetValue(Column.Archivable, nameof(Archivable));
        SetValue(Column.IsTranslateable, nameof(IsTranslateable));
        Init();
    }

    public MgmtFieldWrapperBase Column
    {
        get => GetValue<MgmtFieldWrapperBase>();
        private set => SetValue(value);
    }

    public bool HasChanges
    {
        get 
        {
            // A new column always counts as changed, whatever its values.
            if (Column.State == MgmtChangeState.New || Column.DisplayName != DisplayName || Archivable != Column.Archivable || IsTranslateable != Column.IsTranslateable || Description != Column.Description)
            { 
                return true;
            }
            if (PermissionConfig?.HasChanges == true)
            {
                return true;
            }
            // The config model's PropertyChanged handler sets this flag, and nothing in this class
            // clears it.
            return ConfigModelChanged;
        }
    }

    protected bool ConfigModelChanged { get; set; }

    public DelegateCommand CopyInternalNameCommand { get; private set; }

    public string DisplayName
    {
        get => GetValue<string>();
        set => SetValue(value);
    }

    public string Description
    {
        get => GetValue<string>();
        set => SetValue(value);
    }

    public string ColumnName
    {
        get => Column.ColumnName;
    }

    public bool IsReadOnly
    {
        get => Column.IsReadOnly;
    }

    /// <summary>
    /// This is read-only once the stored column is archivable, so archiving cannot be switched off
    /// here.
    /// </summary>
    public bool IsArchiveableReadOnly => Column.IsReadOnly || Column.Archivable;

    public ERPDataType Type
    {
        get => Column.Type;
    }

    public ERPDataInfo ReferenceDataInfo
    {
        get
        {
            // When there is no referenced table, the parent's data info is used instead.
            var table = Column.ReferencedTable;
            if (table != null)
            {
                return ERPDataInfo.CreateFromTable(table, true);
            }
            return Parent.GetDataInfo(false);
        }
    }

    public bool Archivable
    {
        get => GetValue<bool>();
        set
        {
            // Only a false-to-true switch prompts, and the default answer is No. If the user
            // declines, SetValue is skipped and the flag stays false.
            if (!Archivable && value)
            {
                if (HelperService.ShowMessage(tr._("@CreateArchiveFieldWarning"), tr._("@PromptQuestion"), MessageButton.YesNo, MessageIcon.Question,
                        MessageResult.No) == MessageResult.Yes)
                {
                    SetValue(value);
                }
            }
            else
            {
                SetValue(value);
            }
        }
    }

    public bool IsTranslateable
    {
        get => GetValue<bool>();
        set
        {
            // Turning the flag off prompts only once per parent, because AskedResetTranslateable
            // is set after the first Yes. A No forces the value back to true.
            if (IsTranslateable && !value &&!Parent.AskedResetTranslateable)
            {
                if (HelperService.ShowMessage(tr._("@ResetStaticTableTranslateableColumns"), tr._("@PromptQuestion"), MessageButton.YesNo, MessageIcon.Question,
                        MessageResult.No) != MessageResult.Yes)
                {
                    value = true;
                }
                else
                {
                    Parent.AskedResetTranslateable = true;
                }
            }
            SetValue(value);
            // This is raised even when the value was reverted to true and SetValue saw no change,
            // so a bound control that the user unchecked is refreshed back.
            RaisePropertyChanged(nameof(IsTranslateable));
        }
    }

    public override bool CheckForNewFields(out ConfigModelBase newConfig)
    {
        newConfig = null;
        // The index is taken before Parent.CheckForNewFields runs. A value of -1 means this model
        // is no longer in Parent.Columns, and the method returns false.
        int index = Parent.Columns.IndexOf(this);
        if (!Parent.CheckForNewFields() || index < 0)
        {
            return false;
        }
        if (string.IsNullOrEmpty(ColumnName))
        {
            // This guards against the column list having become shorter than the saved position.
            if (Parent.Columns.Count <= index)
            {
                return false;
            }
            var otherColumn = Parent.Columns[index];
            // For an unnamed column, the config at the same position is reused only if the display
            // names match.
            if (otherColumn.DisplayName == DisplayName)
            {
                newConfig = otherColumn.ConfigModel;
            }
        }
        else
        {
            // A named column is matched by ColumnName; newConfig stays null when no column
            // matches.
            newConfig = Parent.Columns.FirstOrDefault(c => c.ColumnName == ColumnName)?.ConfigModel;
        }
        // True is returned even when no config was found.
        return true;
    }

    public bool IsReadOnlyOrDashboard => IsReadOnly || Column.IsDashboardColumn;

    public string ReferenceDisplayName
    {
        get
        {
            if (Type == ERPDataType.Reference && !String.IsNullOrEmpty(Column.ReferencedTableDisplayName))
            {
                return Column.ReferencedTableDisplayName;
            }
            if (Type == ERPDataType.ReferenceComparison && !String.IsNullOrEmpty(Column.ReferencedTableDisplayName) && !String.IsNullOrEmpty(Column.ReferencedColumnDisplayName))
            {
                // This is checked before the table-only branch, so when both names exist the
                // result is, for example, "Orders::Customer @MgmtTables".
                return Column.ReferencedTableDisplayName + "::" + Column.ReferencedColumnDisplayName + " " + "@MgmtTables";
            }
            if (Type == ERPDataType.ReferenceComparison && !String.IsNullOrEmpty(Column.ReferencedTableDisplayName))
            {
                return Column.ReferencedTableDisplayName;
            }
            return null;
        }
    }

    public string ReferenceIconName
    {
        get
        {
            if (Type == ERPDataType.Reference || Type == ERPDataType.ReferenceComparison)
            {
                // A referenced interface id selects the connection icon; otherwise the table icon
                // is used.
                if (Column.ReferencedInterfaceId != null)
                {
                    return "/Resources/connect.svg";
                }
                else
                {
                    return "/ERPResources;component/Icons/TableExport.svg";
                }
            }
            return null;
        }
    }

    public string TypeDisplayName
    {
        get => TypeHelpers.GetDisplayName(Type);
    }

    public override ERPDataInfo DataInfo => ERPDataInfo.CreateFromTable(Parent.GetTableWrapper(true), true, new MgmtFieldWrapperBase[] { Column }, true);

    /// <summary>
    /// Integer columns and columns of dashboard tables can never be archived.
    /// </summary>
    public bool CanBeArchivable => Column.CanBeArchivable && !Parent.IsDashboardTable && !(Column.Type == ERPDataType.Integer);

    public bool CanBeTranslateable => Parent.StaticTable && (Column.Type == ERPDataType.Enum || Column.Type == ERPDataType.String);

    public bool CanSetDescription => true;

    public void UpdateCanBeTranslatebale()
    {
        // CanBeTranslateable depends on Parent.StaticTable, which does not notify this model, so
        // it must be refreshed through this call.
        RaisePropertyChanged(nameof(CanBeTranslateable));
    }

    private bool CanCopyInternalName()
    {
        return !string.IsNullOrEmpty(ColumnName);
    }

    private void DoCopyInternalName()
    {
        try
        {
            // Clipboard.SetText can throw when another process holds the clipboard; the failure is
            // only logged.
            Clipboard.SetText(ColumnName);
        }
        catch (Exception ex)
        {
            Logging.WriteException(ex);
        }
    }

    /// <summary>
    /// Because this is declared with new, a call through a base-typed reference reaches the base
    /// member instead.
    /// </summary>
    public new bool CreateReportMetadata(ReportObject report)
    {
        return ReportConversion.CreateReportMetadata(report, ElementCache, Parent.GetTableWrapper(true), Parent.HelperService);
    }

    protected override ConfigModelBase GetConfigModel()
    {
        // The type information decides which config model class is used; types without one yield
        // null.
        var info = TypeHelpers.GetTypeInformation(Type);
        if (info.ColumnConfigModelType == null)
        {
            return null;
        }
        // Activator needs a parameterless constructor on that class.
        var model = (ConfigModelBase)Activator.CreateInstance(info.ColumnConfigModelType);
        model.Parent = this;

        model.Column = Column;
        model.ApplicationId = Parent.GetTable(true).ApplicationId;
        // This mirrors IsReadOnlyOrDashboard.
        model.IsReadOnly = Column.IsReadOnly || Column.IsDashboardColumn;
        // conf is null when the column has no configuration, and that null is passed to InitFrom
        // as it is.
        var conf = Column.Configuration?.ToDictionary(a => a.Key, a => a.Value);
        model.InitFrom(conf);

        model.PropertyChanged += Model_PropertyChanged;
        return model;
    }

    private void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        ConfigModelChanged = true;
    }

    public DMSPermissionConfigsModel PermissionConfig
    {
        get => GetValue<DMSPermissionConfigsModel>();
        set => SetValue(value);
    }

    public MgmtTableColumn ToColumn()
    {
        // Column must be a MgmtTableFieldWrapper here, otherwise the cast yields null and the
        // dereference throws.
        var field = (Column as MgmtTableFieldWrapper).GetField(true);

        field.DisplayName = DisplayName;
        field.Description = Description;
        field.Archivable = Archivable;
        field.IsTranslateable = IsTranslateable;
        // A new field keeps its New state; any other field becomes Changed only when an edit is
        // detected.
        if (field.State != MgmtChangeState.New && HasChanges)
        {
            field.State = MgmtChangeState.Changed;
        }
        // Configuration is rewritten from the config model when one exists; permissions are replaced only
        // when they were edited.
        field.Configuration = ConfigModel?.SaveTo(true).Select(a => new MgmtTableColumnConfiguration { Key = a.Key, Value = a.Value, ConfigType = a.Type }).ToArray() ?? field.Configuration;
        if (PermissionConfig?.HasChanges ?? false)
        {
            field.DMSPermissions = PermissionConfig.GetConfigs();
        }
        return field;
    }
}
