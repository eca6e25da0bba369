/*
 * Shows the Workbook bound from the DataContext in the Spreadsheet control and keeps the control's
 * zoom in step with the shared ZoomSettings. A change of Workbook queues UpdateDocument on the
 * dispatcher. UpdateDocument resets the control, drops defined names that fail to parse, appends
 * the workbook's sheets, restores their names and active sheet, and then applies the stored zoom
 * factor. The zoom commands write each new factor back to ZoomSettings, and a sheet switch
 * reapplies it. Failures surface through IsFaulted and ErrorDisplay rather than as exceptions.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MelnoTec.Common;
using DevExpress.Spreadsheet;
using DevExpress.Mvvm;
using DevExpress.Xpf.Spreadsheet;
using System.Windows.Data;
namespace MelnoTec.DMS.ClientPlugin.Preview.Views
{
    /// <summary>
    /// SpreadsheetPreview.xaml
    /// </summary>
    public partial class SpreadsheetPreview : PreviewBase
    {
        /// <summary>
        /// Standard-Konstruktor der Klasse SpreadsheetPreview
        /// </summary>
        public SpreadsheetPreview(ZoomSettings zs) : base(zs)
        {
            InitializeComponent();

            // The built-in step command changes the active view's zoom; the resulting factor is
            // then copied into ZoomSettings so the stored value follows the view.
            ZoomInCommand = new DelegateCommand(() =>
            {
                SpreadsheetUICommand.ViewZoomIn.Execute(Spreadsheet);
                ZoomSettings.ZoomFactor = Spreadsheet.ActiveView.ZoomFactor;
            }, () => SpreadsheetUICommand.ViewZoomIn.CanExecute(Spreadsheet));

            ZoomOutCommand = new DelegateCommand(() =>
            {
                SpreadsheetUICommand.ViewZoomOut.Execute(Spreadsheet);
                ZoomSettings.ZoomFactor = Spreadsheet.ActiveView.ZoomFactor;
            }, () => SpreadsheetUICommand.ViewZoomOut.CanExecute(Spreadsheet));

            // Example: zf 2.0 sets both the view and ZoomSettings to 2. With zf 200 the view is
            // given 200, but ZoomSettings stores 100 because its setter clamps to 0.001–100.
            ZoomCommand = new DelegateCommand<double>((zf) =>
            {
                Spreadsheet.ActiveView.ZoomFactor = (float)zf;
                ZoomSettings.ZoomFactor = (float)zf;
            }, (zf) => Spreadsheet.ActiveView?.ZoomFactor != zf);

            // After a sheet switch, the newly active view gets the stored factor, so the zoom
            // stays the same across sheets.
            Spreadsheet.ActiveSheetChanged += (s, a) =>
            {
                if (Spreadsheet.ActiveView != null) 
                    Spreadsheet.ActiveView.ZoomFactor = ZoomSettings.ZoomFactor;
            };

            // The relative path has no source, so it binds to the inherited DataContext's
            // Workbook; each change triggers the callback below.
            SetBinding(WorkbookProperty, new Binding(nameof(Workbook)));
        }

        /// <summary>
        /// Workbook
        /// </summary>
        public static readonly DependencyProperty WorkbookProperty =
            DependencyProperty.Register(nameof(Workbook), typeof(Workbook), typeof(SpreadsheetPreview),
                new PropertyMetadata(null, (DependencyObject a, DependencyPropertyChangedEventArgs d) =>
                {
                    if (a is SpreadsheetPreview s)
                    {
                        // The update is queued instead of running inside the property callback. It
                        // runs later on the UI thread and reads Workbook at that time.
                        s.Dispatcher.InvokeAsync(() => s.UpdateDocument());
                    }
                }));

        /// <summary>
        /// Workbook
        /// </summary>
        public Workbook Workbook
        {
            get { return (Workbook)GetValue(WorkbookProperty); }
            set { SetValue(WorkbookProperty, value); }
        }

        /// <summary>
        /// Aktualisiert das im Spreadsheet angezeigte Workbook
        /// 
        /// Folgt auf eine Änderung des WorkbookProperty oder bei Statusänderungen (fehlerhaft / OK)
        /// </summary>
        private void UpdateDocument()
        {
            // When already faulted, the spreadsheet content is left as is; only a default error
            // text is supplied if none is set.
            if (IsFaulted)
            {
                if (string.IsNullOrEmpty(ErrorDisplay))
                {
                    ErrorDisplay = MelnoTec.Common.Translator._("Die Pruefung der Dokumenteigenschaften konnte nicht durchgeführt werden.");
                }
            }
            else
            {
                // A fresh document ensures no sheets from a previous workbook remain. Its initial
                // sheet is removed after the append below.
                Spreadsheet.Document.CreateNewDocument();

                if (Workbook != null)
                {
                    // This handler is attached only for the Append and detached after it succeeds.
                    Spreadsheet.DefinedNameConflictResolving += SpreadsheetControl_DefinedNameConflictResolving;
                    Spreadsheet.Options.Copy.KeepSourceThemeColors = true;
                    try
                    {
                        // ToArray takes a snapshot, so names can be removed from
                        // Workbook.DefinedNames while looping. Names whose expression throws or
                        // comes back null are removed from the bound workbook itself before
                        // Append.
                        foreach (var definedName in Workbook.DefinedNames?.ToArray() ?? [])
                        {
                            DevExpress.Spreadsheet.Formulas.ParsedExpression expr = null;
                            try
                            {
                                expr = definedName.ParsedExpression;
                            }
                            catch (Exception e)
                            {
                                Logging.WriteError("Der gegebene benannte Bereich konnte nicht geparst werden: " + (definedName.Name ?? "<Name nicht ermittelt>") + ". Wir entfernen ihn aus dem Workbook", e);
                            }
                            if(expr == null) Workbook.DefinedNames.Remove(definedName);
                        }

                        Spreadsheet.Document.Append(Workbook);

                        // Removing the sheet of the fresh document makes index i in the control
                        // match index i in Workbook. The loop then copies each source sheet name
                        // by that index.
                        Spreadsheet.Document.Worksheets.RemoveAt(0);
                        for (int i = 0; i < Workbook.Worksheets.Count; i++)
                        {
                            Spreadsheet.Document.Worksheets[i].Name = Workbook.Worksheets[i].Name;
                        }
                        Spreadsheet.DefinedNameConflictResolving -= SpreadsheetControl_DefinedNameConflictResolving;
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteError("Fehler beim Anhängen eines alternativen Workbooks im Vorschaufenster", ex);
                        IsFaulted = true;
                        ErrorDisplay = MelnoTec.Common.Translator._("Die Pruefung der Dokumenteigenschaften konnte nicht durchgeführt werden.");
                    }

                    // Versuche zuerst das Aktive Worksheet des Originaldokuments zu aktivieren
                    if (!IsFaulted)
                    {
                        try
                        {
                            // The first sheet whose name differs from the source's active sheet is
                            // activated first, so the assignment by name below switches to another
                            // sheet. With a single sheet nothing is picked. A name not found
                            // throws and is only logged.
                            var defaultWorksheet = Spreadsheet.Document.Worksheets.FirstOrDefault(ws => ws.Name != Workbook.Worksheets.ActiveWorksheet.Name);
                            if (defaultWorksheet != null)
                            {
                                Spreadsheet.Document.Worksheets.ActiveWorksheet = defaultWorksheet;
                            }
                            Spreadsheet.Document.Worksheets.ActiveWorksheet = Spreadsheet.Document.Worksheets[Workbook.Worksheets.ActiveWorksheet.Name];
                        }
                        catch (Exception e)
                        {
                            Logging.WriteException(e);
                        }
                    }
                }
                else
                {
                    // A null Workbook counts as a load failure and gets the generic loading error
                    // text; the zoom is still applied below.
                    IsFaulted = true;
                    ErrorDisplay = Common.WPF.GlobalResources.Texts.LoadingErrorText;
                }

                // This also runs after a failed append, since the catch only sets the fault state.
                UpdateZoomFactor();
            }
        }

        private void SpreadsheetControl_DefinedNameConflictResolving(object sender, DefinedNameConflictResolvingEventArgs e)
        {
            // On a name clash during Append, the name already in the control is kept.
            e.Handled = true;
            e.UseExistingName = true;
        }

        private void UpdateZoomFactor()
        {
            // Right after loading there may be no view yet. The deferred callback at Render
            // priority checks again and does nothing if there is still none.
            if (Spreadsheet.ActiveView == null)
            {
                // ActiveView ist noch nicht gesetzt: Zoomfaktor verzögert setzen
                Spreadsheet.Dispatcher.BeginInvoke(() =>
                {
                    var sheetview = Spreadsheet.ActiveView;
                    if (sheetview != null)
                    {
                        sheetview.ZoomFactor = ZoomSettings.ZoomFactor;
                    }
                }, System.Windows.Threading.DispatcherPriority.Render);
            } else
            {
                Spreadsheet.ActiveView.ZoomFactor = ZoomSettings.ZoomFactor;
            }
        }
        
    }
}
