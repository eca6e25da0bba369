/*
 * Provides base types for configuration items of the BAF client plugin. Credential items derive
 * from CredentialBase and build a BAFCredObject on request. Group items hand their children to a
 * synchronizer that each subclass creates: sources go in through AddItems, and ChildItems reads
 * the resulting items back. Control wrappers hold a BAFConnection, lock and edit state, and
 * toolbar commands that the host injects through setter methods rather than through constructors.
 */
using MelnoTec.BAF.Connection;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base.Credentials;
using MelnoTec.DMS.ClientPlugin.BAF;
using System;
using System.Windows;
using System.Windows.Input;

abstract class CredentialBase : CredentialObject
{
    /// <summary>
    /// Each concrete credential item decides how its settings turn into the connection-level
    /// credential object.
    /// </summary>
    public abstract BAFCredObject CreateCredential();

    protected CredentialBase() : base()
    {
    }
}

/// <summary>
/// Configuration item whose children are synchronized from TSource objects into TItem items through
/// the synchronizer.
/// </summary>
abstract class ConfigItemGroup<TSource, TItem> : ConfigurationItem
    where TSource : class
    where TItem : ConfigurationItem
{
    /// <summary>
    /// Created once in the constructor and never replaced, so ChildItems and AddItems always work
    /// on the same synchronizer.
    /// </summary>
    ConfigItemSynchronizer<TSource, TItem> ChildItemsCollectionWrapper;

    public ConfigItemGroup() : base()
    {
        // CreateItems is a virtual call made from the base constructor, so an override runs before
        // the derived constructor body and must not rely on fields that body sets.
        ChildItemsCollectionWrapper = CreateItems();
    }

    protected abstract ConfigItemSynchronizer<TSource, TItem> CreateItems();

    /// <summary>
    /// Each read asks the synchronizer for its collection; whether the instance is shared or
    /// rebuilt depends on GetItems.
    /// </summary>
    public override System.Collections.ObjectModel.ObservableCollection<IConfigItem> ChildItems => ChildItemsCollectionWrapper.GetItems();

    public void AddItems(System.Collections.Generic.IEnumerable<TSource> infos)
    {
        // Sources go through the synchronizer, which turns them into TItem children, rather than
        // being added to ChildItems directly.
        ChildItemsCollectionWrapper.Submit(infos);
    }
}

abstract class ControlWrapperBase : IConfigItemControlWrapper
{
    /// <summary>
    /// Kept for subclasses, which use it to talk to the server from the controls they create.
    /// </summary>
    protected BAFConnection connection = null;

    private string _lockId;
    private bool _isEditable;
    private Action _onAcquireLockCommand;
    private Action _onReleaseLockCommand;
    private ICommand _onSaveCommand;
    private ICommand _onRevertCommand;
    private ICommand _onRevertToDefaultCommand;
    private Func<System.Collections.ObjectModel.ObservableCollection<IContextMenuItemModel>> _onContextMenuItems;

    internal ControlWrapperBase(BAFConnection connection)
    {
        this.connection = connection;
        // Starts as an empty string rather than null, so callers can test the lock id without a
        // null check.
        LockId = String.Empty;
    }

    public abstract FrameworkElement CreateControl();

    public string LockId { get => _lockId; set => _lockId = value; }
    public virtual bool IsEditable { get => _isEditable; set => _isEditable = value; }

    /// <summary>
    /// Stays null until the host calls SetAcquireLockCommand; the same holds for every command
    /// exposed here.
    /// </summary>
    public Action AcquireLockCommand => _onAcquireLockCommand;
    public void SetAcquireLockCommand(Action value)
    {
        _onAcquireLockCommand = value;
    }

    public Action ReleaseLockCommand => _onReleaseLockCommand;
    public void SetReleaseLockCommand(Action value)
    {
        _onReleaseLockCommand = value;
    }

    public virtual bool HasChanges => false;

    public ICommand SaveCommand => _onSaveCommand;

    public void SetSaveCommand(ICommand value)
    {
        _onSaveCommand = value;
    }

    public ICommand RevertCommand => _onRevertCommand;

    public void SetRevertCommand(ICommand value)
    {
        _onRevertCommand = value;
    }

    public ICommand RevertToDefaultCommand => _onRevertToDefaultCommand;

    public void SetRevertToDefaultCommand(ICommand value)
    {
        _onRevertToDefaultCommand = value;
    }

    public virtual void DisposeControl()
    {

    }

    public virtual void Update()
    {

    }

    public virtual bool ShowDefaultToolbarItems => true;

    public virtual System.Collections.ObjectModel.ObservableCollection<IToolbarItemModel> AdditionalToolbarItems => null;

    /// <summary>
    /// The factory runs on every read, so each call builds a new collection; with no factory set,
    /// the result is null.
    /// </summary>
    public virtual System.Collections.ObjectModel.ObservableCollection<IContextMenuItemModel> ContextMenuItems => GetContextMenuFactory()?.Invoke();

    internal virtual Func<System.Collections.ObjectModel.ObservableCollection<IContextMenuItemModel>> GetContextMenuFactory() => _onContextMenuItems;
    internal virtual void SetContextMenuFactory(Func<System.Collections.ObjectModel.ObservableCollection<IContextMenuItemModel>> value) => _onContextMenuItems = value;

    /// <summary>
    /// Returns true when either end is missing. Otherwise the end must be strictly later than the
    /// start: 10:00 to 10:00 gives false, and 10:00 to 10:01 gives true.
    /// </summary>
    protected bool IsValidDateRange(DateTime? fromDateTime, DateTime? toDateTime)
    {
        if (fromDateTime == null || toDateTime == null || fromDateTime is null || toDateTime is null)
            return true;

        return toDateTime > fromDateTime;
    }
}
