/*
 * Editor for a view model that hosts one lazily created ERPGrid preview. The preview goes into the
 * scheduler preview slot or the normal preview slot depending on Model.IsScheduler. The save and
 * restore handlers run ViewConfigurationDevexpressHelper against that same preview grid and model,
 * and ResetColumnList reloads the column list.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MelnoTec.Common.Base;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using MelnoTec.DMS.ClientPlugin.ERP.Models.Mgmt;
using MelnoTec.DMS.ClientPlugin.API;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views {
/// <summary>
/// Interaktionslogik für EditViewControl.xaml
/// </summary>
internal partial class EditViewControl : UserControl
{
    private ERPGrid _PreviewControl;

    public EditViewControl()
    {
        InitializeComponent();
        columnList.OnLoaded();
    }

    public ERPGrid PreviewControl
    {
        get
        {
            // Created on first access only. DataContext is assigned as a local value at that
            // moment, so a later DataContext change is not passed on to the grid.
            if (_PreviewControl == null)
            {
                _PreviewControl = new ERPGrid();
                // After each data source load, the model's Loaded runs if a model is set.
                _PreviewControl.DataSourceLoaded += (s, e) => { Model?.Loaded(); };
                _PreviewControl.EditMode = true;
                _PreviewControl.DataContext = this.DataContext;
            }
            return _PreviewControl;
        }
    }

    public void GetGridConfiguration(object sender, ViewConfigurationEventArgs e)
    {
        // Dispatcher.Invoke builds the configuration on the UI thread that owns the grid, and the
        // caller waits until it finishes.
        this.Dispatcher.Invoke(() =>
        {
            e.Data = ViewConfigurationDevexpressHelper.CreateViewConfiguration(this.PreviewControl, this.Model);
        });
    }

    public void RestoreViewConfiguration(object sender, ViewConfigurationEventArgs e)
    {
        ViewConfigurationDevexpressHelper.RestoreViewConfiguration(e.Data, this.PreviewControl.grid, this.Model);
    }

    public MgmtEditViewModel Model { get { return this.DataContext as MgmtEditViewModel; } }

    public void ResetColumnList(object sender, EventArgs e)
    {
        columnList.OnLoaded();
    }

    private void viewControl_Loaded(object sender, RoutedEventArgs e)
    {
        // The one preview grid can have only one parent, so the other slot is cleared before the
        // grid is placed in the chosen one.
        if (Model.IsScheduler)
        {
            preview.Content = null;
            schedControl.schedulerPreview.Content = this.PreviewControl;
        }
        else
        {
            schedControl.schedulerPreview.Content = null;
            preview.Content = this.PreviewControl;
        }
    }
}
}
