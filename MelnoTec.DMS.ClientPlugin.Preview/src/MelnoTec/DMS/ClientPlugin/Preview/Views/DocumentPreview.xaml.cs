/*
 * Shows a rich-text document in a read-only WPF preview with zoom, page navigation and a custom
 * context menu. The bound IRichEditDocumentServer is copied into the embedded editor by
 * LoadDocument. LoadDocument runs once the editor has loaded, and again through the dispatcher
 * whenever Document changes; m_documentLoaded keeps the same content from being appended twice.
 * Zoom commands write their mode and factor into the shared ZoomSettings so later loads can
 * restore them, and GetZoomValue derives fit factors from the first section's page size. The
 * context menu keeps only the copy entry and adds the commands supplied by PreviewInfo.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using DevExpress.Mvvm;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.RichEdit;
using DevExpress.Xpf.Spreadsheet;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.API.Native;
using DevExpress.XtraRichEdit.Commands;
using MimeKit;
using NetOffice.OutlookApi.Enums;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;

namespace MelnoTec.DMS.ClientPlugin.Preview.Views
{
    /// <summary>
    /// Interaktionslogik für DocumentPreview.xaml
    /// </summary>
    public partial class DocumentPreview : PreviewBase
    {
        /// <summary>
        /// Registered with DocumentChanged as its callback, so each new document clears the load
        /// flag and schedules a reload.
        /// </summary>
        public static readonly DependencyProperty DocumentProperty = DependencyProperty.Register(nameof(Document),
            typeof(IRichEditDocumentServer),
            typeof(DocumentPreview),
            new PropertyMetadata(null, DocumentChanged));

        /// <summary>
        /// Set once the content of Document has been appended to the editor and cleared by
        /// DocumentChanged, so repeated LoadDocument calls for the same document do not copy it
        /// again.
        /// </summary>
        private bool m_documentLoaded;

        public DocumentPreview(ZoomSettings zs) : base(zs)
        {
            InitializeComponent();

            this.richEdit.Options.HorizontalRuler.Visibility = RichEditRulerVisibility.Hidden;
            this.richEdit.Options.VerticalRuler.Visibility = RichEditRulerVisibility.Hidden;

            // The step-wise zoom commands switch Mode to None and store the factor read back from
            // the active view, so a later load restores exactly this zoom.
            ZoomInCommand = new DelegateCommand(() =>
            {
                RichEditUICommand.ViewZoomIn.Execute(this.richEdit);
                this.ZoomSettings.Mode = ZoomSettings.ZoomMode.None;
                this.ZoomSettings.ZoomFactor = this.ZoomFactor;

            }, () => !richEdit.HasErrors && RichEditUICommand.ViewZoomIn.CanExecute(this.richEdit));

            ZoomOutCommand = new DelegateCommand(() =>
            {
                RichEditUICommand.ViewZoomOut.Execute(this.richEdit);
                this.ZoomSettings.Mode = ZoomSettings.ZoomMode.None;
                this.ZoomSettings.ZoomFactor = this.ZoomFactor;

            }, () => !richEdit.HasErrors && RichEditUICommand.ViewZoomOut.CanExecute(this.richEdit));

            // Takes the factor as double and narrows it to float; it cannot execute while the
            // editor has errors or when the factor equals the current one.
            ZoomCommand = new DelegateCommand<double>((zf) =>
            {
                this.richEdit.ActiveView.ZoomFactor = (float)zf;
                this.ZoomSettings.Mode = ZoomSettings.ZoomMode.None;
                this.ZoomSettings.ZoomFactor = this.ZoomFactor;

            }, (zf) => !richEdit.HasErrors && ZoomFactor != zf);

            // Stores only the mode, not a factor, because LoadDocument recomputes the width factor
            // from the current control size when Mode is PageWidth.
            ZoomPageWidthCommand = new DelegateCommand(() =>
            {
                this.richEdit.ActiveView.ZoomFactor = GetZoomValue(1);
                this.ZoomSettings.Mode = ZoomSettings.ZoomMode.PageWidth;

            }, () => !richEdit.HasErrors && ZoomFactor != GetZoomValue(1));

            ZoomPageCommand = new DelegateCommand(() =>
            {
                this.ZoomFactor = GetZoomValue(0);
                this.ZoomSettings.Mode = ZoomSettings.ZoomMode.Page;

            }, () => !richEdit.HasErrors && ZoomFactor != GetZoomValue(0));

            // Paging delegates to the editor's own page commands and is disabled while the editor
            // reports errors.
            var nextPageCommand = new NextPageCommand(richEdit);
            NextPageCommand = SaveCommand.Create(() => nextPageCommand.Execute(),
                                                 () => !richEdit.HasErrors && nextPageCommand.CanExecute());

            var previousPageCommand = new PreviousPageCommand(richEdit);
            PrevPageCommand = SaveCommand.Create(() => previousPageCommand.Execute(),
                                                 () => !richEdit.HasErrors && previousPageCommand.CanExecute());

            richEdit.ShowCaretInReadOnly = false;

            // LoadDocument returns early until the editor is loaded, so this handler repeats the
            // load once it is.
            richEdit.Loaded += (s, a) =>
            {
                this.LoadDocument();
            };

            richEdit.UpdateUI += (s, a) =>
            {
                try
                {
                    // CurrentPageIndex is zero-based and the exposed page number is one-based, so
                    // index 0 shows as page 1; failures are logged rather than thrown out of the
                    // handler.
                    this.CurrentPage = richEdit.Views.PrintLayoutView.CurrentPageIndex + 1;
                }
                catch (Exception e)
                {
                    Logging.WriteException(e);
                }
            };

            // A binding without a source follows the DataContext, so Document tracks the data
            // context's Document property.
            SetBinding(DocumentProperty, new Binding(nameof(FixedRichEditControl.Document)));

            // IsFaulted mirrors the editor's HasErrors, which the zoom and paging commands also
            // check before they can execute.
            SetBinding(PreviewBase.IsFaultedProperty, new Binding() { Path = new PropertyPath(nameof(FixedRichEditControl.HasErrors)), Source = richEdit });

        }

        private void LoadDocument()
        {
            // Called both from Loaded and, after a Document change, from the dispatcher; before
            // the editor has loaded there is nothing to fill yet.
            if (!richEdit.IsLoaded)
            {
                return;
            }
            // A faulted preview keeps any error text already set and only falls back to the
            // generic message when none exists.
            if (this.IsFaulted)
            {
                if (string.IsNullOrEmpty(this.ErrorDisplay))
                {
                    ErrorDisplay = Translator._("Vorschau nicht möglich");
                }
                return;
            }
            try
            {
                if (this.Document != null)
                {
                    try
                    {
                        // The content is copied into a fresh document between BeginUpdate and
                        // EndUpdate, and the flag is set only after the copy completes.
                        if (!m_documentLoaded)
                        {
                            richEdit.BeginUpdate();
                            richEdit.CreateNewDocument();
                            richEdit.Document.AppendDocumentContent(Document.Document.Range);
                            richEdit.EndUpdate();
                            m_documentLoaded = true;
                        }
                    }
                    catch (Exception e)
                    {
                        Logging.WriteException(e);
                        // SetCurrentValue marks the preview as faulted without removing the
                        // binding to HasErrors set up in the constructor.
                        this.SetCurrentValue(PreviewBase.IsFaultedProperty, true);
                        this.ErrorDisplay = Translator._("Vorschau nicht möglich");
                    }
                }

                // Zoom is reapplied on each load. Page and PageWidth are recomputed for the
                // current control size, and any other mode restores the stored factor.
                if (this.ZoomSettings.Mode == ZoomSettings.ZoomMode.Page)
                {
                    ZoomFactor = GetZoomValue(0);
                }
                else if (this.ZoomSettings.Mode == ZoomSettings.ZoomMode.PageWidth)
                {
                    ZoomFactor = GetZoomValue(1);
                }
                else
                {
                    ZoomFactor = this.ZoomSettings.ZoomFactor;
                }


                // Falls back to 0 pages when the editor has no views.
                this.NumPages = this.richEdit.Views?.PrintLayoutView.PageCount ?? 0;
                if (richEdit.Views != null)
                {
                    richEdit.Views.PrintLayoutView.PageCountChanged += (ss, aa) =>
                      {
                          this.NumPages = richEdit.Views.PrintLayoutView.PageCount;
                      };
                }

                // Moves the caret to the start of the document so the preview opens on the first
                // page.
                var sdc = new StartOfDocumentCommand(richEdit);
                sdc.Execute();
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
            }
        }

        public IRichEditDocumentServer Document
        {
            get { return (IRichEditDocumentServer)GetValue(DocumentProperty); }
            set { SetValue(DocumentProperty, value); }
        }

        private static void DocumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Clears the flag so the new document gets copied and refreshes IsFaulted from
            // HasErrors. LoadDocument is deferred to the dispatcher so it runs after the property
            // change has finished.
            if (d is DocumentPreview r)
            {
                r.m_documentLoaded = false;
                BindingOperations.GetBindingExpression(r, PreviewBase.IsFaultedProperty)?.UpdateTarget();
                r.Dispatcher.BeginInvoke(new Action(r.LoadDocument));
            }
        }

        /// <summary>
        /// Loads a file into a standalone document server that can be assigned to Document. A load
        /// failure is logged and the server is returned anyway, so callers get a non-null value.
        /// </summary>
        public static IRichEditDocumentServer PreloadDocument(string filename)
        {
            var doc = new RichEditDocumentServer();
            try
            {
                doc.LoadDocument(filename);
            }
            catch (Exception e)
            {
                Logging.WriteError("File stream coud not be opened: ", e);
            }
            return doc;
        }

        private float ZoomFactor
        {
            // Returns -1 when there is no active view. In that case the setter does nothing, and
            // it logs any exception the view throws.
            get => this.richEdit.ActiveView?.ZoomFactor ?? -1;
            set
            {
                try
                {
                    if (richEdit.ActiveView != null)
                    {
                        this.richEdit.ActiveView.ZoomFactor = value;
                    }
                }
                catch (Exception e)
                {
                    Logging.WriteException(e);
                }
            }
        }

        /// <summary>
        /// Mode 1 gives fit-to-width, mode 2 fit-to-height, and any other value the smaller of both
        /// so the whole page fits. The page size of the first section is converted from document
        /// units to pixels at the editor's DPI. Before dividing, 20 pixels plus a scrollbar width
        /// are subtracted from the control size. Example: ActualWidth 820, scrollbar 17 and a page
        /// 794 pixels wide give (820 - 20 - 17) / 794, about 0.986. Returns 0 when there are no
        /// sections or the calculation throws.
        /// </summary>
        private float GetZoomValue(int mode)
        {
            if (this.richEdit?.Document?.Sections == null)
            {
                return 0;
            }

            try
            {
                var firstSection = this.richEdit.Document.Sections[0];

                var heightInPixel =
                    DevExpress.Office.Utils.Units.DocumentsToPixels(Convert.ToInt32(firstSection.Page.Height), this.richEdit.DpiY);

                var zoomFactorHeight = ((float)this.ActualHeight - 20f - (float)System.Windows.SystemParameters.ScrollWidth) / heightInPixel;


                var widthInPixel =
                    DevExpress.Office.Utils.Units.DocumentsToPixels(Convert.ToInt32(firstSection.Page.Width), this.richEdit.DpiX);

                var zoomFactorWidth = ((float)this.ActualWidth - 20f - (float)System.Windows.SystemParameters.ScrollWidth) / widthInPixel;

                if (mode == 1)
                {
                    return zoomFactorWidth;
                }

                if (mode == 2)
                {
                    return zoomFactorHeight;
                }

                return Math.Min(zoomFactorHeight, zoomFactorWidth);
            }
            catch
            {
                return 0;
            }

        }

        /// <summary>
        /// Replaces the editor's menu with the copy-selection entry followed by the PreviewInfo
        /// commands, separators included. The copy entry is null if the default menu has none.
        /// </summary>
        private void richEdit_PopupMenuShowing(object sender, PopupMenuShowingEventArgs e)
        {
            var defaultMenu = e.Menu.ItemLinks.OfType<BarButtonItemLink>().FirstOrDefault(a => (a.Item.Command as RichEditUICommand)?.CommandId == RichEditCommandId.CopySelection);
            e.Menu.ItemLinks.Clear();
            e.Menu.ItemLinks.Add(defaultMenu);

            if (this.PreviewInfo?.Commands != null)
            {
                foreach (var a in this.PreviewInfo.Commands)
                {
                    if (a.IsSeparator)
                    {
                        e.Menu.Items.Add(new BarItemSeparator());
                        continue;
                    }

                    var button = new BarButtonItem()
                    {
                        Content = a.DisplayName,
                        Command = new DelegateCommand(() =>
                        {
                            PerformAction(a.PerformAction);
                        }, () =>
                        {
                            return CanPerformAction(a.CanPerformAction);
                        })
                    };

                    button.SetBinding(BarItem.IsVisibleProperty, new Binding() { Source = button, Path = new PropertyPath(nameof(BarButtonItem.IsVisibleProperty)), Mode = BindingMode.OneWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

                    e.Menu.Items.Add(button);
                }
            }
        }

        /// <summary>
        /// A null action does nothing; exceptions from the action are logged instead of reaching
        /// the menu.
        /// </summary>
        private void PerformAction(Action<IPreviewActionParameter> action)
        {
            if (action != null)
            {
                var para = GetPreviewActionParameter();

                try
                {
                    action.Invoke(para);
                }
                catch (Exception e)
                {
                    Logging.WriteException(e);
                }
            }
        }

        /// <summary>
        /// A missing predicate means the command is enabled; exceptions from the predicate
        /// propagate to the caller.
        /// </summary>
        private bool CanPerformAction(Func<IPreviewActionParameter, bool> func)
        {
            if (func != null)
            {
                var para = GetPreviewActionParameter();
                return func.Invoke(para);
            }
            return true;
        }

        /// <summary>
        /// Builds a new parameter on each call with the currently selected text, so actions and
        /// predicates see the selection as it is when they run.
        /// </summary>
        private IPreviewActionParameter GetPreviewActionParameter()
        {
            var para = new PreviewActionParameter();
            para.SetSelectedText(this.richEdit?.Document?.GetText(this.richEdit?.Document?.Selection));

            return para;
        }
    }
}
