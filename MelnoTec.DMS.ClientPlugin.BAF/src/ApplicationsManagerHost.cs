/*
 * Wraps the applications manager editor for its host so that the host's lock, save and revert
 * commands act on it. The constructor wires those commands to private methods. Save and revert
 * become available according to the state of the current ApplicationsManagerModel. Each
 * CreateControl call builds a fresh model and view from the shared ConfCache. DisposeControl and
 * Dispose undo the view and the configuration lock.
 */
using MelnoTec.BAF.Connection;
using MelnoTec.DMS.ClientPlugin.BAF.Configuration;
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Mvvm;

internal sealed class ApplicationsManagerHost : ControlWrapperBase, IDisposable
{
    private ApplicationsManagerModel applicationsManagerModel;

    private ConfCache configurationManager;

    private EntryLock configLock;

    private WeakReference<Control> controlReference;

    /// <summary>
    /// Save is enabled only while a model exists and reports CanSave. Revert is enabled only while
    /// it has changes.
    /// </summary>
    public ApplicationsManagerHost(ConfCache configurationManager)
        : base(configurationManager.Addon.BAFConnection)
    {
        this.configurationManager = configurationManager;
        LockId = Constants.ConfigLockId;
        SetAcquireLockCommand(AcquireLock);
        SetReleaseLockCommand(ReleaseLock);
        SetSaveCommand(new DelegateCommand(
            Save,
            () => applicationsManagerModel?.CanSave == true,
            null));

        SetRevertCommand(new DelegateCommand(
            Revert,
            CanRevert,
            null));
    }

    /// <summary>
    /// The value is forwarded so that a model created later, or the current one, matches the host's
    /// editability.
    /// </summary>
    public override bool IsEditable
    {
        set
        {
            base.IsEditable = value;

            if (applicationsManagerModel != null)
            {
                applicationsManagerModel.IsEditable = IsEditable;
            }
        }
    }

    public override void Update()
    {
    }

    public override FrameworkElement CreateControl()
    {
        // Unbinds any earlier view before its model is replaced, so that an old view stops showing
        // the discarded model.
        DestroyControl();

        applicationsManagerModel = new ApplicationsManagerModel(configurationManager);
        applicationsManagerModel.IsEditable = IsEditable;
        Control control = new ApplicationsManagerControl();
        control.DataContext = applicationsManagerModel;

        // The view is held weakly, so the host does not keep it alive. DestroyControl can only
        // unbind it while it still exists.
        controlReference = new WeakReference<Control>(control);
        return control;
    }

    private void DestroyControl()
    {
        Control control = null;

        if (controlReference?.TryGetTarget(out control) == true)
        {
            control.DataContext = null;
            controlReference = null;
        }
    }

    public override void DisposeControl()
    {
        DestroyControl();

        applicationsManagerModel?.Detach();
        base.DisposeControl();
    }

    public void Dispose()
    {
        ReleaseLock();
    }

    /// <summary>
    /// Any lock already held is released first, so at most one lock is held at a time. Nothing is
    /// acquired while LockId is null or empty.
    /// </summary>
    private void AcquireLock()
    {
        ReleaseLock();
        if (!string.IsNullOrEmpty(LockId))
        {
            configLock = BAFConnection.CallSync<EntryLock, string, bool>(configurationManager.Addon.BAFConnection.AcquireLock, LockId, true);
        }
    }

    private void ReleaseLock()
    {
        if (configLock != null)
        {
            configLock.Release();
            configLock = null;
        }
    }

    /// <summary>
    /// Unsaved changes in the model count as changes even when the base class reports none.
    /// </summary>
    public override bool HasChanges
    {
        get
        {
            if (applicationsManagerModel?.HasChanges == true)
            {
                return true;
            }

            return base.HasChanges;
        }
    }

    private void Revert()
    {
        if (applicationsManagerModel != null)
        {
            applicationsManagerModel.Revert();
        }
    }

    private bool CanRevert()
    {
        return applicationsManagerModel?.HasChanges == true;
    }

    private void Save()
    {
        if (applicationsManagerModel != null)
        {
            applicationsManagerModel.Save();
        }
    }
}
