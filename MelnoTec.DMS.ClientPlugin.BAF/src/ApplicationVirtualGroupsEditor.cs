/*
 * Hosts the editor for one application's virtual groups. It creates an
 * ApplicationVirtualGroupsModel for each control it builds and binds that model as the control's
 * DataContext. The save and revert commands, HasChanges and the editable flag are routed to that
 * model. Update reloads the application from the ConfCache and pushes it into the model, and
 * DisposeControl unbinds the control and detaches the model.
 */
using System;
using System.Windows;
using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;
using MelnoTec.DMS.ClientPlugin.BAF.Configuration;
using MelnoTec.BAF.Connection;

internal sealed class ApplicationVirtualGroupsEditor : ControlWrapperBase
{
    private ApplicationVirtualGroupsModel _model;
    private ConfCache _cache;
    private ConfApplication? _application;
    private WeakReference<System.Windows.Controls.Control>? _controlRef;

    public ApplicationVirtualGroupsEditor(ConfCache cache, ConfApplication application)
        : base(cache.Addon.BAFConnection)
    {
        _cache = cache;
        _application = application;
        // Save is enabled only after CreateControl has built a model and that model reports
        // CanSave; revert needs the model to report pending changes.
        SetSaveCommand(new DelegateCommand(Save, () => _model is { CanSave: true }, null));
        SetRevertCommand(new DelegateCommand(Revert, CanRevert, null));
    }

    public override bool IsEditable
    {
        set
        {
            base.IsEditable = value;
            // Forwarded so that a control already on screen follows the flag; CreateControl copies
            // the flag into each new model.
            if (_model != null)
                _model.IsEditable = IsEditable;
        }
    }

    public override void Update()
    {
        // Re-reads the application by Id so the model sees current cache data; a null result from
        // the cache clears _application.
        if (_application != null)
            _application = _cache.GetApplication(_application.Id);

        if (_model != null && _application != null)
            _model!.Update(_application);
    }

    public override System.Windows.FrameworkElement? CreateControl()
    {
        // Unbinds any earlier control before a new model replaces _model.
        DestroyControl();

        // Requires an application. The constructor always sets one, but Update can clear it when
        // the cache no longer returns it, and then no control is created.
        if (_application == null)
            return null;
        _model = new(_cache, _application.Id);
        _model.IsEditable = IsEditable;

        var control = new EditApplicationVirtualGroupsControl();
        control.DataContext = _model;
        // Held weakly so the editor does not keep the control alive; if the control has already
        // been collected, DestroyControl finds nothing to unbind and leaves _controlRef set.
        _controlRef = new WeakReference<System.Windows.Controls.Control>(control);
        return control;
    }

    private void DestroyControl()
    {
        System.Windows.Controls.Control? control = null;
        if (_controlRef?.TryGetTarget(out control!) == true)
        {
            control!.DataContext = null;
            _controlRef = null;
        }
    }

    public override void DisposeControl()
    {
        DestroyControl();
        _model?.Detach();
        base.DisposeControl();
    }
    public override bool HasChanges
    {
        get
        {
            if (_model != null && _model.HasChanges) return true;
            // Reports changes when the model has unsaved edits, otherwise defers to the base
            // wrapper.
            return base.HasChanges;
        }
    }

    #region RevertCommand

    private void Revert()
    {
        if (_model != null)
            _model.Revert();
    }

    private bool CanRevert()
    {
        if (_model == null) return false;
        return _model.HasChanges;
    }

    #endregion

    #region SaveCommand

    private void Save()
    {
        if (_model != null)
            _model.Save();
    }

    #endregion
}
