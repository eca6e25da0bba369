/*
 * Keeps a PivotState and a DevExpress pivot grid in step and exposes the grid's chart data,
 * selection and date unit to bindings. Assigning PivotGridControl moves the ChartDataSource
 * binding and the event handlers from the old grid to the new one, then queues SyncStateToGrid on
 * the dispatcher. SyncStateToGrid rebuilds the grid fields from State.Fields, and
 * SyncStateFromGrid writes them back. Both run on the dispatcher thread and resolve sort
 * references by matching field ids to grid field names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.ERP.Chart;
using MelnoTec.DMS.ClientPlugin.ERP.Pivot.Views;
using MelnoTec.SME.GUI;

using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.PivotGrid;

namespace MelnoTec.DMS.ClientPlugin.ERP.Pivot.Models
{
  internal class PivotViewModelBase : ViewModelBase, IDisposable
  {
    static PivotViewModelBase()
    {
      // Runs once, before the first instance; the flag is static on the library class, so it
      // applies to all its callers, not only to this type.
      DevExpress.Data.Linq.Helpers.CriteriaToQueryableExtender.UseMS362794Workaround = false;
    }

    protected object LockObject { get; } = new object();
    private ISMEHelperService m_helperService;

    public PivotViewModelBase(ConnectionAddon addon, Dispatcher dispatcher)
    {
      Addon = addon;
      Dispatcher = dispatcher;
    }

    public ISMEHelperService HelperService
    {
      get
      {
        // Only a non-null result is cached, so a failed lookup is retried on the next access.
        lock (this) {
          if (m_helperService == null) {
            m_helperService = GetService<ISMEHelperService>(ServiceSearchMode.PreferParents);
          }
          return m_helperService;
        }
      }
    }
    public Dispatcher Dispatcher { get; private set; }
    public ConnectionAddon Addon { get => GetValue<ConnectionAddon>(); set => SetValue(value); }
    public bool ShowLoading { get => GetValue<bool>(); set => SetValue(value); }

    public object DataSource
    {
      get => GetValue<object>();
      set
      {
        // Führen hier unser update aus, da das Beim DataBinding ein automatisches SafeBegin-/EndUpdate ausgelöst wird.
        // Wenn wir das äußere Update sehr spät aufrufen, dann ist halt für den Rest vom Binding unsere inneres Update ausgelöst.

        PivotGridControl?.SafeBeginUpdate();
        // Without a grid neither BeginUpdate nor EndUpdate is called; with one, the finally block
        // closes the update even if SetValue throws.
        try {
          SetValue(value);
        }
        finally {
          SafeEndUpdateAsync();
        }
      }
    }

    private void SafeEndUpdateAsync()
    {
      PivotGridControl?.SafeEndUpdate();
    }

    public PivotState State { get => GetValue<PivotState>(); set => SetValue(value); }

    public PivotGridControlEx PivotGridControl
    {
      get => GetValue<PivotGridControlEx>();
      set
      {
        // Read before SetValue so the old grid can be detached; SetValue returns false for the
        // same instance, which prevents subscribing twice.
        var prevValue = GetValue<PivotGridControlEx>();
        if (SetValue(value)) {
          if (prevValue != null) {
            prevValue.UnbindProperty(nameof(ChartDataSource), this);
            prevValue.OnDateTimeMeasureUnitChanged -= OnDateTimeMeasureUnitChanged;
            prevValue.CellSelectionChanged -= OnCellSelectionChanged;
          }

          if (value != null) {
            value.BindProperty(nameof(ChartDataSource), this, nameof(ChartDataSource));
            value.OnDateTimeMeasureUnitChanged += OnDateTimeMeasureUnitChanged;
            value.CellSelectionChanged += OnCellSelectionChanged;

            // Queued, not run inline, so State may still be assigned afterwards; if State or its
            // fields are still null when this runs, the grid keeps its current fields.
            Dispatcher.InvokeAsync(() => {
              SyncStateToGrid();
            });
          }
        }
      }
    }

    private void OnDateTimeMeasureUnitChanged(object sender, EventArgs e)
    {
      // Falls back to Month when no grid is attached.
      DateTimeMeasureUnit = PivotGridControl?.DateTimeMeasureUnit ?? DateTimeMeasureUnit.Month;
    }

    private void OnCellSelectionChanged(object sender, RoutedEventArgs e)
    {
      // Recomputed on each selection change; false whenever no grid is attached.
      HasSelectionEffective = PivotGridControl != null && !PivotGridControl.Selection.IsEmpty;
    }

    /// <summary>
    /// Whether cells of the grid are selected (a chart of the pivot can then show the selection).
    /// </summary>
    public bool HasSelectionEffective { get => GetValue<bool>(); set => SetValue(value); }

    public object ChartDataSource { get => GetValue<object>(); set => SetValue(value); }
    public DateTimeMeasureUnit DateTimeMeasureUnit { get => GetValue<DateTimeMeasureUnit>(); set => SetValue(value); }

    public bool ChartShowSelection
    {
      get => GetValue<bool>();
      set
      {
        if (SetValue(value)) {
          // An auto-transposed chart has all its data invalidated, otherwise only the cells are;
          // failures are logged and not passed on to the caller of the setter.
          if (ChartDataSource is DevExpress.XtraPivotGrid.PivotChartDataSource pcds) {
            try {
              if (pcds.Options.AutoTransposeChart) {
                pcds.InvalidateChartData();
              }
              else {
                pcds.InvalidateChartDataSourceCells();
              }
            }
            catch (Exception ex) {
              Logging.WriteException(ex);
            }
          }
        }
      }
    }

    protected void PrintError(string msg)
    {
      // Nothing is shown when the service cannot be resolved; otherwise the dialog is queued on
      // the dispatcher and this method returns first.
      if (HelperService != null) {
        Dispatcher.BeginInvoke(new Action(() => {
          HelperService?.ShowMessage(msg, tr._("Fehler"));
        }));
      }
    }

    /// <summary>
    /// Does nothing here; derived view models override it for the clicked cell.
    /// </summary>
    public virtual void DeepDive(int column, int row)
    {
    }

    protected virtual void Dispose(bool disposing)
    {
      // Only records disposal; the base class releases nothing, and overrides add their own
      // cleanup.
      if (!disposedValue) {
        disposedValue = true;
      }
    }

    #region IDisposable Support
    private bool disposedValue = false; // To detect redundant calls

    // This code added to correctly implement the disposable pattern.
    public void Dispose()
    {
      // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    #endregion

    [Command]
    public void FieldVisibleChanged(PivotFieldEventArgs args)
    {
      if (PivotGridControl != null) {
        // A hidden field is removed from the grid outright instead of being kept as an invisible
        // field.
        if (!args.Field.Visible) {
          // remove "hidden fields" immediately
          PivotGridControl.Fields.Remove(args.Field);
        }
        else {
          // show field: create a copy of the field
          var field = args.Field as PivotGridFieldEx;
          // Collected before the copy is added, so GetNewId is given all names currently in the
          // grid.
          var prevFieldNames = new System.Collections.Generic.HashSet<string>(PivotGridControl.Fields.Select(a => a.Name));
          PivotField f = field.GetField();
          f.Id = PivotStateExtensions.GetNewId(prevFieldNames, f.FieldName);
          // The invisible copy takes the field's place among the hidden fields, while the shown
          // original is taken out of the prefilter, the expression editor and the customization
          // form.
          f.Visible = false;
          var ff = new PivotGridFieldEx(PivotGridControl, f);
          PivotGridControl.Fields.Add(ff);
          ff.LoadAreaIndex();

          // set filter area
          field.ShowInPrefilter = false;
          field.ShowInExpressionEditor = false;
          field.ShowInCustomizationForm = false;
        }
      }
    }

    protected void SyncStateToGrid()
    {
      // Runs itself again on the dispatcher thread and blocks the caller until that finishes.
      if (!Dispatcher.CheckAccess()) {
        Dispatcher.Invoke(() => {
          SyncStateToGrid();
        });
        return;
      }

      if (PivotGridControl == null || State?.Fields == null) {
        return;
      }

      PivotGridControl.SafeBeginUpdate();
      try {
        // reload all fields

        PivotGridControl.Fields.Clear();

        // All fields are created first so the second loop can resolve sort references to fields
        // later in the list; for example, if field A sorts by field B and B comes after A, B is
        // already in the grid when A is handled.
        foreach (var field in State.Fields) {
          var gridField = new PivotGridFieldEx(PivotGridControl, field);
          PivotGridControl.Fields.Add(gridField);
          gridField.LoadAreaIndex();
        }

        foreach (var field in State.Fields) {
          // Grid field names equal PivotField ids; with duplicate ids the first match is used.
          var gridField = PivotGridControl.Fields.FirstOrDefault(a => a.Name == field.Id);
          if (gridField == null) {
            Logging.WriteError("Feld " + field.Id + " wurde im PivotGrid nicht gefunden!");
            continue;
          }

          if (!string.IsNullOrEmpty(field.SortByFieldId)) {
            // An id with no matching grid field sets SortByField to null.
            var sortByField = PivotGridControl.Fields.FirstOrDefault(a => a.Name == field.SortByFieldId);
            gridField.SortByField = sortByField;
          }

          // Conditions are always rebuilt from scratch; those whose field is missing are logged
          // and dropped.
          gridField.SortByConditions.Clear();
          if (field.SortByConditions != null) {
            foreach (var sbf in field.SortByConditions) {
              var sortByField = PivotGridControl.Fields.FirstOrDefault(a => a.Name == sbf.FieldId);
              if (sortByField == null) {
                Logging.WriteError("Feld " + sbf.FieldId + " wurde im PivotGrid nicht gefunden!");
                continue;
              }
              gridField.SortByConditions.Add(new DevExpress.Xpf.PivotGrid.SortByCondition(sortByField, sbf.Value));
            }
          }
        }
      }
      finally {
        // Ends the update even when rebuilding a field throws.
        SafeEndUpdateAsync();
      }
    }

    public void SyncStateFromGrid()
    {
      if (!Dispatcher.CheckAccess()) {
        Dispatcher.Invoke(() => {
          SyncStateFromGrid();
        });
        return;
      }

      if (PivotGridControl == null || State?.Fields == null) {
        return;
      }

      // fill fields
      State.Fields.Clear();
      // Clears and refills the existing collection rather than replacing it, so anything holding
      // State.Fields sees the new content.
      foreach (PivotGridField f in PivotGridControl.Fields) {
        var field = new PivotField {
          Id = f.Name,
          FieldName = f.FieldName,
          FieldArea = (PivotFieldArea)(f.Visible ? (int)PivotTypeConversions.FromDX(f.Area) : 0),
          FieldAreaIndex = f.AreaIndex,
          DisplayName = f.Caption,
          GroupInterval = PivotTypeConversions.FromDX(f.GroupInterval),
          Format = f.CellFormat,
          SortOrder = PivotTypeConversions.FromDX(f.SortOrder),
          SortByFieldId = f.SortByField?.Name,
          SummaryType = PivotTypeConversions.FromDX(f.SummaryType),
          ShowGroupIntervalName = f.ShowGroupIntervalName,
          ShowSummaryTypeName = f.ShowSummaryTypeName,
          TopValueCount = f.TopValueCount,
          ShowTopValues = ((f as PivotGridFieldEx)?.FieldConfig?.ShowTopValues).GetValueOrDefault(),
          TopValueShowOthers = f.TopValueShowOthers,
        };
        State.Fields.Add(field);
      }

      foreach (PivotGridField f in PivotGridControl.Fields) {
        var pf = State.Fields.FirstOrDefault(a => a.Id == f.Name);
        if (pf == null) {
          Logging.WriteError("Feld " + f.Name + " wurde im PivotGrid nicht gefunden!");
          continue;
        }
        // Old states may have no condition list, so one is created before being refilled from the
        // grid with each condition's field name and value.
        if (pf.SortByConditions == null) {
          pf.SortByConditions = new List<PivotSortByCondition>();
        }
        pf.SortByConditions.Clear();
        foreach (var sbf in f.SortByConditions) {
          pf.SortByConditions.Add(new PivotSortByCondition {
            FieldId = sbf.Field.Name,
            Value = sbf.Value
          });
        }
      }
    }
  }
}
