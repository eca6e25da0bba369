using System;
using System.Dynamic;
using System.Linq;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;

internal interface IEntityPropertyFieldInfo
{
    public string OnChangeAction { get; set; }
    string FieldName { get; }
    ERPDataType DataType { get; }
    ExpandoObject FieldConfig { get; }
}
/// <summary>
/// Base class of entity edit dialog properties
/// </summary>
internal abstract class EntityPropertyModelBase : DevExpress.Mvvm.ViewModelBase, IDisposable, IEntityPropertyFieldInfo
{
    public string Id { get; } = Guid.NewGuid().ToString();
    public EntityPropertyModelBase(EntityPropertyList parent, string fieldName, string displayName, ERPDataType dataType)
    {
        Parent = parent;
        FieldName = fieldName;
        DisplayName = displayName;
        DataType = dataType;

        // Init tooltip info
        FieldConfig = new ExpandoObject();
        // Field config defaults: no tooltip, no auto-complete mask and the full decimal range;
        // field-specific setup may later replace them.
        dynamic cfg = FieldConfig;
        cfg.TooltipType = 0;
        cfg.TooltipText = null;

        cfg.AutoCompleteBehavior = DevExpress.Xpf.Editors.MaskType.None;

        cfg.MinValue = decimal.MinValue;
        cfg.MaxValue = decimal.MaxValue;

        // Client visibility starts as true, so IsVisible follows the server flag until an
        // expression changes it.
        IsVisibleClient = true;
    }

    #region Props
    /// <summary>
    /// Data row of this field
    /// </summary>
    public EntityPropertyList Parent { get; set; }

    /// <summary>
    /// Field name
    /// </summary>
    public string FieldName { get; set; }
    /// <summary>
    /// Displayed field name
    /// </summary>
    public string DisplayName { get; private set; }

    /// <summary>
    /// Erp field data type
    /// </summary>
    public ERPDataType DataType { get; set; }

    /// <summary>
    /// Update readonly state
    /// </summary>
    public virtual void UpdateReadOnly()
    {
        RaisePropertyChanged(nameof(IsReadOnly));
    }

    /// <summary>
    /// Value changes directly in ui when value is changed
    /// </summary>
    public bool ValueChangedDirect
    {
        get
        {
            // These types write to the model as soon as the editor changes; all others wait for a
            // commit.
            switch (DataType)
            {
                case ERPDataType.ERPMemo:
                case ERPDataType.ERPBlob:
                case ERPDataType.ERPCombo:
                case ERPDataType.ERPHTML:
                case ERPDataType.ERPImportRadio:
                case ERPDataType.ERPVarComboList:
                case ERPDataType.ERPDMSLink:
                    return true;
                default:
                    return false;
            }
        }    
    }

    public virtual void Reset()
    {
        // Reset only clears client-side overrides; server state is kept.
        IsVisibleClient = true;
        IsReadOnlyClient = false;
    }

    /// <summary>
    /// Try commit pending changes (focussing next field)
    /// </summary>
    public virtual void CommitPending()
    {

    }

    /// <summary>
    /// Field config received from ERP
    /// </summary>
    public ExpandoObject FieldConfig { get; private set; }

    /// <summary>
    /// Values of one or more entities are not equal
    /// </summary>
    public virtual bool HasMultipleValues { get => GetValue<bool>(); protected set => SetValue<bool>(value); }
    /// <summary>
    /// MultiSet check box will be enabled
    /// </summary>
    /// <value></value>
    public virtual bool CanHaveMultipleValues => true;

    /// <summary>
    /// Field visibility state
    /// </summary>
    public virtual bool IsVisible => IsVisibleClient && IsVisibleServer;

    /// <summary>
    /// Field visibility by server
    /// </summary>
    public bool IsVisibleServer { get => GetValue<bool>(); protected set { if (SetValue(value)) RaisePropertyChanged(nameof(IsVisible)); } }

    /// <summary>
    /// Field visibility by client-side expression
    /// </summary>
    public virtual bool IsVisibleClient { get => GetValue<bool>(); set { if (SetValue(value)) RaisePropertyChanged(nameof(IsVisible)); } }

