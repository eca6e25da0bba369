/*
 * Code-behind for a WPF user control that wraps a DevExpress GridControl and its table view and
 * connects them to an ERPGridModelBase, taken from the Model dependency property or from the
 * DataContext. When a model is attached, OnModelChanged subscribes to its Perform* events. Through
 * these the model can ask the grid to select rows by key, focus a row, select the first row, open
 * the edit form or export the view. Those handlers share m_currentSelect, whose Id counter lets a
 * newer request discard queued work from an older one. The other way round, grid selection is
 * copied into the bound SelectedItems list, summary edits are mirrored between total and group
 * summaries, filter and format changes raise ViewConfigChanged, and dropped files go to the model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Models;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Forms;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Views;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;
using DevExpress.Data;
using DevExpress.Data.Async.Helpers;
using DevExpress.Data.ExpressionEditor;
using DevExpress.Mvvm;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Native;
using DevExpress.Xpf.Grid;
using DevExpress.XtraPrinting;
using TorroNix.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs;

/// <summary>
///     Interaktionslogik für ERPGrid.xaml
/// </summary>
public partial class ERPGrid : UserControl, IViewEntityContainer
{
    /// <summary>
    /// Re-entrancy guard shared by the two summary handlers. Each handler rebuilds the other
    /// summary collection, which raises the other handler. Without this flag they would call each
    /// other endlessly.
    /// </summary>
    private bool m_inSummaryChanged;
    /// <summary>
    /// Field names of columns whose IColumnInfo reports a text column. It is filled only while an
    /// export runs, so the CSV and XLSX cell callbacks can find multi-line text values, and it is
    /// null otherwise.
    /// </summary>
    private string[] m_textCols;
    /// <summary>
    /// Element type that UpdateSelection accepts into SelectedItems. OnPropertyChanged sets it from
    /// the IList&lt;T&gt; the bound list implements, and falls back to object when there is none.
    /// </summary>
    private Type m_selectedItemsType;
    /// <summary>
    /// Set while GetEntity waits for a row that is not loaded yet. A nested GetEntity call then
    /// returns null instead of starting a second blocking wait.
    /// </summary>
    private bool m_inEntityLoad;

    /// <summary>
    ///     Der Konstruktor.
    /// </summary>
    public ERPGrid()
    {
        // Must run first, because grid and view used below are created by the XAML.
        InitializeComponent();

        // Opens the column chooser at a fixed size; see DoShowColumnChooser.
        ShowColumnChooser = new DelegateCommand(DoShowColumnChooser);

        // Adding or removing a format condition counts as a view configuration change. Only a
        // TableView exposes that collection, so other view types are not watched.
        if (grid.View is TableView tableView)
        {
            tableView.FormatConditions.CollectionChanged += FormatConditions_CollectionChanged;
        }

        // Custom column sorting is decided by the model; see Grid_CustomColumnSort.
        grid.CustomColumnSort += Grid_CustomColumnSort;
        // A change to a row that is currently selected refreshes the SelectedItems list; see
        // GridRowChanged.
        grid.RowChanged += GridRowChanged;

        // Replaces the group footer summary template with the translated "Sum({0})" text.
        view.RuntimeLocalizationStrings = new GridRuntimeStringCollection();
        view.RuntimeLocalizationStrings.Add(new RuntimeStringIdInfo(GridControlRuntimeStringId.GroupFooterSummaryText,
            tr._(@"Sum({0})"))); // wegen https://www.devexpress.com/Support/Center/p/B285742
    }

    /// <summary>
    ///     Den DependencyProperty welches die aktuell selektierte Items in GridControl enthält.
    /// </summary>
    public static readonly DependencyProperty SelectedItemsProperty =
        DependencyProperty.Register(nameof(SelectedItems), typeof(IList), typeof(ERPGrid),
            new FrameworkPropertyMetadata(null, OnPropertyChanged));

    /// <summary>
    ///     Den DependencyProperty welches die aktuell selektierte Items in GridControl enthält.
    /// </summary>
    public static readonly DependencyProperty ShowBorderProperty = DependencyProperty.Register(nameof(ShowBorder),
        typeof(bool), typeof(ERPGrid), new PropertyMetadata(true));

    /// <summary>
    ///     Den DependencyProperty welches die aktuell selektierte Items in GridControl enthält.
    /// </summary>
    public static readonly DependencyProperty EditModeProperty = DependencyProperty.Register(nameof(EditMode),
        typeof(bool), typeof(ERPGrid), new PropertyMetadata(false));

    /// <summary>
    ///     Den DependencyProperty welches die aktuell selektierte Items in GridControl enthält.
    /// </summary>
    public static readonly DependencyProperty AllowColumnChooserProperty =
        DependencyProperty.Register(nameof(AllowColumnChooser), typeof(bool), typeof(ERPGrid),
            new PropertyMetadata(false));

    /// <summary>
    ///     Den DependencyProperty welches die aktuell selektierte Items in GridControl enthält.
    /// </summary>
    public static readonly DependencyProperty EditFormShowModeProperty =
        DependencyProperty.Register(nameof(EditFormShowMode), typeof(EditFormShowMode), typeof(ERPGrid),
            new FrameworkPropertyMetadata(EditFormShowMode.Dialog));

    /// <summary>
    ///     Den DependencyProperty welches die aktuell selektierte Items in GridControl enthält.
    /// </summary>
    public static readonly DependencyProperty ShowColumnMenuProperty =
        DependencyProperty.Register(nameof(ShowColumnMenu), typeof(bool), typeof(ERPGrid),
            new PropertyMetadata(true));

    /// <summary>
    ///     Den DependencyProperty welches die aktuell selektierte Items in GridControl enthält.
    /// </summary>
    public static readonly DependencyProperty ShowWaitIndicatorProperty =
        DependencyProperty.Register(nameof(ShowWaitIndicator), typeof(bool), typeof(ERPGrid),
            new PropertyMetadata(true));

    /// <summary>
    ///     Den DependencyProperty welches die aktuell selektierte Items in GridControl enthält.
    /// </summary>
    public static readonly DependencyProperty AllowLeaveOnTabProperty = DependencyProperty.Register(
        nameof(AllowLeaveOnTab), typeof(bool), typeof(ERPGrid), new PropertyMetadata(false));

    /// <summary>
    ///     Das Model.
    /// </summary>
    public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(nameof(Model),
        typeof(ERPGridModelBase), typeof(ERPGrid), new PropertyMetadata(OnModelChanged));

    /// <summary>
    /// Window that owns the wait window in GetEntity. It is looked up again on every access.
    /// </summary>
    private IParentWindow ParentWindow => WpfParentWindow.GetParentWindow(this, true);

    /// <summary>
    ///     Der Spaltenwähler.
    /// </summary>
    public DelegateCommand ShowColumnChooser { get; private set; }

    /// <summary>
    /// Converts the two list-source indexes to row objects and passes them, together with the event
    /// args, to the model's DoSort, which sets the comparison result. Without a model nothing is
    /// written to the args.
    /// </summary>
    private void Grid_CustomColumnSort(object sender, CustomColumnSortEventArgs e)
    {
        if (Model != null)
        {
            var row1 = grid.GetRow(e.ListSourceRowIndex1);
            var row2 = grid.GetRow(e.ListSourceRowIndex2);
            Model.DoSort(row1, row2, e);
        }
    }

    /// <summary>
    /// Any add, remove or reset of format conditions raises ViewConfigChanged.
    /// </summary>
    private void FormatConditions_CollectionChanged(object sender,
        System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        OnViewConfigChaned();
    }

    /// <summary>
    ///     Wird aufgerufen wenn die Ansichtseinstellungen geändert werden.
    /// </summary>
    public event EventHandler ViewConfigChanged;

    /// <summary>
    /// Raises ViewConfigChanged; with no subscribers nothing happens.
    /// </summary>
    private void OnViewConfigChaned()
    {
        ViewConfigChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Internal model the grid works with; ModelProperty's change callback moves the event
    /// subscriptions to it.
    /// </summary>
    internal ERPGridModelBase Model
    {
        get => (ERPGridModelBase) GetValue(ModelProperty);
        // Storing the value runs OnModelChanged through the property metadata. If the control is
        // already loaded, erpGrid_Loaded has already run, so the model's OnGridLoaded is queued
        // here instead.
        set
        {
            // The captured value is used in the queued call, so that call reaches this model even
            // if Model is replaced before it runs.
            var model = value;
            SetValue(ModelProperty, model);

            if (IsLoaded)
            {
                grid.Dispatcher.BeginInvoke(() => { model?.OnGridLoaded(); });
            }
        }
    }

    /// <summary>
    /// Key object for DelayedExecute in UpdateSelection. Load callbacks of not-yet-loaded selected
    /// rows schedule a new UpdateSelection through it.
    /// </summary>
    private object m_delayUpdateSelectionObject = new();

    /// <summary>
    /// Key object for the DelayedExecute call in GridRowChanged.
    /// </summary>
    private object m_delaySelectedDataChangedObject = new();

    /// <summary>
    /// Moves the seven Perform* subscriptions from the old model to the new one, so only the
    /// current model can drive the grid. If the grid is already loaded, it then restores the new
    /// model's saved view configuration. A null new model only unsubscribes the old one. A missing
    /// ViewConfiguration or Configuration skips the restore, and restore errors are logged, not
    /// rethrown.
    /// </summary>
    private void OnModelChanged(ERPGridModelBase oldModel)
    {
        if (oldModel != null)
        {
            oldModel.PerformSelectByKey -= ModelPerformSelectByKey;
            oldModel.PerformOpenEditForm -= ModelPerformOpenEditForm;
            oldModel.PerformSelectByKeyAsync -= PerformSelectByKeyAsync;
            oldModel.PerformFocusByValue -= PerformFocusByValue;
            oldModel.PerformSelectFirstRow -= PerformSelectFirstRow;
            oldModel.PerformEditNewRow -= ModelPerformEditNewRow;
            oldModel.PerformViewExport -= PerformViewExport;
        }

        if (Model == null)
        {
            return;
        }

        Model.PerformSelectByKey += ModelPerformSelectByKey;
        Model.PerformOpenEditForm += ModelPerformOpenEditForm;
        Model.PerformSelectByKeyAsync += PerformSelectByKeyAsync;
        Model.PerformFocusByValue += PerformFocusByValue;
        Model.PerformSelectFirstRow += PerformSelectFirstRow;
        Model.PerformEditNewRow += ModelPerformEditNewRow;
        Model.PerformViewExport += PerformViewExport;

        try
        {
            // Before the grid is loaded, erpGrid_Loaded performs this restore instead.
            if (grid.IsLoaded)
            {
                var viewConfig = Model.ViewConfiguration;
                if (viewConfig == null)
                {
                    // ReSharper disable once RedundantJumpStatement
                    return;
                }

                var config = viewConfig.Configuration;
                if (config == null)
                {
                    // ReSharper disable once RedundantJumpStatement
                    return;
                }

                ViewConfigurationDevexpressHelper.RestoreViewConfiguration(config, grid, Model);
            }
        }
        catch (Exception ex)
        {
            Logging.WriteException(ex);
        }
    }

    /// <summary>
    /// Static callback registered in ModelProperty's metadata. It runs for every SetValue on the
    /// property, not only for the Model setter, and passes the previous value on.
    /// </summary>
    private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var grid = d as ERPGrid;
        grid.OnModelChanged(e.OldValue as ERPGridModelBase);
    }

    /// <summary>
    ///     Führt das Select am Datenfenster aus.
    /// </summary>
    public void PerformSelection()
    {
        // Calls from another thread are moved to the UI thread with a blocking Invoke.
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.Invoke(PerformSelection);
            return;
        }

        // Applies the row handles queued in m_currentSelect by ModelPerformSelectByKey or
        // PerformSelectFirstRow. Any previous selection is kept; the callers clear it beforehand.
        lock (m_currentSelect)
        {
            if (m_currentSelect.SelectedItems.Count == 0)
            {
                return;
            }

            // BeginSelection and EndSelection wrap the loop so all handles are applied as one
            // batch. The finally block ends the batch even if SelectItem throws.
            grid.BeginSelection();
            try
            {
                foreach (var item in m_currentSelect.SelectedItems)
                {
                    grid.SelectItem(item);
                }
            }
            finally
            {
                grid.EndSelection();
            }

            // Focuses the first queued handle, not the smallest one, and expands its groups
            // through FocusRow.
            if (m_currentSelect.FocusFirstRow)
            {
                FocusRow(m_currentSelect.SelectedItems.First());
            }

            // The queue and flag are reset, so a later call with nothing queued returns at once,
            // and a focus request is honoured only once.
            m_currentSelect.FocusFirstRow = false;
            m_currentSelect.SelectedItems.Clear();
        }
    }

    /// <summary>
    /// Opens the edit form for the row that is focused at the moment.
    /// </summary>
    private void ModelPerformOpenEditForm(object sender, EventArgs<ERPViewAction> args)
    {
        view.ShowEditForm();
    }

    /// <summary>
    /// Starts a new record: clears the selection, focuses and selects the new-item row, then opens
    /// the edit form on it.
    /// </summary>
    private void ModelPerformEditNewRow(object sender, EventArgs<ERPViewAction> args)
    {
        grid.UnselectAll();
        view.FocusedRowHandle = GridControl.NewItemRowHandle;
        grid.SelectItem(view.FocusedRowHandle);
        view.ShowEditForm();
    }

    /// <summary>
    /// Starts the lookup on the UI thread and returns the resulting task through e.Task. The raiser
    /// can then await the row objects after this handler returns.
    /// </summary>
    private void
        PerformSelectByKeyAsync(object sender, SelectByKeyAsyncEventArgs e) // Ansynchroner PerformSelectByKey aufruf
    {
        Dispatcher.Invoke(() =>
        {
            e.Task = PerformSelectByKeyAsyncInternal(e.Key, e.Values, e.MoveFocus);
        });
    }

    /// <summary>
    /// Finds the rows whose key column equals each value, selects them and returns the row objects
    /// in the same order as values, with null where a value had no row. Example: values {A, B, C}
    /// with B missing gives handles {3, int.MinValue, 7}. Rows 3 and 7 are selected, row 3 is
    /// focused if moveFocus is set, and the result is {row3, null, row7}. If no value matches at
    /// all, the result is empty and the current selection is left as it was.
    /// </summary>
    private Task<object[]> PerformSelectByKeyAsyncInternal(string key, object[] values, bool moveFocus)
    {
        // Waits for the data controller's pending asynchronous operations, so the lookup sees the
        // current data.
        grid.DataController.WaitForAsyncEnd();

        // An empty value list clears the selection and completes at once.
        if (values.Length == 0)
        {
            grid.UnselectAll();
            return Task.FromResult(Array.Empty<object>());
        }

        #pragma warning disable VSTHRD103
        // All lookups are started together. WhenAll keeps the results in the order of values,
        // which the null mapping below depends on.
        var rowHandlesTask = Task.WhenAll(values.Select(a => grid.FindRowByValueAsync(key, a)));
        #pragma warning restore VSTHRD103
        #pragma warning disable VSTHRD103
        // The continuation is an async lambda, so ContinueWith yields a nested task. Unwrap makes
        // the returned task complete only when the inner work, including the selection, has
        // finished.
        return rowHandlesTask.ContinueWith(async a =>
        {
            // int.MinValue is the lookup result for a value without a row.
            var intResult = a.Result.Where(b => b != int.MinValue).ToArray();
            if (intResult.Length == 0)
            {
                return Array.Empty<object>();
            }

            // Selection and focus changes are made on the UI thread.
            await Dispatcher.InvokeAsync(() =>
            {
                grid.UnselectAll();
                foreach (var b in intResult)
                {
                    grid.SelectItem(b);
                }

                if (moveFocus)
                {
                    // Focuses the smallest matched handle.
                    FocusRow(intResult.Min());
                }
            });

            // Fetches rows for the original handle array, so positions stay aligned with values
            // and misses become null.
            var rowsTask = Task.WhenAll(a.Result.Select(b => b == int.MinValue
                ? Task.FromResult((object) null)
                : grid.GetRowAsync(b)));

            await rowsTask;

            return rowsTask.Result;
        }).Unwrap();
        #pragma warning restore VSTHRD103
    }

    /// <summary>
    /// Selects and focuses the single row that grid.FindRow returns for e.Value, or clears the
    /// selection when e.Value is null. Incrementing m_currentSelect.Id first makes any key
    /// selection still queued ignore itself, so it cannot overwrite this one later. A value without
    /// a row (int.MinValue) changes nothing, not even the Id.
    /// </summary>
    private void PerformFocusByValue(object sender, FocusByValueEventArgs e)
    {
        grid.DataController.WaitForAsyncEnd();
        if (e.Value == null)
        {
            Dispatcher.Invoke(() =>
            {
                lock (m_currentSelect)
                {
                    m_currentSelect.Id++;
                }

                grid.UnselectAll();
            });

            return;
        }

        // The lookup runs on the calling thread; only the grid changes below go through the
        // dispatcher.
        var handle = grid.FindRow(e.Value);
        if (handle == int.MinValue)
        {
            return;
        }

        Dispatcher.Invoke(() =>
        {
            lock (m_currentSelect)
            {
                m_currentSelect.Id++;
            }

            grid.UnselectAll();
            grid.SelectItem(handle);

            FocusRow(handle);
        });
    }

    /// <summary>
    /// Exports the current view as CSV or XLSX, either to a path the user picks or to a randomly
    /// named file in the temp folder, and optionally starts the file afterwards. It must run on the
    /// UI thread. Any error is logged and shown in an error box.
    /// </summary>
    private void PerformViewExport(object sender, PerformViewExportEventArgs e)
    {
        if (!CheckAccess())
        {
            Dispatcher.Invoke(() => { PerformViewExport(sender, e); });
            return;
        }

        // If ItemsSource is not bound yet, the export re-queues itself at Render priority and
        // checks again each time until it is bound.
        if (grid.ItemsSource == null)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Render,
                new Action(() => { PerformViewExport(sender, e); })); // wait for datasource and retry
            return;
        }

        try
        {
            string fileName;

            if (e.AskForFile)
            {
                var saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                // These defaults apply to any export type other than CSV and XLSX.
                var settingKey = "CSV_EXPORT";
                var fileTypeName = "CSV";
                switch (e.Type)
                {
                    case ViewExportType.CSV:
                    {
                        saveFileDialog.Filter = tr._("CSV Files") + @"(*.csv)|*.csv";
                        settingKey = "CSV_EXPORT";
                        fileTypeName = "CSV";
                        break;
                    }

                    case ViewExportType.XLSX:
                    {
                        saveFileDialog.Filter = tr._("Excel Files") + @"(*.xlsx)|*.xlsx";
                        settingKey = "XLSX_EXPORT";
                        fileTypeName = "XLSX";
                        break;
                    }
                }

                // The last export folder is remembered per connection URI, view id and setting
                // key, so CSV and XLSX exports keep separate folders.
                var defaultPath =
                    ConfigHelper.GetConfigurationFallback(Model?.Addon?.Connection?.URI?.ToString(), Model?.View?.Id,
                        settingKey, true);
                if (!string.IsNullOrEmpty(defaultPath))
                {
                    saveFileDialog.InitialDirectory = defaultPath;
                }

                // ShowDialog returns a nullable bool; cancelling, or a null result, ends the
                // export without writing anything.
                if (saveFileDialog.ShowDialog() != true)
                {
                    return;
                }

                fileName = saveFileDialog.FileName;

                // The folder is stored only when it differs from the remembered one.
                var folder = Path.GetDirectoryName(fileName);
                if (!string.IsNullOrEmpty(folder) && folder != defaultPath)
                {
                    ConfigHelper.SetConfigurationFallback(Model?.Addon?.Connection?.URI?.ToString(), Model?.View?.Id,
                        settingKey, folder);
                }

                Logging.WriteInfo("Exporting view as {0} to {1}...", fileTypeName, fileName);
            }
            else
            {
                // Without a file dialog, the file goes to the temp folder, with an extension
                // matching the type and ".dat" for any other type.
                var extension = ".dat";
                switch (e.Type)
                {
                    case ViewExportType.CSV:
                    {
                        extension = ".csv";
                        break;
                    }

                    case ViewExportType.XLSX:
                    {
                        extension = ".xlsx";
                        break;
                    }
                }

                // The base name comes from the model's DisplayName passed through
                // SaveUserFilename, or is "grid_export" when there is no usable display name.
                var fileNameBase = !string.IsNullOrWhiteSpace(Model?.DisplayName)
                    ? UtilityFunctions.SaveUserFilename(Model.DisplayName)
                    : "grid_export";

                // Appends a five-digit random number (0 to 65534) and an underscore, and draws
                // again while that name exists in the temp folder, for at most 10000 tries. After
                // the last try the name is used even if it exists. Example: base "Orders", draw 42
                // and CSV give "Orders_00042_.csv".
                int counter = 0;
                string nonConflictFileName;
                do
                {
                    nonConflictFileName = fileNameBase + "_" +
                                          string.Format("{0:D5}_", new Random().Next(0, 65535)) + extension;
                    counter++;
                } while (File.Exists(Path.GetTempPath() + nonConflictFileName) && counter < 10000);

                fileName = Path.GetTempPath() + nonConflictFileName;
                Helper.MelveVo.AddTempFile(fileName);
            }

            // Collects the text-column field names for the cell callbacks. The list is empty when
            // ColumnsSource is null.
            m_textCols = grid.ColumnsSource?.OfType<IColumnInfo>().Where(a => a.IsTextColumn()).Select(a => a.FieldName)
                             .ToArray() ??
                         [];

            switch (e.Type)
            {
                case ViewExportType.CSV:
                {
                    // Grouped columns are shown only for the CSV export and hidden again right
                    // after it.
                    view.ShowGroupedColumns = true; // CSV exports grouped columns as group headers
                    CsvExportOptionsEx csvExportSettings = new();
                    // The cell handler is attached only for this one export call.
                    csvExportSettings.CustomizeCell += CustomizeCsvExportCell;
                    view.ExportToCsv(fileName, csvExportSettings);
                    csvExportSettings.CustomizeCell -= CustomizeCsvExportCell;
                    view.ShowGroupedColumns = false;
                    break;
                }

                case ViewExportType.XLSX:
                {
                    m_textCols = grid.ColumnsSource?.OfType<IColumnInfo>().Where(a => a.IsTextColumn())
                                     .Select(a => a.FieldName)
                                     .ToArray() ?? [];

                    XlsxExportOptionsEx xlsxExportSettings = new();
                    xlsxExportSettings.CustomizeCell += CustomizeXlsxExportCell;
                    view.ExportToXlsx(fileName, xlsxExportSettings);
                    xlsxExportSettings.CustomizeCell -= CustomizeXlsxExportCell;
                    m_textCols = null;
                    break;
                }
            }

            // Cleared after either format, so the cell callbacks only see column names during an
            // export.
            m_textCols = null;

            if (!e.OpenFile)
            {
                return;
            }

            // Runs only when e.OpenFile is set; it starts the exported file by its path.
            Process.Start(fileName);
        }
        catch (Exception ex)
        {
            Logging.WriteException(ex);
            Message.ErrorBox(this, ex.Unwrap().Message, tr._("Could not open file"));
        }
    }

    /// <summary>
    /// Cell callback for CSV export. Data cells are aligned to the top, and in text columns every
    /// CR or LF not followed by '=' is replaced by a single space, so the value stays on one CSV
    /// line. Example: "a\r\nb" becomes "a  b", with two spaces, because CR and LF are replaced one
    /// by one. Setting Handled applies the changed value and formatting. A regex error is logged
    /// and the original value kept.
    /// </summary>
    private void CustomizeCsvExportCell(DevExpress.Export.CustomizeCellEventArgs e)
    {
        // Only data-area cells are changed; headers and other areas keep the exporter's defaults.
        if (e.AreaType != DevExpress.Export.SheetAreaType.DataArea)
        {
            return;
        }

        var alignment = new DevExpress.Export.Xl.XlCellAlignment
        {
            VerticalAlignment = DevExpress.Export.Xl.XlVerticalAlignment.Top
        };

        // The raw cell value is read from the grid, so a replaced value is the unformatted string,
        // not the display text.
        if (m_textCols.Contains(e.ColumnFieldName))
        {
            var val = grid.GetCellValue(e.RowHandle, e.ColumnFieldName) as string;
            if (val != null && val.IndexOfAny(['\r', '\n']) >= 0)
            {
                try
                {
                    e.Value = Regex.Replace(val, "[\r\n](?!=)", " ");
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            }
        }

        e.Formatting.Alignment = alignment;
        e.Handled = true;
    }

    /// <summary>
    /// Cell callback for XLSX export. Data cells are aligned to the top, and in text columns each
    /// CRLF pair, or single CR or LF, not followed by '=' becomes Environment.NewLine. Wrapping is
    /// turned on so the lines show inside the cell. Example: "a\rb" becomes "a",
    /// Environment.NewLine, "b".
    /// </summary>
    private void CustomizeXlsxExportCell(DevExpress.Export.CustomizeCellEventArgs e)
    {
        if (e.AreaType != DevExpress.Export.SheetAreaType.DataArea)
        {
            return;
        }

        var alignment = new DevExpress.Export.Xl.XlCellAlignment
        {
            VerticalAlignment = DevExpress.Export.Xl.XlVerticalAlignment.Top
        };

        if (m_textCols.Contains(e.ColumnFieldName))
        {
            var val = grid.GetCellValue(e.RowHandle, e.ColumnFieldName) as string;
            if (val != null && val.IndexOfAny(['\r', '\n']) >= 0)
            {
                try
                {
                    e.Value = Regex.Replace(val, "(\r\n|[\r\n])(?!=)", Environment.NewLine);
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }

                // Wrapping is set for every multi-line value, even if the replacement threw.
                alignment.WrapText = true;
            }
        }

        e.Formatting.Alignment = alignment;
        e.Handled = true;
    }

    /// <summary>
    /// Selection state shared by the selection handlers across threads and guarded by locking this
    /// instance. It also serves as the DelayedExecute key that schedules PerformSelection.
    /// </summary>
    private readonly SelectionData m_currentSelect = new();

    /// <summary>
    /// Queue and generation counter for pending programmatic selections.
    /// </summary>
    private class SelectionData
    {
        /// <summary>
        /// Generation counter. Every selection or focus request increments it, and queued callbacks
        /// compare the id they captured, dropping their work when a newer request has started.
        /// </summary>
        public int Id
        {
            get;
            set;
        }

        /// <summary>
        /// Row handles waiting to be selected by PerformSelection.
        /// </summary>
        public List<int> SelectedItems
        {
            get;
        } = new();

        /// <summary>
        /// Whether the next PerformSelection should focus the first queued handle.
        /// </summary>
        public bool FocusFirstRow
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Selects every row whose e.Key column equals one of e.Values, including rows that are still
    /// loading asynchronously. A new generation id is taken and the queue reset. Then, on the
    /// dispatcher, the selection is cleared and each value is looked up. A handle found at once is
    /// queued directly; a row still loading reaches the queue later through the OperationCompleted
    /// callback. Either way the handle joins SelectedItems and PerformSelection is scheduled, and
    /// any work whose captured id is stale is dropped.
    /// </summary>
    private void ModelPerformSelectByKey(object sender, SelectByKeyEventArgs e)
    {
        int call_id = 0;

        lock (m_currentSelect)
        {
            m_currentSelect.Id++;
            m_currentSelect.SelectedItems.Clear();
            m_currentSelect.FocusFirstRow = e.MoveFocus;
            call_id = m_currentSelect.Id;
        }

        grid.DataController.WaitForAsyncEnd();
        // Aufgrund eines Bugs muss der Aufruf ein Dispatcher.BeginInvoke erfolgen, da es sonst zu einer Exception kommt
        Dispatcher.BeginInvoke(() =>
        {
            lock (m_currentSelect)
            {
                // A newer request has started since this one was queued, so nothing is touched.
                if (m_currentSelect.Id != call_id)
                {
                    return;
                }

                grid.UnselectAll();
            }

            // A null or empty value list leaves the grid with no selection.
            if (e.Values == null || e.Values.Length == 0)
            {
                return;
            }

            foreach (var value in e.Values)
            {
                OperationCompleted action = a =>
                {
                    // Results that are not an int, or are negative, mean no row was found.
                    if (a is not int b || b < 0)
                    {
                        return;
                    }

                    lock (m_currentSelect)
                    {
                        if (m_currentSelect.Id != call_id)
                        {
                            return;
                        }

                        m_currentSelect.SelectedItems.Add(b);

                        m_currentSelect.DelayedExecute(PerformSelection);
                    }
                };
                // The action is handed to the data controller so a row found later, after
                // asynchronous loading, is still queued.
                var handle = grid.DataController.FindRowByValue(e.Key, value, [action]);
                lock (m_currentSelect)
                {
                    if (m_currentSelect.Id != call_id)
                    {
                        continue;
                    }

                    // A negative handle is not queued here; such a row can only reach the queue
                    // through the callback.
                    if (handle < 0)
                    {
                        continue;
                    }

                    m_currentSelect.SelectedItems.Add(handle);
                    m_currentSelect.DelayedExecute(PerformSelection);
                }
            }
        });
    }

    /// <summary>
    /// Queues row handle 0 with focus, then waits for the data source and applies the selection on
    /// the dispatcher. As an async void event handler, any exception is not returned to the raiser.
    /// </summary>
    private async void PerformSelectFirstRow(object sender, EventArgs args)
    {
        var call_id = 0;

        lock (m_currentSelect)
        {
            m_currentSelect.Id++;
            m_currentSelect.SelectedItems.Clear();
            m_currentSelect.SelectedItems.Add(0);
            m_currentSelect.FocusFirstRow = true;

            call_id = m_currentSelect.Id;
        }

        // Polls every 100 ms for as long as the data controller has no list source.
        while (grid?.DataController?.ListSource == null) // Warten auf Datenquelle
        {
            await Task.Delay(100);
        }

        grid.DataController.WaitForAsyncEnd(); // expliziert Warten auf Reloading

        // On the dispatcher, a newer request makes this one return without changes. Otherwise the
        // selection is cleared, running async operations are awaited in 100 ms steps, and the
        // queued handle 0 is selected and focused.
        await Dispatcher.BeginInvoke(new Action(async () =>
        {
            lock (m_currentSelect)
            {
                if (m_currentSelect.Id != call_id)
                {
                    return;
                }

                grid.UnselectAll();
            }

            while (grid.IsAsyncOperationInProgress)
            {
                await Task.Delay(100);
            }

            PerformSelection();
        }));
    }

    /// <summary>
    ///     Gibt den Wert am gewünschten Index zurück.
    /// </summary>
    /// <typeparam name="T">Der Typ des zurückgegebenen Wertes.</typeparam>
    /// <param name="idx">Der Index.</param>
    /// <returns>Der Wert am gewünschten Index.</returns>
    public T GetEntity<T>(int idx) where T : class
    {
        // Returns the row at handle idx converted to T, or null when there is none. If the grid
        // holds only a NotLoadedObject placeholder, the row is requested from the data controller
        // and a wait window is shown while a background task waits for it. If the row is still a
        // placeholder after the wait, null is returned. m_inEntityLoad guards against a nested
        // wait.
        var entityData = grid.GetRow(idx);

        if (entityData == null)
        {
            return null;
        }

        if (entityData is NotLoadedObject)
        {
            if (m_inEntityLoad)
            {
                return null; // Vermeidung von Rekursion (wird für Zeile aufgerufen die noch garnet existiert)
            }

            m_inEntityLoad = true;
            try
            {
                var readyEvent = new ManualResetEvent(false);

                // The load request is queued on the grid dispatcher. Its callback stores the
                // loaded row and signals readyEvent.
                grid.Dispatcher.BeginInvoke(() =>
                {
                    grid.DataController.GetRow(idx, r =>
                    {
                        entityData = r;
                        readyEvent.Set();
                    }, false);
                });

                async Task Stuff()
                {
                    const int maxAttemps = 10;
                    const int sleepTime = 100;
                    var attempts = 0;
                    // The loop ends when the event is signalled, when a reread on the UI thread
                    // finds a loaded row, or after the tenth failed attempt. Each failed wait
                    // takes 100 ms, so the loop lasts at most 11 waits, about 1.1 s, plus the
                    // dispatcher calls.
                    while (!readyEvent.WaitOne(sleepTime) && attempts < maxAttemps)
                    {
                        attempts++;
                        await grid.Dispatcher.InvokeAsync(() => { entityData = grid.GetRow(idx); });
                        if (entityData is not NotLoadedObject)
                        {
                            break;
                        }
                    }
                }

                // The wait runs on the thread pool, and WaitWindow.Show is given that task
                // together with the owner window.
                var task = Task.Run(Stuff);
                // warten
                WaitWindow.Show(new WaitWindowStatus
                {
                    WaitMessage = tr._("Please Wait")
                }, task, ParentWindow.ToIWindow());

                // If only the callback fired, entityData may still hold a placeholder, so the row
                // is read once more.
                if (entityData is NotLoadedObject)
                {
                    // wir müssen das bereits ermittelte Objekt neu holen.
                    entityData = grid.GetRow(idx);
                }

                if (entityData is NotLoadedObject)
                {
                    return null;
                }
            }
            finally
            {
                m_inEntityLoad = false;
            }
        }

        // Conversion to T is left to Helper.ConvertObject.
        return Helper.ConvertObject<T>(entityData);
    }

    /// <summary>
    /// When the grid is grouped, walks up from the row through its parent group rows and expands
    /// each collapsed one, so the focused row can be shown. The walk stops at the first group that
    /// is already expanded, or when there is no parent (InvalidRowHandle). Then the row is focused.
    /// </summary>
    private void FocusRow(int rowHandle)
    {
        var row = rowHandle;
        if (grid.IsGrouped)
        {
            if (row != GridControl.InvalidRowHandle)
            {
                while (true)
                {
                    row = grid.GetParentRowHandle(row);
                    if (row == GridControl.InvalidRowHandle)
                    {
                        break;
                    }

                    if (!grid.IsGroupRowExpanded(row))
                    {
                        grid.ExpandGroupRow(row, true);
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        view.FocusedRowHandle = rowHandle;
    }

    /// <summary>
    ///     Der aktuelle Index. (wird nur im Codebehind von CSTRelationGrid.xaml verwendet)
    /// </summary>
    public int CurrentIndex
    {
        // Returns the focused row handle.
        get => view.FocusedRowHandle;
        set
        {
            // The change is queued, so reading CurrentIndex right after setting it still returns
            // the old handle. Incrementing the Id drops any queued key selection, so it cannot
            // override this one.
            if (view != null)
            {
                view.Dispatcher.BeginInvoke(() =>
                {
                    lock (m_currentSelect)
                    {
                        m_currentSelect.Id++;
                    }

                    grid.UnselectAll();
                    grid.SelectItem(value);
                    FocusRow(value);
                });
            }
        }
    }

    /// <summary>
    ///     Der maximale Index. (wird nur im Codebehind von CSTRelationGrid.xaml verwendet)
    /// </summary>
    public int MaxIndex => grid.DataController.VisibleListSourceRowCount - 1;

    /// <summary>
    ///     Den DependencyProperty welches die aktuell selektierte Items in GridControl enthält.
    /// </summary>
    public bool ShowBorder
    {
        get => (bool) GetValue(ShowBorderProperty);
        set => SetValue(ShowBorderProperty, value);
    }

    /// <summary>
    /// Reacts only to SelectedItemsProperty. Each time a list is assigned, it looks for an
    /// IList&lt;T&gt; interface and stores T, so UpdateSelection adds only items of that type. If
    /// the list implements several IList&lt;T&gt;, the last one found wins. A null or non-generic
    /// list resets the type to object.
    /// </summary>
    private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var changedGrid = (ERPGrid) d;
        if (changedGrid != null && e.Property == SelectedItemsProperty)
        {
            changedGrid.m_selectedItemsType = typeof(object);
            if (e.NewValue != null)
            {
                var ifaceTypes = e.NewValue.GetType().GetInterfaces().Where(a => a.IsGenericType).ToArray();
                foreach (var ifaceType in ifaceTypes)
                {
                    if (ifaceType.GetGenericTypeDefinition() == typeof(IList<>))
                    {
                        changedGrid.m_selectedItemsType = ifaceType.GetGenericArguments()[0];
                    }
                }
            }
        }
    }

    /// <summary>
    ///     Den DependencyProperty welches die aktuell selektierte Items in GridControl enthält.
    /// </summary>
    public IList SelectedItems
    {
        get => (IList) GetValue(SelectedItemsProperty);
        set => SetValue(SelectedItemsProperty, value);
    }

    /// <summary>
    ///     Den DependencyProperty welches anzeigt ob sich im Edit-Modus befindet(Select oder Edit)
    /// </summary>
    public bool EditMode
    {
        get => (bool) GetValue(EditModeProperty);
        set => SetValue(EditModeProperty, value);
    }

    /// <summary>
    ///     Den DependencyProperty welches anzeigt ob der Spaltenwähler angezeigt werden soll oder nicht
    /// </summary>
    public bool AllowColumnChooser
    {
        get => (bool) GetValue(AllowColumnChooserProperty);
        set => SetValue(AllowColumnChooserProperty, value);
    }

    /// <summary>
    ///     Den DependencyProperty welches die aktuell selektierte Items in GridControl enthält.
    /// </summary>
    public EditFormShowMode EditFormShowMode
    {
        get => (EditFormShowMode) GetValue(EditFormShowModeProperty);
        set => SetValue(EditFormShowModeProperty, value);
    }

    /// <summary>
    ///     Den DependencyProperty welches anzeigt ob der Wartedialog angezeigt werden soll oder nicht
    /// </summary>
    public bool ShowWaitIndicator
    {
        get => (bool) GetValue(ShowWaitIndicatorProperty);
        set => SetValue(ShowWaitIndicatorProperty, value);
    }

    /// <summary>
    ///     Den DependencyProperty welches anzeigt ob das Spaltenmenü angezeigt werden soll oder nicht
    /// </summary>
    public bool ShowColumnMenu
    {
        get => (bool) GetValue(ShowColumnMenuProperty);
        set => SetValue(ShowColumnMenuProperty, value);
    }

    /// <summary>
    ///     Den DependencyProperty welches anzeigt das man im Editieren-Modus mit der Tab-Taste aus dem Grid heraustreten kann.
    /// </summary>
    public bool AllowLeaveOnTab
    {
        get => (bool) GetValue(AllowLeaveOnTabProperty);
        set => SetValue(AllowLeaveOnTabProperty, value);
    }

    /// <summary>
    /// Subscribes the summary mirror handlers for as long as the control is loaded. It restores the
    /// saved view configuration from Model, or from a DataContext model if Model is null. Then,
    /// queued on the dispatcher, it binds ItemsSource to the DataContext's DataSource property,
    /// raises DataSourceLoaded and calls the model's OnGridLoaded.
    /// </summary>
    private void erpGrid_Loaded(object sender, RoutedEventArgs e)
    {
        grid.TotalSummary.CollectionChanged += TotalSummary_CollectionChanged;
        grid.GroupSummary.CollectionChanged += GroupSummary_CollectionChanged;

        var model = Model ?? DataContext as ERPGridModelBase;
        if (model != null)
        {
            var viewConfig = model.ViewConfiguration;
            var config = viewConfig?.Configuration;
            if (config != null)
            {
                ViewConfigurationDevexpressHelper.RestoreViewConfiguration(config, erpGrid.grid, model);
            }
        }

        grid.Dispatcher.BeginInvoke(() =>
        {
            var itemsSourceBinding = new Binding("DataSource");
            grid.SetBinding(GridControl.ItemsSourceProperty, itemsSourceBinding);
            DataSourceLoaded?.Invoke(this, EventArgs.Empty);

            model?.OnGridLoaded();
        });
    }

    /// <summary>
    /// Undoes erpGrid_Loaded. The model is taken before queuing, so the queued OnGridUnloaded
    /// reaches the model that was current when the control unloaded; the ItemsSource binding is
    /// cleared in the same queued call.
    /// </summary>
    private void erpGrid_Unloaded(object sender, RoutedEventArgs e)
    {
        grid.TotalSummary.CollectionChanged -= TotalSummary_CollectionChanged;
        grid.GroupSummary.CollectionChanged -= GroupSummary_CollectionChanged;

        var model = Model ?? DataContext as ERPGridModelBase;

        grid.Dispatcher.BeginInvoke(() =>
        {
            model?.OnGridUnloaded();
            BindingOperations.ClearBinding(grid, GridControl.ItemsSourceProperty);
        });
    }

    /// <summary>
    /// Rebuilds GroupSummary as a copy of every TotalSummary item, mapping ShowInColumn to
    /// ShowInGroupColumnFooter. The DataContext model may adjust each item first, and Model is
    /// notified at the end. Refilling GroupSummary raises GroupSummary_CollectionChanged, which
    /// m_inSummaryChanged turns into a no-op.
    /// </summary>
    private void TotalSummary_CollectionChanged(object sender,
        System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        if (m_inSummaryChanged)
        {
            return;
        }

        m_inSummaryChanged = true;
        try
        {
            grid.GroupSummary.Clear();
            foreach (var si in grid.TotalSummary)
            {
                (DataContext as ERPGridModelBase)?.PreprocessSummaryItem(si);

                GridSummaryItemCollection summaryItemCollection = grid.GroupSummary;
                GridSummaryItem summaryItem = new()
                {
                    FieldName = si.FieldName,
                    ShowInGroupColumnFooter = si.ShowInColumn,
                    SummaryType = si.SummaryType,
                    DisplayFormat = si.DisplayFormat,
                    Visible = si.Visible
                };
                summaryItemCollection.Add(summaryItem);
            }

            Model?.OnSummaryChanged();
        }
        finally
        {
            m_inSummaryChanged = false;
        }
    }

    /// <summary>
    /// Mirror of TotalSummary_CollectionChanged: rebuilds TotalSummary from GroupSummary, mapping
    /// ShowInGroupColumnFooter back to ShowInColumn, under the same guard.
    /// </summary>
    private void GroupSummary_CollectionChanged(object sender,
        System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        if (m_inSummaryChanged)
        {
            return;
        }

        m_inSummaryChanged = true;
        try
        {
            grid.TotalSummary.Clear();
            foreach (var si in grid.GroupSummary)
            {
                (DataContext as ERPGridModelBase)?.PreprocessSummaryItem(si);

                GridSummaryItemCollection summaryItemCollection = grid.TotalSummary;
                GridSummaryItem summaryItem = new()
                {
                    FieldName = si.FieldName,
                    ShowInColumn = si.ShowInGroupColumnFooter,
                    SummaryType = si.SummaryType,
                    DisplayFormat = si.DisplayFormat,
                    Visible = si.Visible
                };
                summaryItemCollection.Add(summaryItem);
            }

            Model?.OnSummaryChanged();
        }
        finally
        {
            m_inSummaryChanged = false;
        }
    }

    /// <summary>
    ///     Wird ausgelöst wenn die Datenquelle geladen wurde.
    /// </summary>
    public event EventHandler DataSourceLoaded;

    /// <summary>
    ///     Liefert ein Kindelement des Typs aus dem GridControl zurück.
    /// </summary>
    /// <typeparam name="T">Der Type des Kindelements.</typeparam>
    /// <param name="depObj">Das untere Element.</param>
    /// <returns>Das im Element enthaltende Kindelement.</returns>
    public T GetChildOfType<T>(DependencyObject depObj) where T : class
    {
        // Depth-first search of the visual tree below depObj, which itself is not tested. Each
        // child is checked before its own descendants, and the first match is returned; null when
        // none is found.
        if (depObj == null) return null;

        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
        {
            var child = VisualTreeHelper.GetChild(depObj, i);
            var result = child as T ?? GetChildOfType<T>(child);
            if (result != null)
            {
                return result;
            }
        }

        return null;
    }


    /// <summary>
    /// For cell menus only, it inserts the cell editor's custom context menu items at the top,
    /// followed by a separator. It then adds the model's copy-cell and copy-row commands from item
    /// index 101, preceded by a separator at index 100. Exceptions while building are logged, and
    /// the menu opens with whatever was added.
    /// </summary>
    private void view_ShowGridMenu(object sender, GridMenuEventArgs e)
    {
        try
        {
            if (e.MenuType == GridMenuType.RowCell)
            {
                var customContext = GetChildOfType<ICustomContextMenuControl>(e.TargetElement as LightweightCellEditor);
                var customItems = customContext?.Items?.ToArray();
                // The separator is added at index 0 and each item is then inserted at index i.
                // Example: with two items this gives sep, then i0 before it, then i1 at index 1,
                // so the order is i0, i1, separator.
                if (customItems != null && customItems.Length > 0)
                {
                    // Separator
                    e.Customizations.Add(new InsertBarItemAction
                    {
                        ItemIndex = 0,
                        Item = new BarItemSeparator()
                    });
                    // Items
                    for (var i = 0; i < customItems.Length;
                         i++) // Achtung: ItemIndex muss fortlaufend sein sonst fehlen Items ab einem bestimmten Index
                    {
                        BarItem bi;
                        if (customItems[i].IsSeparator)
                        {
                            bi = new BarItemSeparator();
                        }
                        else
                        {
                            bi = new BarButtonItem {Content = customItems[i].Name, Command = customItems[i].Command};
                            if (customItems[i].Highlight)
                            {
                                bi.ContentTemplate = (DataTemplate) FindResource("HighlightItem");
                            }
                        }

                        e.Customizations.Add(new InsertBarItemAction {ItemIndex = i, Item = bi});
                    }
                }

                if (Model != null)
                {
                    // The column field name is only known for a cell editor target. Copy-cell
                    // commands need it as CommandParameter and are skipped without it.
                    var columnFieldName = string.Empty;
                    if (e.TargetElement is LightweightCellEditor)
                    {
                        columnFieldName = (e.TargetElement as LightweightCellEditor)?.Column?.FieldName;
                    }

                    // CopyCell Methods
                    int itemIndex = 101;
                    // menuIndex remembers where the copy entries start in Customizations, so their
                    // separator can be inserted before them afterwards.
                    int menuIndex = e.Customizations.Count;
                    if (!string.IsNullOrEmpty(columnFieldName) && Model.CopyCellCommands != null &&
                        Model.CopyCellCommands.Any())
                    {
                        var contexts = Model.CopyCellCommands.ToArray();

                        // More than one command goes into a submenu; exactly one is added as a
                        // plain button.
                        if (contexts.Length > 1)
                        {
                            IconBarSubItem subItem = new IconBarSubItem()
                            {
                                Content = tr._("Copy cell"),
                                IconName = "CopyCell"
                            };
                            foreach (var target in contexts)
                            {
                                var bi = new IconBarButtonItem {Content = target.Name};
                                bi.Command = target.Command;
                                bi.IconName = target.IconName;
                                bi.CommandParameter = columnFieldName;
                                subItem.Items.Add(bi);
                            }

                            e.Customizations.Add(new InsertBarItemAction {ItemIndex = itemIndex++, Item = subItem});
                        }
                        else
                        {
                            var target = Model.CopyCellCommands.FirstOrDefault();
                            var bi = new IconBarButtonItem {Content = target.Name};
                            bi.Command = target.Command;
                            bi.IconName = target.IconName;
                            bi.CommandParameter = columnFieldName;
                            e.Customizations.Add(new InsertBarItemAction {ItemIndex = itemIndex++, Item = bi});
                        }
                    }

                    // Copy Methods
                    if (Model.CopyCommands != null && Model.CopyCommands.Any())
                    {
                        var contexts = Model.CopyCommands.ToArray();
                        if (contexts.Length > 1)
                        {
                            IconBarSubItem subItem = new IconBarSubItem()
                            {
                                Content = tr._("Copy Row"),
                                IconName = "CopyRow"
                            };
                            foreach (var target in contexts)
                            {
                                var bi = new IconBarButtonItem {Content = target.Name};
                                bi.Command = target.Command;
                                bi.IconName = target.IconName;
                                subItem.Items.Add(bi);
                            }

                            e.Customizations.Add(new InsertBarItemAction {ItemIndex = itemIndex++, Item = subItem});
                        }
                        else
                        {
                            var target = Model.CopyCommands.FirstOrDefault();
                            var bi = new IconBarButtonItem {Content = target.Name};
                            bi.Command = target.Command;
                            bi.IconName = target.IconName;
                            e.Customizations.Add(new InsertBarItemAction {ItemIndex = itemIndex++, Item = bi});
                        }
                    }

                    // itemIndex is above 101 only when at least one copy entry was added, and only
                    // then is the separator inserted.
                    if (itemIndex > 101)
                    {
                        // Separator vor den Kopiereinträgen
                        e.Customizations.Insert(menuIndex, new InsertBarItemAction
                        {
                            ItemIndex = 100, Item = new BarItemSeparator()
                        });
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Logging.WriteException(ex);
        }
    }

    /// <summary>
    /// Removes every null entry from the Excel-style filter item list and inserts exactly one at
    /// the top. This leaves the list with a single null item, placed first.
    /// </summary>
    private void view_ShowFilterPopup(object sender, FilterPopupEventArgs e)
    {
        if (e.ExcelColumnFilterSettings?.FilterItems != null)
        {
            // remove all null
            while (e.ExcelColumnFilterSettings.FilterItems.Remove(null))
            {
            }

            // add one null at the top
            e.ExcelColumnFilterSettings.FilterItems.Insert(0, null);
        }
    }


    /// <summary>
    /// Suppresses the context menu in edit mode, or when the model reports zero new-context-menu
    /// items. A null model or null item list gives a null count, which does not suppress it.
    /// </summary>
    private void ContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
        e.Handled = Model?.NewContextMenuItems?.Count() == 0 || EditMode;
    }

    /// <summary>
    /// Same rule as ContextMenu_ContextMenuOpening, applied to the popup menu.
    /// </summary>
    private void PopupMenu_Opening(object sender, CancelEventArgs e)
    {
        e.Cancel = Model?.NewContextMenuItems?.Count() == 0 || EditMode;
    }

    /// <summary>
    /// The highlight helper is told whether the cell or its row is selected.
    /// </summary>
    private void CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
    {
        GridControlHighlightHelper.ProcessCustomAppearanceEventArgs(grid, e,
            e.CellSelectionState != SelectionState.None || e.RowSelectionState != SelectionState.None);
    }

    /// <summary>
    /// The highlight helper is told whether the row is selected.
    /// </summary>
    private void CustomRowAppearance(object sender, CustomRowAppearanceEventArgs e)
    {
        GridControlHighlightHelper.ProcessCustomAppearanceEventArgs(grid, e, e.RowSelectionState != SelectionState.None);
    }

    private void grid_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
    {
        UpdateSelection();
    }

    /// <summary>
    ///     Updated die SelectedItmes Collection
    /// </summary>
    public void UpdateSelection()
    {
        // Refills the bound SelectedItems list from the grid's selected row handles. If any
        // selected row is still a NotLoadedObject, the list is left empty for now. Each such row
        // is requested from the data controller, and its load callback schedules another
        // UpdateSelection through m_delayUpdateSelectionObject, so the list fills once the rows
        // arrive. Group rows and items that are not of m_selectedItemsType are skipped.
        var selected = SelectedItems;
        if (selected == null)
        {
            return;
        }

        var selectedRows = grid.GetSelectedRowHandles();
        // The list is cleared before loading is checked, so it never holds a mix of old and new
        // items.
        selected.Clear();
        if (selectedRows == null)
        {
            return;
        }

        var notLoadedCounter = 0;

        foreach (var handle in selectedRows)
        {
            if (grid.DataController.GetRow(handle, r => m_delayUpdateSelectionObject.DelayedExecute(() =>
                {
                    Dispatcher.BeginInvoke(() => { UpdateSelection(); });
                }), false) is NotLoadedObject) // lade Datensatz anoynm nach
            {
                notLoadedCounter++;
            }

            // After the 1001st placeholder the pass stops, and the rest of the selected rows are
            // not requested in this pass.
            if (notLoadedCounter > 1000)
            {
                return;
            }
        }

        if (notLoadedCounter > 0)
        {
            return;
        }

        foreach (var handle in selectedRows)
        {
            if (!grid.IsGroupRowHandle(handle))
            {
                var item = grid.GetRow(handle);

                // wichtig falls ThreadSafeProxy geladen wird
                if (item is ReadonlyThreadSafeProxyForObjectFromAnotherThread proxyObject)
                {
                    item = proxyObject.OriginalRow;
                }

                if (m_selectedItemsType.IsInstanceOfType(item))
                {
                    selected.Add(item);
                }
            }
        }

        // The model is notified only after a full rebuild, not while rows are still loading.
        Model?.OnGridSelectionChanged();
    }

    /// <summary>
    /// Only a change to a selected row matters. The refresh goes through DelayedExecute with a
    /// value of 200 under its own key. The model is notified here even if UpdateSelection returned
    /// early.
    /// </summary>
    private void GridRowChanged(object sender, EventArgs<int> e)
    {
        if (grid.GetSelectedRowHandles().Any(a => a == e.Data))
        {
            m_delaySelectedDataChangedObject.DelayedExecute(200, () =>
            {
                UpdateSelection();
                Model?.OnGridSelectionChanged();
            });
        }
    }


    /// <summary>
    /// A changed filter counts as a view configuration change.
    /// </summary>
    private void grid_FilterChanged(object sender, RoutedEventArgs e)
    {
        OnViewConfigChaned();
    }

    /// <summary>
    /// Walks up the visual parents until one has the given Name; elem itself is not checked.
    /// Returns null when the root is reached without a match.
    /// </summary>
    private FrameworkElement GetParentByName(FrameworkElement elem, string name)
    {
        if (elem == null)
        {
            return null;
        }

        var parent = VisualTreeHelper.GetParent(elem) as FrameworkElement;
        if (parent != null && parent.Name == name)
        {
            return parent;
        }

        return GetParentByName(parent, name);
    }

    /// <summary>
    /// When a TextEditConfirm becomes visible, keyboard focus is queued at Render priority rather
    /// than set at once.
    /// </summary>
    private void textEdit_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        var te = sender as TextEditConfirm;
        if (te != null && te.Visibility == Visibility.Visible)
        {
            Dispatcher.BeginInvoke(() => { Keyboard.Focus(te); }, DispatcherPriority.Render);
        }
    }

    /// <summary>
    /// When focus leaves the editor for an element outside it, or for nothing, the Tag of the
    /// enclosing "CellEditorContainer" element is set to false. Nothing happens if there is no such
    /// parent.
    /// </summary>
    private void textEdit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        var cellEditor = GetParentByName(sender as FrameworkElement, "CellEditorContainer");
        if (cellEditor != null)
        {
            if (e.NewFocus == null ||
                !LayoutHelper.IsChildElementEx((DependencyObject) sender, (DependencyObject) e.NewFocus, false))
            {
                cellEditor.Tag = false;
            }
        }
    }

    /// <summary>
    /// A null value, or one whose text is empty, fails validation with "Value needed".
    /// </summary>
    private void TextEditConfirm_Validate(object sender, ValidationEventArgs e)
    {
        if (string.IsNullOrEmpty(e.Value?.ToString()))
        {
            e.ErrorContent = tr._("Value needed");
            e.IsValid = false;
        }
    }

    /// <summary>
    /// Prefers the DataContext model and falls back to Model, the reverse of erpGrid_Loaded and
    /// erpGrid_Unloaded.
    /// </summary>
    private ERPGridModelBase DataModel => DataContext as ERPGridModelBase ?? Model;

    /// <summary>
    /// Rewrites the filter with GridDateFilterSubstitutor, passing the addon's custom filter
    /// functions, or null when there is no model or addon.
    /// </summary>
    private void grid_SubstituteFilter(object sender, SubstituteFilterEventArgs e)
    {
        if (e.Filter != null)
        {
            var dataModel = DataModel;
            e.Filter = GridDateFilterSubstitutor.Substitute(
                e.Filter, dataModel?.Addon?.CustomFilterFunctions);
        }
    }

    /// <summary>
    /// Ctrl+A outside an active editor is swallowed when the list source has more than 100 rows. Up
    /// to 100 rows, select-all works, and inside an editor the key is left to the editor.
    /// </summary>
    private void grid_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        var grid = sender as GridControl;
        if (grid.View.ActiveEditor == null
            && e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control)
            && e.Key == Key.A)
        {
            if (grid.DataController.ListSourceRowCount > 100) // Entscheidung des Teams, kann geändert werden
            {
                e.Handled = true;
            }
        }
    }

    /// <summary>
    /// Opens the column chooser with a size of 300 by 600 and NaN as both location coordinates.
    /// </summary>
    private void DoShowColumnChooser()
    {
        grid.View.ColumnChooserState = new DefaultColumnChooserState
        {
            Location = new Point(double.NaN, double.NaN), Size = new Size(300, 600)
        };
        view.ShowColumnChooser();
    }

    /// <summary>
    ///     Wird aufgerufen wenn mit der Maus über dem Grid gezoegn wird DOP
    /// </summary>
    private void grid_DragOver(object sender, DragEventArgs e)
    {
        // Drops are refused unless the model allows them. Files are read from "FileContents",
        // otherwise "FileGroupDescriptor", otherwise plain file-drop paths. Copy is offered only
        // if the model accepts the file names, and the event is always marked handled.
        e.Effects = DragDropEffects.None;
        if (Model?.AllowDop == true)
        {
            var outlookData = new OutlookDataObjectWpf(e.Data);
            OutlookDataFile[] dataFiles = null;
            if (e.Data.GetDataPresent("FileContents"))
            {
                dataFiles = (OutlookDataFile[]) outlookData.GetData("FileContents");
            }
            else if (e.Data.GetDataPresent("FileGroupDescriptor"))
            {
                dataFiles = (OutlookDataFile[]) outlookData.GetData("FileGroupDescriptor");
            }
            else if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                dataFiles = GetOutlookDataFiles(e.Data.GetData(DataFormats.FileDrop));
            }

            if (dataFiles != null)
            {
                var fileNames = dataFiles.Select(a => a.FileName).ToArray();
                if (Model.CanDropFiles(fileNames))
                {
                    e.Effects = DragDropEffects.Copy;
                }
            }
        }

        e.Handled = true;
    }

    /// <summary>
    /// Builds OutlookDataFile entries with size and timestamps from dropped file paths. Example: a
    /// path ending in "docs\a.txt" gives FileName "a.txt" with that path as FilePath. Files that
    /// cannot be read are logged and skipped. Returns null when nothing usable is left, which makes
    /// the drag show no effect.
    /// </summary>
    private OutlookDataFile[] GetOutlookDataFiles(object data)
    {
        if (!(data is string[] fileNames) || fileNames.Length == 0)
        {
            return null;
        }

        var result = new List<OutlookDataFile>();
        foreach (var fileName in fileNames)
        {
            try
            {
                var info = new FileInfo(fileName);
                result.Add(new OutlookDataFile
                {
                    FileName = Path.GetFileName(fileName),
                    FilePath = fileName,
                    Size = (ulong) info.Length,
                    CreationTime = info.CreationTime,
                    LastAccessTime = info.LastAccessTime,
                    LastWriteTime = info.LastWriteTime
                });
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }

        return result.Count != 0
            ? result.ToArray()
            : null;
    }

    /// <summary>
    /// Repeats the DragOver checks, so the model's DropFiles receives only files that CanDropFiles
    /// accepted.
    /// </summary>
    private void grid_Drop(object sender, DragEventArgs e)
    {
        if (Model?.AllowDop == true)
        {
            var outlookData = new OutlookDataObjectWpf(e.Data);
            OutlookDataFile[] dataFiles = null;
            if (e.Data.GetDataPresent("FileContents"))
            {
                dataFiles = (OutlookDataFile[]) outlookData.GetData("FileContents");
            }
            else if (e.Data.GetDataPresent("FileGroupDescriptor"))
            {
                dataFiles = (OutlookDataFile[]) outlookData.GetData("FileGroupDescriptor");
            }
            else if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                dataFiles = GetOutlookDataFiles(e.Data.GetData(DataFormats.FileDrop));
            }

            if (dataFiles != null)
            {
                var fileNames = dataFiles.Select(a => a.FileName).ToArray();
                if (Model.CanDropFiles(fileNames))
                {
                    Model.DropFiles(outlookData, dataFiles);
                }
            }
        }
    }

    /// <summary>
    ///     Wird aufgerufen wenn man mit der Maus auf das Datafenster geklickt wird.
    /// </summary>
    /// <param name="sender">Die Maus.</param>
    /// <param name="e">Sonstige Parameter.</param>
    private void grid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        // Records the column under the mouse in the model's SelectedColumn. Clicks that hit no
        // column leave the previous value. A NullReferenceException from hit testing is ignored
        // without logging; other exceptions are logged.
        var tableView = grid.View;
        var model     = DataModel;
        if (tableView != null && model != null)
        {
            try
            {
                var hitInfo = tableView.CalcHitInfo(e.GetPosition(tableView));
                var column  = hitInfo.Column;
                if (column != null)
                {
                    model.SelectedColumn = column as GridColumn;
                }
            }
            catch (NullReferenceException)
            {
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }
    }

    /// <summary>
    /// For a non-empty search string, and only when the column provider supports
    /// ISearchPanelColumnProviderEx, the criteria are built by GridSearchHelper, which also fills
    /// columns with the field names it used. Highlighting is then limited to those fields.
    /// Otherwise the grid's default search stays in place.
    /// </summary>
    private void SearchStringToFilterCriteria(object sender, SearchStringToFilterCriteriaEventArgs e)
    {
        if (!string.IsNullOrEmpty(e.SearchString))
        {
            // Filter only loaded columns
            if (view.SearchControl.ColumnProvider is ISearchPanelColumnProviderEx searchPanelColumnProvider)
            {
                var columns = new HashSet<string>();

                e.Filter = GridSearchHelper.GetCriteriaOperator(searchPanelColumnProvider,
                    view.SearchControl.FilterCondition, e.SearchString, view.SearchControl.ParseMode, columns);

                e.Highlighting = e.Highlighting.Where(a => columns.Contains(a.Field)).ToList();
            }
        }
    }

    private void LightweightCellEditor_ToolTipOpening(object sender, ToolTipEventArgs e)
    {
    }

    /// <summary>
    /// The old model is told at once that it is unloaded. The new one is told it is loaded only if
    /// the control is already loaded; otherwise erpGrid_Loaded does that later.
    /// </summary>
    private void erpGrid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        var oldModel = e.OldValue as ERPGridModelBase;
        if (oldModel != null)
        {
            oldModel.OnGridUnloaded();
        }

        if (IsLoaded)
        {
            var newModel = e.NewValue as ERPGridModelBase;
            if (newModel != null)
            {
                newModel.OnGridLoaded();
            }
        }
    }
}
