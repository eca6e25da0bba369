/*
 * Shows a rich-text document in a DevExpress RichEdit control inside a preview view, and adds a
 * PDF presenter whose redraws can be paused. When the Document dependency property changes, the
 * loaded flag is reset and LoadDocument is queued on the dispatcher. LoadDocument copies the
 * source content into a new document of the control's own, then applies the zoom mode from the
 * shared ZoomSettings once a view exists. Zoom commands first move the caret to the last document
 * position seen under the mouse, then write the resulting mode or factor back to ZoomSettings. The
 * context menu is rebuilt to hold the copy item plus the commands supplied through PreviewInfo.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Shapes;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Preview.Models;
using DevExpress.Mvvm;
using DevExpress.Office.Utils;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.RichEdit;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.API.Native;
using BarButtonItemLink = DevExpress.Xpf.Bars.BarButtonItemLink;
using Control = System.Windows.Controls.Control;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using NextPageCommand = DevExpress.XtraRichEdit.Commands.NextPageCommand;
using PreviousPageCommand = DevExpress.XtraRichEdit.Commands.PreviousPageCommand;
using DevExpress.XtraRichEdit.Commands;

namespace MelnoTec.DMS.ClientPlugin.Preview.Views
{
    /// <summary>
    /// Interaction logic for MailPreview.xaml
    /// </summary>
    internal partial class MailPreview : PreviewBase
    {
        #region Constructor/Destructors

        /// <summary>
        /// Hides both rulers, builds the zoom and page commands, and wires loading so that both the
        /// control's Loaded event and a Document change lead to LoadDocument.
        /// </summary>
        public MailPreview(ZoomSettings zs) : base(zs)
        {
            InitializeComponent();
            richEdit.Options.HorizontalRuler.Visibility = RichEditRulerVisibility.Hidden;
            richEdit.Options.VerticalRuler.Visibility = RichEditRulerVisibility.Hidden;

            // init zoom commands.
            ZoomInCommand = new DelegateCommand(() =>
            {
                // Moves the caret to the position recorded by richEdit_MouseMove and then clears
                // it, so each recorded position is used by one zoom only, until the mouse moves
                // again.
                if (this.m_lastDocPos != null)
                {
                    richEdit.Document.CaretPosition = this.m_lastDocPos;
                    m_lastDocPos = null;
                }
                RichEditUICommand.ViewZoomIn.Execute(richEdit);
                // A manual zoom drops any fit mode and stores the factor read back from the active
                // view, so a later LoadDocument reapplies this exact factor through the else
                // branch of afterFileLoad.
                this.ZoomSettings.Mode = MelnoTec.DMS.ClientPlugin.Preview.ZoomSettings.ZoomMode.None;
                this.ZoomSettings.ZoomFactor = ZoomFactor;
            }, () => !richEdit.HasErrors && RichEditUICommand.ViewZoomIn.CanExecute(richEdit));

            ZoomOutCommand = new DelegateCommand(() =>
            {
                if (this.m_lastDocPos != null)
                {
                    richEdit.Document.CaretPosition = this.m_lastDocPos;
                    m_lastDocPos = null;
                }
                RichEditUICommand.ViewZoomOut.Execute(richEdit);
                this.ZoomSettings.Mode = MelnoTec.DMS.ClientPlugin.Preview.ZoomSettings.ZoomMode.None;
                this.ZoomSettings.ZoomFactor = ZoomFactor;
            }, () => !richEdit.HasErrors && RichEditUICommand.ViewZoomOut.CanExecute(richEdit));

            // The requested factor arrives as a double and is cast to float; the command is
            // disabled when the view already has that factor.
            ZoomCommand = new DelegateCommand<double>((zf) =>
            {
                if (this.m_lastDocPos != null)
                {
                    richEdit.Document.CaretPosition = this.m_lastDocPos;
                    m_lastDocPos = null;
                }
                richEdit.ActiveView.ZoomFactor = (float)zf;
                this.ZoomSettings.Mode = MelnoTec.DMS.ClientPlugin.Preview.ZoomSettings.ZoomMode.None;
                this.ZoomSettings.ZoomFactor = ZoomFactor;
            }, (zf) => !richEdit.HasErrors && ZoomFactor != zf);

            ZoomPageWidthCommand = new DelegateCommand(() =>
            {
                if (this.m_lastDocPos != null)
                {
                    richEdit.Document.CaretPosition = this.m_lastDocPos;
                    m_lastDocPos = null;
                }
                // GetZoomValue(1) fits the page width. Only the mode is stored, not the factor, so
                // the next load recomputes the fit for the control's size at that time.
                richEdit.ActiveView.ZoomFactor = GetZoomValue(1);
                this.ZoomSettings.Mode = MelnoTec.DMS.ClientPlugin.Preview.ZoomSettings.ZoomMode.PageWidth;
            }, () => !richEdit.HasErrors && ZoomFactor != GetZoomValue(1));

            ZoomPageCommand = new DelegateCommand(() =>
            {
                if (this.m_lastDocPos != null)
                {
                    richEdit.Document.CaretPosition = this.m_lastDocPos;
                    m_lastDocPos = null;
                }
                richEdit.ActiveView.ZoomFactor = GetZoomValue(0);
                this.ZoomSettings.Mode = MelnoTec.DMS.ClientPlugin.Preview.ZoomSettings.ZoomMode.Page;
            }, () => !richEdit.HasErrors && ZoomFactor != GetZoomValue(0));

            // init page navigation commands.
            var nextPageCommand = new NextPageCommand(this.richEdit);
            // Each DevExpress navigation command is created once and shared by its Execute and
            // CanExecute delegates.
            NextPageCommand = SaveCommand.Create(() => nextPageCommand.Execute(), () => !richEdit.HasErrors && nextPageCommand.CanExecute());

            var prevPageCommand = new PreviousPageCommand(this.richEdit);
            PrevPageCommand = SaveCommand.Create(() => prevPageCommand.Execute(), () => !richEdit.HasErrors && prevPageCommand.CanExecute());

            // update current page and controls
            this.richEdit.UpdateUI += (object sender, EventArgs args) =>
                {
                    try
                    {
                        // CurrentPageIndex is zero-based, while CurrentPage counts from 1.
                        // Exceptions here, for example before the print layout view is ready, are
                        // logged and leave CurrentPage unchanged.
                        this.CurrentPage = this.richEdit.Views.PrintLayoutView.CurrentPageIndex + 1;
                    }
                    catch(Exception ex)
                    {
                        Logging.WriteException(ex);
                    }
                };

            // Registers the model's provider with the control's URI stream service before any
            // content is loaded.
            richEdit.GetService<DevExpress.Office.Services.IUriStreamService>().RegisterProvider(new MailPreviewModel.EmptyUriStreamProvider());

            this.richEdit.ShowCaretInReadOnly = false;
            this.richEdit.Loaded += (sender, args) =>
                {
                    // Loaded and DocumentChanged may both reach LoadDocument; m_documentLoaded
                    // keeps the content from being copied twice.
                    this.LoadDocument();
                };

            // Binds Document to the Document property of the DataContext, so a new model value
            // arrives through DocumentChanged.
            this.SetBinding(MailPreview.DocumentProperty, new Binding(nameof(this.Document)));

            // IsFaulted mirrors richEdit.HasErrors. DocumentChanged refreshes this target by hand,
            // and LoadDocument overrides it with SetCurrentValue when loading fails.
            this.SetBinding(IsFaultedProperty, new Binding()
            {
                Path = new PropertyPath("HasErrors", new object[] { }),
                Source = this.richEdit
            });
        }

        #endregion Constructor/Destructors

        #region Props/Fields

        /// <summary>
        /// Document position last found under the mouse; consumed and cleared by the first zoom
        /// command that runs after it is set.
        /// </summary>
        private DocumentPosition m_lastDocPos = null;
        /// <summary>
        /// True once the current Document's content has been copied into the control; reset
        /// whenever Document changes.
        /// </summary>
        private bool m_documentLoaded = false;

        public static readonly DependencyProperty DocumentProperty =
            DependencyProperty.Register("Document",
            typeof(IRichEditDocumentServer),
            typeof(MailPreview),
            new PropertyMetadata(null, MailPreview.DocumentChanged));

        public IRichEditDocumentServer Document
        {
            get
            {
                return (IRichEditDocumentServer)this.GetValue(DocumentProperty);
            }
            set
            {
                this.SetValue(DocumentProperty, value);
            }
        }

        private static void DocumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Clears the loaded flag so the new source is copied, and refreshes IsFaulted from
            // HasErrors. The load itself is queued with BeginInvoke, so it runs after this
            // callback instead of inside it.
            if (d is MailPreview thisView)
            {
                thisView.m_documentLoaded = false;
                BindingOperations.GetBindingExpression(thisView, IsFaultedProperty)?.UpdateTarget();
                thisView.Dispatcher.BeginInvoke(new Action(thisView.LoadDocument));
            }
        }

        private float ZoomFactor
        {
            get
            {
                // Yields -1 when there is no active view, so the zoom CanExecute checks compare
                // against a value no real factor has.
                return richEdit.ActiveView?.ZoomFactor ?? -1;
            }
            set
            {
                // Failures setting the factor are logged and swallowed; the view keeps its
                // previous zoom.
                try
                {
                    richEdit.ActiveView.ZoomFactor = value;
                }
                catch(Exception ex)
                {
                    Logging.WriteException(ex);
                }
            }
        }

        #endregion Props/Fields

        #region Private Methods

        /// <summary>
        /// When faulted, only ensures a default translated error text without replacing an existing
        /// one. Otherwise copies the document once and then reapplies the zoom mode; that second
        /// step runs on every call, even when the content was already loaded.
        /// </summary>
        private void LoadDocument()
        {
            if (this.IsFaulted)
            {
                if (string.IsNullOrEmpty(this.ErrorDisplay))
                {
                    this.ErrorDisplay = Translator._("Das Dokument steht derzeit nicht zur Verfügung!", Array.Empty<object>());
                }
            }
            else
            {
                try
                {
                    if (this.Document != null)
                    {
                        try
                        {
                            if (!this.m_documentLoaded)
                            {
                                richEdit.BeginUpdate();

                                // A fresh document keeps the content from being appended to the
                                // previous one. The stored mouse position is cleared because it
                                // pointed into the discarded document.
                                richEdit.CreateNewDocument(false);
                                this.m_lastDocPos = null;
                                richEdit.Document.AppendDocumentContent(this.Document.Document.Range);

                                // The whole source Range is copied, and the caret starts at the
                                // beginning before updates resume with EndUpdate.
                                richEdit.Document.CaretPosition = richEdit.Document.Range.Start;
                                richEdit.EndUpdate();

                                this.m_documentLoaded = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            Logging.WriteException(ex);
                            // SetCurrentValue marks the view faulted without removing the
                            // HasErrors binding; a translated load-failure message is shown.
                            this.SetCurrentValue(IsFaultedProperty, true);
                            this.ErrorDisplay = Translator._("DocX-Dokument konnte nicht geladen werden!", Array.Empty<object>());
                        }
                    }

                    // -- Begin Synchronize Viewmode on first load. --
                    Action afterFileLoad = () =>
                    {
                        if (this.ZoomSettings.Mode == MelnoTec.DMS.ClientPlugin.Preview.ZoomSettings.ZoomMode.Page)
                        {
                            this.ZoomFactor = GetZoomValue(0);
                        }
                        else if (this.ZoomSettings.Mode == MelnoTec.DMS.ClientPlugin.Preview.ZoomSettings.ZoomMode.PageWidth)
                        {
                            this.ZoomFactor = GetZoomValue(1);
                        }
                        else
                        {
                            this.ZoomFactor = this.ZoomSettings.ZoomFactor;
                        }
                        this.NumPages = this.richEdit.Views.PrintLayoutView.PageCount;
                        this.richEdit.Views.PrintLayoutView.PageCountChanged += (object ss, EventArgs aa) =>
                            {
                                this.NumPages = this.richEdit.Views.PrintLayoutView.PageCount;
                            };
                        new StartOfDocumentCommand(richEdit).Execute();
                    };

                    // Zoom and page counts need an active view; if none exists yet, the sync is
                    // deferred until ActiveViewChanged fires.
                    if (this.richEdit.ActiveView != null)
                    {
                        afterFileLoad();
                    }
                    else
                    {
                        this.richEdit.ActiveViewChanged += (object ss, EventArgs aa) =>
                            {
                                afterFileLoad();
                            };
                    }
                    // -- End Synchronize Viewmode on first load. --
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            }
        }

        /// <summary>
        /// Mode 1 returns the width fit, mode 2 the height fit, and any other value the smaller of
        /// the two, so the whole page is visible. Only the first section's page size is used.
        /// Example: a page 816 px wide in a 1000 px wide control with a 17 px scroll bar gives
        /// (1000 - 20 - 17) / 816 ≈ 1.18.
        /// </summary>
        private float GetZoomValue(int mode)
        {
            if(this.richEdit?.Document?.Sections?.Any() != true)
            {
                // Without sections there is no page size to fit, so 0 is returned, as it also is
                // for any exception below.
                return 0;
            }
            try
            {
                Section section = this.richEdit.Document.Sections[0];
                int pageHeightInPixels = Units.DocumentsToPixels(Convert.ToInt32(section.Page.Height), this.richEdit.DpiY);
                float vZoomValue = (float)(this.ActualHeight - 20 - SystemParameters.ScrollWidth) / (pageHeightInPixels);
                int pageWidthInPixels = Units.DocumentsToPixels(Convert.ToInt32(section.Page.Width), this.richEdit.DpiX); ;
                float hZoomValue = (float)(this.ActualWidth - 20 - SystemParameters.ScrollWidth) / (pageWidthInPixels);
                if (mode == 1)
                {
                    return hZoomValue;
                }
                else if (mode == 2)
                {
                    return vZoomValue;
                }
                return Math.Min(vZoomValue, hZoomValue);
            }
            catch
            {
                return 0;
            }
        }

        private void richEdit_PopupMenuShowing(object sender, DevExpress.Xpf.RichEdit.PopupMenuShowingEventArgs e)
        {
            // Keeps only the built-in item whose command is CopySelection, then appends the
            // preview actions after it.
            var copyCmd = e.Menu.ItemLinks.OfType<BarButtonItemLink>().FirstOrDefault(a => (a.Item.Command as RichEditUICommand)?.CommandId == RichEditCommandId.CopySelection);
            e.Menu.ItemLinks.Clear();
            e.Menu.ItemLinks.Add(copyCmd);
            if (PreviewInfo?.Commands != null)
            {
                foreach (var action in PreviewInfo.Commands)
                {
                    // Separator entries become menu separators and produce no button.
                    if (action.IsSeparator)
                    {
                        e.Menu.Items.Add(new BarItemSeparator());
                        continue;
                    }
                    // Each action gets a fresh DelegateCommand that builds a new parameter on
                    // every call. The button's visibility is bound to its IsEnabled, so actions
                    // whose check fails are hidden rather than greyed out.
                    var btn = new BarButtonItem()
                    {
                        Content = action.DisplayName,
                        Command = new DelegateCommand(() => PerformAction(action.PerformAction), () => CanPerformAction(action.CanPerformAction))
                    };
                    btn.SetBinding(BarItem.IsVisibleProperty, new Binding()
                    {
                        Source = btn,
                        Path = new PropertyPath("IsEnabled", new object[] { }),
                        Mode = BindingMode.OneWay,
                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                    });
                    e.Menu.Items.Add(btn);
                }
            }
        }

        private void PerformAction(Action<IPreviewActionParameter> action)
        {
            // A null action makes the menu entry do nothing.
            if (action != null)
            {
                var p = GetPreviewActionParameter();
                action.Invoke(p);
            }
        }

        private bool CanPerformAction(Func<IPreviewActionParameter, bool> func)
        {
            if (func != null)
            {
                var p = GetPreviewActionParameter();
                return func.Invoke(p);
            }
            // A null predicate means the action is always enabled.
            return true;
        }

        private IPreviewActionParameter GetPreviewActionParameter()
        {
            var parameter = new PreviewActionParameter();
            // The parameter carries the text of the control's current selection.
            parameter.SetSelectedText(richEdit?.Document?.GetText(richEdit?.Document?.Selection));
            return parameter;
        }

        private void richEdit_MouseLeave(object sender, MouseEventArgs e)
        {
        }
        private void richEdit_MouseMove(object sender, MouseEventArgs e)
        {
            var position = e.GetPosition(richEdit);
            // Converts the mouse position from pixels to document units with the control's DPI in
            // each direction, the units GetPositionFromPoint is given here.
            var weirdPoint = new PointF((float)Units.PixelsToDocuments(position.X, this.richEdit.DpiX), (float)Units.PixelsToDocuments(position.Y, this.richEdit.DpiY));
            var docPos = this.richEdit.GetPositionFromPoint(weirdPoint);
            // Only hits are stored, so moving over an empty area keeps the last recorded position.
            if (docPos != null)
            {
                this.m_lastDocPos = docPos;
            }
        }
        #endregion Private Methods
    }

    /// <summary>
    /// PDF presenter whose internal updates can be suspended. While DisableUpdates is in effect,
    /// UpdateInternal calls are skipped, not queued, and EnableUpdates then calls Update once to
    /// catch up.
    /// </summary>
    public class PdfPresenterControlEx : DevExpress.Xpf.PdfViewer.PdfPresenterControl
    {
        private bool m_updatesEnabled = true;

        public PdfPresenterControlEx()
        {

        }

        public void DisableUpdates()
        {
            this.m_updatesEnabled = false;
        }

        public void EnableUpdates()
        {
            this.m_updatesEnabled = true;
            this.Update();
        }

        protected override void UpdateInternal()
        {
            if (this.m_updatesEnabled)
                base.UpdateInternal();
        }
    }
}