    /// <summary>
    /// Field readonly state
    /// </summary>
    public virtual bool IsReadOnly => IsReadOnlyServer || IsReadOnlyClient || Parent.Model.IsReadOnly;

    /// <summary>
    /// Field readonly state by server
    /// </summary>
    public virtual bool IsReadOnlyServer
    {
        get => GetValue<bool>();
        protected set
        {
            // Read-only state is only raised when the value actually changed.
            if (SetValue(value))
                UpdateReadOnly();
        }
    }
    /// <summary>
    /// Field readonly state by client-side expression
    /// </summary>
    public virtual bool IsReadOnlyClient { get => GetValue<bool>(); set { if (SetValue(value)) UpdateReadOnly(); } }

    /// <summary>
    /// Field background color (hex)
    /// </summary>
    public string Background { get => GetValue<string>(); set => SetValue(value); }
    /// <summary>
    /// Field foreground color (hex)
    /// </summary>
    public string Foreground { get => GetValue<string>(); set => SetValue(value); }

    /// <summary>
    /// This field has user input focus
    /// </summary>
    public virtual bool IsFocussed
    {
        // A read-only field never reports focus, even if focus was set.
        get => !IsReadOnly && GetValue<bool>();
        set => SetValue(value);
    }

    /// <summary>
    /// All selected entities are in create state
    /// </summary>
    public virtual bool IsCreate => Parent?.Values.All(a => a.Entity.State == EntityState.Create) == true;

    /// <summary>
    /// Value of multi-set checkbox. Can be true,false or null.
    /// </summary>
    public virtual bool? MultiSet
    {
        get
        {
            return m_multiSet;
        }
        set
        {
            // Revert or MultiSetSelected only run when the value really changed and the subclass
            // allows it; null does neither.
            if (CanChangeMultiSet(value) && SetProperty(ref m_multiSet, value, nameof(MultiSet)))
            {
                switch (m_multiSet)
                {
                    case false:
                        Revert();
                        break;
                    case true:
                        MultiSetSelected();
                        break;
                }
            }
        }
    }

    protected virtual bool CanChangeMultiSet(bool? value)
    {
        return true;
    }

    /// <summary>
    /// Has selected entities have the same value (only for multi-selected)
    /// </summary>
    public virtual bool HasEqualValues { get => GetValue<bool>(); protected set => SetValue<bool>(value); }

    /// <summary>
    /// Entity on one or more entities are changed
    /// </summary>
    public abstract bool HasChanges { get; }

    /// <summary>
    /// Primitive value is set (nullable)
    /// </summary>
    public abstract bool IsSet { get; }

    /// <summary>
    /// Property has validation error
    /// </summary>
    public bool HasValidationError { get => GetValue<bool>(); protected set => SetValue<bool>(value); }

    /// <summary>
    /// Current validation error message
    /// </summary>
    public string ValidationErrorMessage { get => GetValue<string>(); protected set => SetValue<string>(value); }
    #endregion

    #region Methods
    public abstract void Reload();
    public abstract void Revert();
    public abstract void MultiSetSelected();

    public virtual void UpdateReadOnly(ExpandoObject[] objs)
    {

    }

    #endregion

    #region Change action
    public string OnChangeAction { get; set; }

    protected virtual void OnValueChanged()
    {
        // The model is notified only for fields that have an on-change action.
        if (!string.IsNullOrEmpty(OnChangeAction))
        {
            Parent.Model.OnValueChanged(this);
        }
    }

    /// <summary>
    /// Starts false, so the multi-set box is cleared until the user ticks it.
    /// </summary>
    private bool? m_multiSet = false;
    #endregion

    #region Child dialog
    public virtual EntityEditModel ChildModel { get => GetValue<EntityEditModel>(); set => SetValue<EntityEditModel>(value); }
    public virtual bool PreviewSwitchOnUpdate => true;
    #endregion

    #region IDispose
    private bool disposedValue;

    protected virtual void Dispose(bool disposing)
    {
        // Only marks disposal; subclasses override Dispose(bool) to free their own resources.
        if (!disposedValue)
        {
            disposedValue = true;
        }
    }

    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        Dispose(disposing: true);
    }
    #endregion
}
