/*
 * Hosts a PDF viewer (pdfCtrl) and maps the preview's zoom, paging, rotation and context-menu
 * commands onto it. It shows external IPreviewSelection items as text-markup annotations and
 * paints highlights for search words. Highlighting runs per IPreviewInfo: UpdateHighlighting
 * cancels the previous run and starts FindHighlights on the thread pool. FindHighlights streams
 * words from LoadPdfWords through a concurrent queue and publishes finished pages into
 * m_highlights, completing any waiters in m_loadTasks. ApplyHighlighting awaits GetHighlights for
 * a page and adds the annotations on the dispatcher, recording the page in m_loadedHighlights,
 * which prev/next navigation then walks. World coordinates stack all pages top to bottom, so a
 * page's Y offset is the sum of the rotation-aware heights of the pages before it.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using DevExpress.Data;
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using DevExpress.Pdf;
using DevExpress.Pdf.Native;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.DocumentViewer;
using DevExpress.Xpf.PdfViewer;

using Color = System.Windows.Media.Color;

namespace MelnoTec.DMS.ClientPlugin.Preview.Views
{
    /// <summary>
    /// Interaction logic for PdfPreview.xaml
    /// </summary>
    public partial class PdfPreview : PreviewBase
    {
        #region fields

        /// <summary>
        /// External selections to show as annotations; when this is an ObservableCollection the
        /// control listens to its changes until the document closes or the preview info changes.
        /// </summary>
        private IEnumerable<IPreviewSelection>  m_previewSelection;
        /// <summary>
        /// Position where the user last ended a text selection; prev/next navigation starts from it
        /// when no highlight is selected.
        /// </summary>
        private PdfDocumentPosition             m_userSelection;
        private IHighlighting                   m_highlighting;
        /// <summary>
        /// Power-of-one-half factor that keeps every page at or below 1700 units on each side. The
        /// viewer zoom is always the user zoom times this, and ZoomSettings keeps the unscaled user
        /// value.
        /// </summary>
        private double                          m_subScale = 1d;

        /// <summary>
        /// Key object for DelayedExecute, so that page changes arriving in quick succession
        /// collapse into one highlight load.
        /// </summary>
        private object                              m_delayedExecute     = new object();
        /// <summary>
        /// Binary lock around reading and replacing m_hlControl, so a token is never handed out
        /// from a source that is being disposed.
        /// </summary>
        private SemaphoreSlim                       m_ctLock             = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Token source of the current highlight run; null when no run exists, in which case
        /// GetHighlightLoadingToken yields CancellationToken.None.
        /// </summary>
        private CancellationTokenSource             m_hlControl          = null;
        /// <summary>
        /// Page number to "has matches" for the current run; the matcher writes true for pages with
        /// hits and false for pages found empty, and navigation reads it to skip pages.
        /// </summary>
        private ConcurrentDictionary<int, bool>     m_highlightMap       = new ConcurrentDictionary<int, bool>();
        /// <summary>
        /// Signals the first published page with hits (true), the end of a run without any (false),
        /// or cancellation when a newer run starts; DocumentLoaded waits on it for JumpToFirst.
        /// </summary>
        private TaskCompletionSource<bool>          m_firstHighlightFoundTask = new TaskCompletionSource<bool>();

        /// <summary>
        /// Guards m_loadTasks and m_highlights, which the matcher thread and UI-side callers share.
        /// </summary>
        private object                              m_hlLock             = new object();
        /// <summary>
        /// Pending requests for pages the matcher has not reached yet; one shared completion source
        /// per page, completed and removed when that page is published.
        /// </summary>
        private Dictionary<int, TaskCompletionSource<IEnumerable<HighlightMatch>>> 
                                                    m_loadTasks          = new Dictionary<int, TaskCompletionSource<IEnumerable<HighlightMatch>>>();
        /// <summary>
        /// Published match lists per page for the current run; pages without hits hold an empty
        /// array.
        /// </summary>
        private Dictionary<int, IEnumerable<HighlightMatch>>
                                                    m_highlights         = new Dictionary<int, IEnumerable<HighlightMatch>>();
        /// <summary>
        /// Pages whose highlights have already been requested for the viewer, with their matches in
        /// reading order; navigation indexes into these lists.
        /// </summary>
        private Dictionary<int, List<HighlightMatch>>
                                                    m_loadedHighlights   = new Dictionary<int, List<HighlightMatch>>();

        /// <summary>
        /// Highlight last jumped to or focused; prev/next move relative to it and fall back to the
        /// user selection or page start when it is null.
        /// </summary>
        private HighlightMatch m_selectedHighlight;


        /// <summary>
        /// Cache of normalized page rotations keyed by page number, filled lazily by
        /// GetPageRotation.
        /// </summary>
        private Dictionary<int, double>             m_pageRotation       = new Dictionary<int,double>();
        #endregion

        #region Constructors

        public PdfPreview(ZoomSettings zs)
            : base(zs)
        {
            InitializeComponent();
            this.pdfCtrl.CacheSize = 1;

            // Zooming in goes through the viewer's own command, then the resulting factor is
            // divided back by m_subScale so ZoomSettings stores the user-level factor. The
            // can-execute check caps user zoom below 4.
            this.ZoomInCommand = new DelegateCommand(() =>
            {
                this.pdfCtrl.ZoomInCommand.Execute(null);
                this.ZoomSettings.Mode = ZoomSettings.ZoomMode.None;
                this.ZoomSettings.ZoomFactor = (float)(this.pdfCtrl.ZoomFactor / m_subScale);
            },
            () => { return this.pdfCtrl.ZoomInCommand.CanExecute(null) && (this.pdfCtrl.ZoomFactor / m_subScale) < 4d; }
            );

            this.ZoomOutCommand = new DelegateCommand(() =>
            {
                this.pdfCtrl.ZoomOutCommand.Execute(null);
                this.ZoomSettings.Mode = ZoomSettings.ZoomMode.None;
                this.ZoomSettings.ZoomFactor = (float)(this.pdfCtrl.ZoomFactor / m_subScale);
            },
            () => { return this.pdfCtrl.ZoomOutCommand.CanExecute(null); }
            );

            // zf is a user-level factor; with m_subScale 0.5 and zf 2 the viewer gets 1.0. The
            // command is enabled only if zf differs from the current user factor and is at most 4.
            this.ZoomCommand = new DelegateCommand<double>((zf) =>
                {
                this.pdfCtrl.ZoomFactor = zf * m_subScale;
                this.ZoomSettings.Mode = ZoomSettings.ZoomMode.None;
                this.ZoomSettings.ZoomFactor = (float)zf;
            },
            (zf) => { return (this.pdfCtrl.ZoomFactor / m_subScale) != zf && zf <= 4d; }
            );

            // The mode is stored in ZoomSettings so DocumentLoaded can reapply it to the next
            // document.
            this.ZoomPageWidthCommand = new DelegateCommand(() =>
            {
                this.pdfCtrl.SetZoomModeCommand.Execute(ZoomMode.FitToWidth);
                this.ZoomSettings.Mode = ZoomSettings.ZoomMode.PageWidth;

            },
            () => { return this.pdfCtrl.SetZoomModeCommand.CanExecute(ZoomMode.FitToWidth); }
            );

            this.ZoomPageCommand = new DelegateCommand(() =>
            {
                this.pdfCtrl.SetZoomModeCommand.Execute(ZoomMode.PageLevel);
                this.ZoomSettings.Mode = ZoomSettings.ZoomMode.Page;
            },
            () => { return this.pdfCtrl.SetZoomModeCommand.CanExecute(ZoomMode.PageLevel); }
            );


            // pdf control member
            this.pdfCtrl.DocumentLoaded += (s, a) =>
            {
                try
                {
                    // Applied-page state belongs to the previous document's annotations, so it is
                    // reset before the current page is highlighted again.
                    m_loadedHighlights.Clear();
                    // This reuses the running highlight job's token instead of restarting
                    // matching, so loading a document only applies results of the run already in
                    // progress.
                    CancellationToken ct = GetHighlightLoadingToken();
                    ApplyHighlighting(ct).ContinueWith((r) =>
                    {
                        if (!ct.IsCancellationRequested)
                        {
                            // With JumpToFirst, the first match is selected once the matcher
                            // reports that a page with hits exists.
                            if (m_highlighting?.JumpToFirst == true)
                            {
                                m_firstHighlightFoundTask.Task.ContinueWith((fhft) =>
                                {
                                    if (fhft.IsCompleted)
                                    {
                                        // Navigation runs on the UI thread at idle priority;
                                        // clearing m_selectedHighlight makes NextHighlightExecute
                                        // start at the current page's first match, or the next
                                        // page that has hits.
                                        this.pdfCtrl.Dispatcher.InvokeAsync(() =>
                                        {
                                            m_selectedHighlight = null;
                                            NextHighlightExecute();
                                        }, DispatcherPriority.ApplicationIdle);
                                    }
                                });
                            }
                        }
                    });

                    // m_subScale restarts at 1 and is halved until the current page fits 1700
                    // units; since it is never raised again, the largest page decides. Example: a
                    // 4000 x 3000 page gives 1 -> 0.5 (2000) -> 0.25 (1000).
                    m_subScale = 1;
                    foreach (IPdfPage pg in this.pdfCtrl.Document.Pages)
                    {
                        while ((pg.PageArea.Area.Width * m_subScale > 1700.0 || pg.PageArea.Area.Height * m_subScale > 1700.0))
                        {
                            m_subScale = m_subScale / 2;
                        }
                    }

                    // The stored zoom mode is reapplied to the new document; a fixed factor is
                    // rescaled by the new m_subScale.
                    if (this.ZoomSettings.Mode == ZoomSettings.ZoomMode.Page)
                    {
                        this.pdfCtrl.SetZoomModeCommand.Execute(ZoomMode.PageLevel);
                    }
                    else if (this.ZoomSettings.Mode == ZoomSettings.ZoomMode.PageWidth)
                    {
                        this.pdfCtrl.SetZoomModeCommand.Execute(ZoomMode.FitToWidth);
                    }
                    else
                    {
                        this.pdfCtrl.ZoomFactor = this.ZoomSettings.ZoomFactor * m_subScale;
                    }

                    this.NumPages = this.pdfCtrl.PageCount;
                    // The viewer's asynchronous loading is switched off whenever external
                    // selections are present.
                    if (m_previewSelection?.Any() == true)
                    {
                        this.pdfCtrl.AsyncDocumentLoad = false;
                    }
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            };

            this.pdfCtrl.DocumentClosing += (s, a) =>
            {
                // Selection tracking ends with the document, and the save prompt is answered No,
                // so annotations added by this control are not written back to the file.
                if (m_previewSelection is ObservableCollection<IPreviewSelection>)
                {
                    WeakEventManager<ObservableCollection<IPreviewSelection>, NotifyCollectionChangedEventArgs>.RemoveHandler(m_previewSelection as ObservableCollection<IPreviewSelection>, nameof(ObservableCollection<IPreviewSelection>.CollectionChanged), SelectionChanged);
                }
                m_previewSelection = null;
                a.SaveDialogResult = MessageBoxResult.No;
            };

            this.pdfCtrl.AnnotationCreating += (s, a) =>
            {
                try
                {
                    // Only text-markup annotations get the metadata. The values come from the
                    // Annotation* properties that AddSelection sets around HighlightSelectedText;
                    // colour channels are scaled from 0-255 to 0-1.
                    if (a.Builder.AnnotationType == PdfAnnotationType.TextMarkup)
                    {
                        var hl = a.Builder.AsTextMarkupAnnotationBuilder();
                        hl.Author = AnnotationAutor;
                        hl.Contents = AnnotationComment;
                        Color c = AnnotationColor;
                        hl.Color = new PdfRGBColor(c.R / 255d, c.G / 255d, c.B / 255d);
                        hl.Name = AnnotationName;
                    }
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            };

            this.pdfCtrl.ExceptionMessage += (s, a) =>
            {
                // we are intested only in critical abortions
                Logging.WriteException(a.Exception);
                // Every viewer exception is logged, its message is suppressed, and the preview is
                // marked faulted.
                a.MessageAction = ExceptionMessageAction.Cancel;
                IsFaulted = true;
            };

            this.pdfCtrl.CurrentPageNumberChanged += (s, a) =>
            {
                try
                {
                    // The page number is mirrored at once, while highlight loading for the new
                    // page waits 250 ms so that fast scrolling triggers only one load.
                    this.CurrentPage = this.pdfCtrl.CurrentPageNumber;

                    DelayedExecutionExtension.DelayedExecute(m_delayedExecute, 250,
                    () =>
                    {
                        ApplyHighlighting(GetHighlightLoadingToken());
                    });
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            };

            this.pdfCtrl.SelectionEnded += (s, a) =>
            {
                try
                {
                    // A fresh user selection replaces the selected highlight as the navigation
                    // anchor.
                    m_userSelection = a?.DocumentPosition;
                    m_selectedHighlight = null;
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            };

            this.pdfCtrl.AnnotationGotFocus += (s, a) =>
            {
                try
                {
                    // The focused annotation is mapped back to a match on its page (page -1 when
                    // no annotation). The first match in reading order whose point lies at or
                    // right of and at or below the annotation's top-left corner becomes the
                    // selected highlight.
                    if (m_loadedHighlights.TryGetValue(a.Annotation?.PageNumber ?? -1, out List<HighlightMatch> hws))
                    {
                        var pnt = a.Annotation.Bounds.TopLeft;

                        var selHlWords =    from h in hws
                                            where h.GetPoint().X >= pnt.X && h.GetPoint().Y <= pnt.Y
                                            select h;
                        var hlw = selHlWords.FirstOrDefault();

                        if (hlw != null)
                        {
                            m_selectedHighlight = hlw;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            };
        }

        #endregion

        #region PreviewBase Overrides

        /// <summary>
        /// Event subscriptions move from the old info to the new one through WeakEventManager, so
        /// the info objects hold no strong reference to this control.
        /// </summary>
        protected override void OnPreviewInfoChanged(IPreviewInfo oldInfo, IPreviewInfo newInfo)
        {
            if (oldInfo != null)
            {
                if (oldInfo.Commands is ObservableCollection<IPreviewAction>)
                {
                    WeakEventManager<ObservableCollection<IPreviewAction>, NotifyCollectionChangedEventArgs>.RemoveHandler(oldInfo.Commands as ObservableCollection<IPreviewAction>, nameof(ObservableCollection<IPreviewAction>.CollectionChanged), this.CommandCollectionChanged);
                }
                WeakEventManager<IPreviewInfo, EventArgs>.RemoveHandler(oldInfo, nameof(IPreviewInfo.HighlightingUpdated), this.UpdateHighlighting);
            }
            if (newInfo != null)
            {
                if (newInfo.Commands is ObservableCollection<IPreviewAction>)
                {
                    WeakEventManager<ObservableCollection<IPreviewAction>, NotifyCollectionChangedEventArgs>.AddHandler(newInfo.Commands as ObservableCollection<IPreviewAction>, nameof(ObservableCollection<IPreviewAction>.CollectionChanged), this.CommandCollectionChanged);
                }
                WeakEventManager<IPreviewInfo, EventArgs>.AddHandler(newInfo, nameof(IPreviewInfo.HighlightingUpdated), this.UpdateHighlighting);
            }
            // The selection handler is detached before the old selections are removed and attached
            // again only after the new ones are added, so these bulk changes do not also arrive
            // through SelectionChanged.
            if (m_previewSelection is ObservableCollection<IPreviewSelection>)
            {
                WeakEventManager<ObservableCollection<IPreviewSelection>, NotifyCollectionChangedEventArgs>.RemoveHandler(m_previewSelection as ObservableCollection<IPreviewSelection>, nameof(ObservableCollection<IPreviewSelection>.CollectionChanged), SelectionChanged);
            }
            if (m_previewSelection != newInfo?.Selection)
            {
                InitialClearSelection();
                m_previewSelection = newInfo?.Selection;
                InitialFillSelection();
            }
            // Highlighting restarts when the highlighting object changes or a different non-null
            // document URI arrives, because results are tied to one file.
            if (m_highlighting != newInfo?.Highlighting || (newInfo?.Uri != null && newInfo.Uri != oldInfo?.Uri))
            {
                m_highlighting = newInfo?.Highlighting;
                UpdateHighlighting();
            }
            if (m_previewSelection is ObservableCollection<IPreviewSelection>)
            {
                WeakEventManager<ObservableCollection<IPreviewSelection>, NotifyCollectionChangedEventArgs>.AddHandler(m_previewSelection as ObservableCollection<IPreviewSelection>, nameof(ObservableCollection<IPreviewSelection>.CollectionChanged), SelectionChanged);
            }
            // Raising the change makes the context menu getter rebuild its items from the new
            // commands.
            OnPropertyChanged(nameof(this.ContextMenuItems));
        }

        /// <summary>
        /// Each current selection is queued for removal from the viewer; nothing happens for null
        /// or empty input.
        /// </summary>
        private void InitialClearSelection()
        {
            if (m_previewSelection?.Any() == true)
            {
                foreach (var sel in m_previewSelection)
                {
                    RemoveSelection(sel);
                }
            }
        }

        /// <summary>
        /// Each selection in the newly assigned collection is queued for display as an annotation.
        /// </summary>
        private void InitialFillSelection()
        {
            if (m_previewSelection?.Any() == true)
            {
                foreach (var sel in m_previewSelection)
                {
                    AddSelection(sel);
                }
            }
        }

        /// <summary>
        /// Returns the current run's token without creating or cancelling anything.
        /// </summary>
        private CancellationToken GetHighlightLoadingToken()
        {
            m_ctLock.Wait();
            try
            {
                return m_hlControl?.Token ?? CancellationToken.None;
            }
            finally
            {
                m_ctLock.Release();
            }
        }

        /// <summary>
        /// Cancels and disposes the current source, if any; with createNew a fresh source becomes
        /// the current run, otherwise no run remains and None is returned.
        /// </summary>
        private CancellationToken CancelHighlightLoadingToken(bool createNew)
        {
            m_ctLock.Wait();
            try
            {
                if (m_hlControl != null)
                {
                    m_hlControl.Cancel();
                    m_hlControl.Dispose();
                    m_hlControl = null;
                }
                if (createNew)
                {
                    m_hlControl = new CancellationTokenSource();
                    return m_hlControl.Token;
                }
                else
                {
                    return CancellationToken.None;
                }
            }
            finally
            {
                m_ctLock.Release();
            }
        }

        /// <summary>
        /// Adapter with the event-handler signature that the weak HighlightingUpdated subscription
        /// needs.
        /// </summary>
        private void UpdateHighlighting(object source, EventArgs e)
        {
            UpdateHighlighting();
        }

        private void UpdateHighlighting()
        {
            // The previous run's first-hit signal is cancelled first, so a pending JumpToFirst
            // continuation from that run never fires.
            m_firstHighlightFoundTask?.TrySetCanceled();
            CancellationToken ct = CancelHighlightLoadingToken(createNew: true);
            // A local copy is captured so the background task completes this run's signal even
            // after the field is replaced by a newer run.
            TaskCompletionSource<bool> firstHighlightFound = m_firstHighlightFoundTask = new TaskCompletionSource<bool>();
            // Cancelling this run's token also cancels its first-hit signal.
            ct.Register(() => firstHighlightFound.TrySetCanceled());

            // All per-run caches are emptied before the new run starts, so pages are never served
            // from an earlier run's results.
            m_highlightMap.Clear();
            m_loadedHighlights.Clear();
            lock (m_hlLock)
            {
                m_loadTasks.Clear();
                m_highlights.Clear();
            }
            // Commands are recreated now so their availability follows the new highlighting state.
            UpdateHighlightCommands();

            if (m_highlighting != null)
            {
                // Matching reads the file from its local path; a blank path skips matching, and
                // the caches stay empty.
                string path = this.PreviewInfo?.Uri?.LocalPath;
                if (!string.IsNullOrWhiteSpace(path) && !ct.IsCancellationRequested)
                {
                    // Matching runs on the thread pool, and its errors are only logged.
                    _ = Task.Run(() =>
                    {
                        try
                        {
                            FindHighlights(path, m_highlighting?.Words?.ToArray(), ct, firstHighlightFound);
                        }
                        catch (ArgumentException aex)
                        {
                            Logging.WriteError("Error opening PDF", aex);
                        }
                        catch (Exception ex)
                        {
                            Logging.WriteError("Error analysing PDF", ex);
                        }
                        finally
                        {
                            // TrySetResult(false) only takes effect if no page with hits was
                            // published and the run was not cancelled, so waiters learn the run
                            // ended without hits.
                            firstHighlightFound.TrySetResult(false);
                        }
                    });
                    // Runs alongside the matcher: the current page waits in GetHighlights until
                    // the matcher publishes it.
                    _ = ApplyHighlighting(ct);
                }
            }
        }

        /// <summary>
        /// Serves one page's matches. It returns null for pages below 1 or when there is no
        /// highlighting, returns a published result immediately, and otherwise returns the page's
        /// shared pending task, creating it only if no other caller did.
        /// </summary>
        private Task<IEnumerable<HighlightMatch>> GetHighlights(int pageNo)
        {
            var tcrslt = new TaskCompletionSource<IEnumerable<HighlightMatch>>();

            if (pageNo < 1 || m_highlighting == null)
            {
                tcrslt.SetResult(null);
                return tcrslt.Task;
            }

            lock (m_hlLock)
            {
                if (m_highlights.TryGetValue(pageNo, out IEnumerable<HighlightMatch> rslt))
                {
                    tcrslt.SetResult(rslt);
                    return tcrslt.Task;
                }
                else
                {
                    if (!m_loadTasks.ContainsKey(pageNo))
                    {
                        m_loadTasks[pageNo] = tcrslt;
                    }
                    return m_loadTasks[pageNo].Task;
                }
            }
        }

        /// <summary>
        /// Runs on its own task. It fills the queue that FindHighlights created for its run, so
        /// each run reads only its own words. The file is opened with wide sharing so the viewer and
        /// other processes can keep it open. Load errors are only logged, so the consumer just sees
        /// the loader finish.
        /// </summary>
        private void LoadPdfWords(string path, CancellationToken ct, ConcurrentQueue<PdfPageWord> loadedWords)
        {
            try
            {
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
                using (PdfDocumentProcessor dp = new PdfDocumentProcessor())
                {
                    dp.LoadDocument(fs);

                    // Words are pulled one at a time until NextWord returns null or the run is
                    // cancelled; the consumer detects the end through the completed task.
                    PdfPageWord pw = dp.NextWord();
                    while (pw != null && !ct.IsCancellationRequested)
                    {
                        loadedWords.Enqueue(pw);
                        pw = dp.NextWord();
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.WriteError($"Error loading PDF: ", ex);
            }
        }

        private void FindHighlights(string path, IEnumerable<IHighlightWord> toHighlight, CancellationToken ct, TaskCompletionSource<bool> firstHighlightFound)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }

            // Terms with blank content are dropped and duplicates (same flags, content compared by
            // the term's case rule) are kept once.
            List<SearchTerm> hwl = new List<SearchTerm>();
            foreach (IHighlightWord hw in toHighlight?.Where(a => !string.IsNullOrWhiteSpace(a.Content)).ToArray() ?? Array.Empty<IHighlightWord>())
            {
                SearchTerm hwload = new SearchTerm(hw);
                if (!hwl.Any(a => hwload.Equals(a)))
                {
                    hwl.Add(hwload);
                }
            }

            if (hwl.Count == 0)
            {
                return;
            }
            // Longest phrases go first, then exact and case-sensitive terms. Words consumed by an
            // earlier term are skipped by later ones, so a phrase wins over its single words.
            hwl = (from a in hwl
                    orderby a.GetParts().Length descending,
                            a.GetWord().ExactMatch descending,
                            a.GetWord().CaseSensitive descending
                    select a).ToList();

            // load pdf content async
            ConcurrentQueue<PdfPageWord> loadedWords = new ConcurrentQueue<PdfPageWord>();
            // The loader runs in parallel and feeds loadedWords; the loop below polls it.
            Task tl = Task.Run(() => LoadPdfWords(path, ct, loadedWords));

            // Batch size is the longest phrase's part count but at least 10; a 3-part longest term
            // gives multiwordHls true and hwmax 10.
            int hwmax = hwl.Max(a => a.GetParts().Length);
            bool multiwordHls = hwmax > 1;
            hwmax = Math.Max(hwmax, 10);

            int hmax = hwmax;
            // nextpagenum is the last page already published (0 = none); maxpagenum is the highest
            // page number seen in the stream so far.
            int nextpagenum = 0;
            int maxpagenum = 1;
            // sequenceList is the current batch; sequenceCounters holds, per phrase term index,
            // the partial-match counters for each batch position and survives between batches
            // together with any kept words.
            List<PdfPageWord> sequenceList = new List<PdfPageWord>(hmax);
            List<List<int>> sequenceCounters = new List<List<int>>(hwl.Count);
            List<HighlightMatch> pageHls = new List<HighlightMatch>();

            SearchTerm hwws = null;
            string splitWord = String.Empty;
            List<int> cntrs = null;
            int seqCounter = 0;
            int wordCounterToRemove = -1;
            // Batch position to "not yet consumed by a match"; reset at the start of every batch.
            Dictionary<int, bool> wordIsStillInHighlight = new Dictionary<int, bool>();

            // Streaming matcher: words arrive from the loader task through loadedWords, are
            // matched in batches of at most hmax words, and finished pages are published to
            // m_highlights. Runs until the queue is drained and the loader has completed, or the
            // token is cancelled.
            do
            {
                // get enough words to detect a potential sequence
                while (sequenceList.Count < hmax && (!loadedWords.IsEmpty || !tl.IsCompleted) && !ct.IsCancellationRequested)
                {
                    // While the loader is still running and the queue is empty, the loop sleeps 50
                    // ms and retries, so a batch can be short only at the end of the stream or on
                    // cancellation.
                    if (loadedWords.TryDequeue(out var pw))
                    {
                        sequenceList.Add(pw);
                        maxpagenum = Math.Max(maxpagenum, pw.PageNumber);
                    }
                    else
                    {
                        Thread.Sleep(50);
                    }
                }

                // we can have words from by the queue completeley new page. so we need new max amount to get a proper sequences 
                hmax = hwmax;

                // Every word in the batch, including words kept from the last batch, starts as
                // available.
                for (int i=0; i < sequenceList.Count; i++)
                {
                    wordIsStillInHighlight[i] = true;
                }

                // investigate for each highlight
                for (int hwidx = 0; hwidx < hwl.Count && !ct.IsCancellationRequested; hwidx++)
                {
                    hwws = hwl[hwidx];

                    #region counter list management
                    // Phrase terms keep one counter list each, aligned with sequenceList indices;
                    // a counter is the number of parts matched in a row ending at that word.
                    if (hwws.IsMultiWord())
                    {
                        // prepare counter lists
                        while (sequenceCounters.Count <= hwidx)
                        {
                            sequenceCounters.Add(new List<int>(hmax));
                        }
                        cntrs = sequenceCounters.ElementAt(hwidx);
                    }
                    else
                    {
                        cntrs = null;
                    }
                    #endregion

                    #region iterate over words of this page
                    int matchLength = -1;
                    seqCounter = 0;
                    // matchLength tracks the next expected index and seqCounter the parts matched
                    // so far for this term.
                    for (int idx = 0; idx < sequenceList.Count; idx++)
                    {
                        if (!wordIsStillInHighlight[idx])
                        {
                            continue;
                        }

                        PdfPageWord currWord = sequenceList[idx];

                        if (hwws.IsMultiWord())
                        {
                            #region multiword highlight

                            // The position was already evaluated in an earlier batch (a kept
                            // word), so its stored counter is reused instead of matching again.
                            if (cntrs.Count > idx) // case we are in the middle of a match. regular case.
                            {
                                seqCounter = cntrs[idx];
                                matchLength++;
                            }
                            else
                            {
                                #region we are behind the scheduled idx. this may happen if a split sequence mismatches in the middle.
                                if (hwws.IsMultiWord())
                                {
                                    // When earlier words were skipped as consumed, matchLength
                                    // lags behind idx; a zero counter is appended and this word is
                                    // skipped, keeping cntrs indices in step with sequenceList.
                                    if ((matchLength = matchLength + 1) != idx)
                                    {
                                        // fill missing cells with blank so we have matching list indices
                                        seqCounter = 0;
                                        cntrs.Add(seqCounter);
                                        continue;
                                    }
                                }
                                #endregion

                                // The expected next part of the phrase is the one after the parts
                                // already matched.
                                splitWord = hwws.IsMultiWord() ? hwws.GetParts()[seqCounter] :
                                    hwws.GetParts().FirstOrDefault();
                                StringComparison comparison = hwws.GetWord().CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;

                                #region infixes
                                bool isInfixMatch = false;
                                // Unless ExactMatch is set, the first part may match the end of a
                                // word (only with MatchInfixes) and the last part the start of a
                                // word. For "data base" with infixes, "metadata" matches the first
                                // part and "baseline" the last.
                                if (seqCounter == 0 && hwws.GetWord().MatchInfixes && !hwws.GetWord().ExactMatch)
                                {
                                    isInfixMatch = currWord.Text.EndsWith(splitWord, comparison);
                                }

                                if (!isInfixMatch && seqCounter == hwws.GetParts().Length - 1 && !hwws.GetWord().ExactMatch)
                                {
                                    isInfixMatch = currWord.Text.StartsWith(splitWord, comparison);
                                }
                                #endregion

                                if (isInfixMatch || string.Equals(currWord.Text, splitWord, comparison))
                                {
                                    seqCounter++;
                                }
                                else  // no match, reset
                                {
                                    // A mismatch resets the counter; the mismatching word itself
                                    // is not retried as a first part.
                                    seqCounter = 0;
                                }

                                cntrs.Add(seqCounter);

                                // A complete phrase marks its words as consumed and becomes one
                                // match per page it spans, since a phrase can cross a page break.
                                if (seqCounter == hwws.GetParts().Length) // finished-> we have a hit
                                {
                                    // word is no longer needed, so remove it from the analysis pool
                                    for (int i = idx - hwws.GetParts().Length + 1; i <= idx; i++)
                                    {
                                        wordIsStillInHighlight[i] = false;
                                    }
                                    // idx - seqCounter + 1 is the index of the phrase's first word
                                    // in the batch.
                                    foreach (var grp in sequenceList.Skip(idx - seqCounter + 1).Take(seqCounter).GroupBy(a => a.PageNumber))
                                    {
                                        pageHls.Add(new HighlightMatch(hwws.GetWord(), grp.ToArray()));
                                    }

                                    seqCounter = 0;   // reset
                                }
                            }
                            #endregion
                        }
                        else  // single word highlight
                        {
                            // Single words: ExactMatch needs the whole word to match, no flags
                            // means a prefix match, and MatchInfixes means the term may occur
                            // anywhere in the word. For "log": "log" only, "logging", or "catalog"
                            // as well.
                            if (hwws.GetWord().ExactMatch && string.Equals(currWord.Text, hwws.GetWord().Content, hwws.GetWord().CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase))
                            {
                                pageHls.Add(new HighlightMatch(hwws.GetWord(), currWord));
                                wordIsStillInHighlight[idx] = false;
                            }
                            else if (!hwws.GetWord().ExactMatch && !hwws.GetWord().MatchInfixes && currWord.Text.StartsWith(hwws.GetWord().Content, hwws.GetWord().CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase))
                            {
                                pageHls.Add(new HighlightMatch(hwws.GetWord(), currWord));
                                wordIsStillInHighlight[idx] = false;
                            }
                            else if (!hwws.GetWord().ExactMatch && hwws.GetWord().MatchInfixes && UtilityFunctions.Contains(currWord.Text, hwws.GetWord().Content, hwws.GetWord().CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase))
                            {
                                pageHls.Add(new HighlightMatch(hwws.GetWord(), currWord));
                                wordIsStillInHighlight[idx] = false;
                            }
                        }
                    }
                    #endregion

                    // special case: incomplete sequence at the end of our word list and still something to be expected -> stay for the next batch
                    if (hwws.IsMultiWord() && cntrs.LastOrDefault() > 0 && cntrs.LastOrDefault() < hwws.GetParts().Length)
                    {
                        // A phrase cut off by the batch end is kept: wordCounterToRemove becomes
                        // the earliest start of such a partial match, hmax grows so the next batch
                        // holds its start plus the remaining parts, and those positions are closed
                        // to later terms in this batch.
                        wordCounterToRemove = wordCounterToRemove < 0 ? cntrs.Count - cntrs.Last() : Math.Min(wordCounterToRemove, cntrs.Count - cntrs.Last());
                        hmax = Math.Max(hmax, wordCounterToRemove + hwws.GetParts().Length - 1); // make sure the words are still present in next batch. otherwise we end in a loop
                        for (int i = wordCounterToRemove; i < wordCounterToRemove + hwws.GetParts().Length; i++)
                        {
                            wordIsStillInHighlight[i] = false;
                        }
                    }
                }

                // With phrase terms, words before the earliest partial match are dropped and the
                // rest stay for the next batch, and counters are trimmed by the same amount; with
                // no partial match the whole batch is dropped.
                if (multiwordHls && !ct.IsCancellationRequested)
                {
                    if (wordCounterToRemove < 0)  // nothing found.
                    {
                        sequenceList.Clear();
                        sequenceCounters.ForEach(a => a.Clear());
                    }
                    else if (wordCounterToRemove > 0)
                    {
                        sequenceList.RemoveRange(0, wordCounterToRemove);
                        sequenceCounters.ForEach(a => a.RemoveRange(0, wordCounterToRemove));
                    }
                    wordCounterToRemove = -1;
                }
                else if (!ct.IsCancellationRequested)
                {
                    // With only single-word terms every word is final after one pass, so the batch
                    // is dropped.
                    sequenceList.Clear();
                }

                // A page is final once the stream has ended or matches already exist on another
                // page than the highest one seen.
                bool tlComp = loadedWords.IsEmpty && tl.IsCompleted;
                if ((tlComp || pageHls.Any(a => a.GetPageNumber() != maxpagenum)) && !ct.IsCancellationRequested)
                {
                    // take all finished pages from sequenceList
                    var pageGrps = from a in pageHls
                                   group a by a.GetPageNumber();

                    // The highest page group is held back while loading continues, since more of
                    // its words may still arrive.
                    foreach (var pageGrp in (tlComp || pageGrps.Count() == 1 ? pageGrps : pageGrps.Take(pageGrps.Count() - 1)))
                    {
                        // Pages skipped since the last publication are marked empty, so navigation
                        // and waiters know they have no hits.
                        for (int i = nextpagenum + 1; i < pageGrp.Key; i++)
                        {
                            m_highlightMap.TryAdd(i, false);
                        }

                        m_highlightMap.TryAdd(pageGrp.Key, true);
                        // Matches are sorted top to bottom (PDF Y grows upward, so Y descending),
                        // then left to right; prev/next navigation relies on this order.
                        HighlightMatch[] hls = pageGrp.OrderByDescending(a => a.GetPoint().Y).ThenBy(a => a.GetPoint().X).ToArray();

                        lock (m_hlLock)
                        {
                            for (int pcntr = nextpagenum + 1; pcntr <= pageGrp.Key && !ct.IsCancellationRequested; pcntr++)
                            {
                                // Each page from nextpagenum + 1 up to this one is published
                                // exactly once, and a waiting GetHighlights caller is completed
                                // with the same array.
                                m_highlights.Add(pcntr, pcntr < pageGrp.Key ? Array.Empty<HighlightMatch>() : hls);
                                if (m_loadTasks.ContainsKey(pcntr))
                                {
                                    m_loadTasks[pcntr].SetResult(pcntr < pageGrp.Key ? Array.Empty<HighlightMatch>() : hls);
                                    m_loadTasks.Remove(pcntr);
                                }
                            }
                        }

                        nextpagenum = pageGrp.Key;
                        pageHls.RemoveAll(a => a.GetPageNumber() == pageGrp.Key);
                        // Every published group holds at least one match, so this is where a run
                        // reports its first page with hits.
                        firstHighlightFound.TrySetResult(true);
                    }
                }
                else if (maxpagenum > nextpagenum + 10) // we had enough for several pages without result, so fill in empty pages 
                {
                    // With more than 10 pages read past the last publication and no hits yet on
                    // them, those pages are published as empty so waiters do not stall. Example:
                    // nextpagenum 3 and maxpagenum 15 publish pages 4 to 14 and move nextpagenum
                    // to 14.
                    for (int i = nextpagenum + 1; i < maxpagenum; i++)
                    {
                        m_highlightMap.TryAdd(i, false);
                    }

                    lock (m_hlLock)
                    {
                        for (int pcntr = nextpagenum + 1; pcntr < maxpagenum && !ct.IsCancellationRequested; pcntr++)
                        {
                            m_highlights.Add(pcntr, Array.Empty<HighlightMatch>());
                            if (m_loadTasks.ContainsKey(pcntr))
                            {
                                m_loadTasks[pcntr].SetResult(Array.Empty<HighlightMatch>());
                                m_loadTasks.Remove(pcntr);
                            }
                        }
                    }

                    nextpagenum = maxpagenum - 1;
                }

                // The stream ended and the last batch was processed, so matching is done.
                if (loadedWords.IsEmpty && tl.IsCompleted)
                {
                    break;
                }
            } while (!ct.IsCancellationRequested);

            // cancelled... return what we already have
            if (ct.IsCancellationRequested)
            {
                lock (m_hlLock)
                {
                    // finish existing outstanding states, unless a newer run already owns them
                    if (GetHighlightLoadingToken() == CancellationToken.None)
                    {
                        foreach (var kvp in m_loadTasks.ToArray())
                        {
                            kvp.Value.SetResult(null);
                        }
                        m_loadTasks.Clear();
                        m_highlights.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Applies highlights for the page the viewer currently shows.
        /// </summary>
        private Task<bool> ApplyHighlighting(CancellationToken cancelToken)
        {
            return ApplyHighlighting(CurrentPage, cancelToken);
        }

        /// <summary>
        /// Returns false only for a page outside the document; cancellation and completion both
        /// return true.
        /// </summary>
        private async Task<bool> ApplyHighlighting(int pageNo, CancellationToken cancelToken)
        {
            // A page is handled once per document load and run; it is marked before awaiting, so
            // concurrent calls from paging and navigation do not add its annotations twice.
            if (m_highlighting != null && !m_loadedHighlights.ContainsKey(pageNo))
            {
                if (pageNo < 1 || pageNo > this.pdfCtrl.PageCount)
                {
                    return false;
                }
                // On a cancelled token the page stays unmarked, so a later call for it can still
                // load.
                if (cancelToken.IsCancellationRequested)
                {
                    return true;
                }

                m_loadedHighlights.Add(pageNo, new List<HighlightMatch>());


                // May wait until the matcher reaches this page; a null result (no highlighting or
                // cancelled run) leaves the page marked with an empty list.
                IEnumerable<HighlightMatch> hlws = await GetHighlights(pageNo);
                if (hlws?.Any() == true && !cancelToken.IsCancellationRequested)
                {
                    // Annotations are added on the dispatcher, while the match list is recorded
                    // right away for navigation.
                    DoAddHighlights(hlws, (words, ct) => AddHighlightsBulk(words, ct), cancelToken);
                    m_loadedHighlights[pageNo].AddRange(hlws);
                }
            }
            return true;
        }

        #endregion Preview Overrides

        #region Serivces

        /// <summary>
        /// The context menu is rebuilt whenever the preview's command list changes.
        /// </summary>
        private void CommandCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(this.ContextMenuItems));
        }

        /// <summary>
        /// Add, Remove and Replace are mirrored into the viewer; other actions such as Reset are
        /// ignored.
        /// </summary>
        private void SelectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var item in e.NewItems.OfType<IPreviewSelection>())
                    {
                        AddSelection(item);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var item in e.OldItems.OfType<IPreviewSelection>())
                    {
                        RemoveSelection(item);
                    }
                    break;
                case NotifyCollectionChangedAction.Replace:
                    foreach (var item in e.OldItems.OfType<IPreviewSelection>())
                    {
                        RemoveSelection(item);
                    }
                    foreach (var item in e.NewItems.OfType<IPreviewSelection>())
                    {
                        AddSelection(item);
                    }
                    break;
            }
        }

        /// <summary>
        /// The page is found from the area's world Y; the annotation with the selection's name is
        /// selected there and removed through the viewer's delete command, all on the dispatcher.
        /// </summary>
        public void RemoveSelection(IPreviewSelection info)
        {
            this.pdfCtrl.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    var page = this.GetPage(info.Area.Y);
                    if (page != null)
                    {
                        this.pdfCtrl.SelectAnnotation(page.PageNumber, info.Name);
                        this.pdfCtrl.DeleteAnnotationCommand.Execute(null);
                    }
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            })
            );
        }

        /// <summary>
        /// World Y offset of a page: the sum of the effective heights of all pages with lower
        /// numbers. Three unrotated 842-high pages give page 3 an offset of 1684.
        /// </summary>
        private double GetOffset(int pageNo)
        {
            double offset = 0;
            if (this.pdfCtrl?.Document?.Pages != null)
            {
                double[] pageoffsets = this.pdfCtrl.Document.Pages.Where(a => a.PageNumber < pageNo).Select(a => this.GetPageOffset(a)).ToArray();
                foreach (double d in pageoffsets)
                {
                    offset += d;
                }
            }
            return offset;
        }

        /// <summary>
        /// For pages turned by 90 or 270 degrees the width runs vertically, so it counts as the
        /// height.
        /// </summary>
        private double GetPageOffset(IPdfPage page)
        {
            if (this.GetPageRotation(page) % 180 == 0)
                return page.PageArea.Area.Height;
            return page.PageArea.Area.Width;
        }

        /// <summary>
        /// Rotation comes from the page view model, is normalized to 0-359, and is rounded to a
        /// multiple of 90 with a warning; 100 becomes 90. Results are cached per page number.
        /// </summary>
        private double GetPageRotation(IPdfPage page)
        {
            if (!m_pageRotation.TryGetValue(page.PageNumber, out var prot))
            {
                prot = 0;
                if (page is PdfPageViewModel pgvm)
                {
                    prot = this.NormalizeRotation(pgvm.Page.Rotate);
                }
                if (prot % 90 != 0)
                {
                    Logging.WriteWarn("Unexpected page rotation. Rounding {0} -> 90 ({1}°)", prot, page.PageNumber);
                    prot = Math.Round(prot / 90) * 90;
                }
                m_pageRotation[page.PageNumber] = prot;
            }
            return prot;
        }

        /// <summary>
        /// Maps any angle into 0-359: -90 gives 270 and 450 gives 90.
        /// </summary>
        private double NormalizeRotation(double rotation)
        {
            double prot = rotation % 360;
            return prot < 0 ? prot + 360 : prot;
        }

        /// <summary>
        /// Converts a page-space rectangle (PDF origin at bottom left) into world space, where Y
        /// grows downward across the stacked pages; null when the page is unknown.
        /// </summary>
        private RectangleF? PageToWorld(PdfDocumentArea pageRect)
        {
            var page = this.pdfCtrl?.Document?.Pages?.FirstOrDefault(a => a.PageNumber == pageRect.PageNumber);
            var pageSize = page?.PageArea?.Area;
            if (pageSize == null)
            {
                return null;
            }

            double offset = this.GetOffset(page.PageNumber);
            Rect translatedRect = this.TranslateRectangle(new Rect(pageRect.Area.BottomLeft.X, pageRect.Area.BottomLeft.Y, pageRect.Area.Width, pageRect.Area.Height), pageSize.Width, pageSize.Height, GetPageRotation(page));

            return new System.Drawing.RectangleF((float)translatedRect.X, (float)(translatedRect.Y + offset), (float)translatedRect.Width, (float)translatedRect.Height);
        }

        /// <summary>
        /// Inverse of PageToWorld. Adding the page offset to maxHeight removes it in the flip.
        /// Unrotated 842-high page 2 (offset 842), world Y 900 and height 20: bottom 920 gives page
        /// Y 842 + 842 - 920 = 764.
        /// </summary>
        private PdfDocumentArea WorldToPage(RectangleF worldRect)
        {
            var page = GetPage(worldRect.Y);
            var pageSize = page?.PageArea?.Area;
            if (pageSize == null)
            {
                return null;
            }
            double offset = this.GetOffset(page.PageNumber);

            double rotation = this.GetPageRotation(page);
            bool switchSides = rotation % 180 != 0;

            Rect translateRect = this.TranslateRectangle(new Rect(worldRect.X, worldRect.Y, worldRect.Width, worldRect.Height), switchSides ? pageSize.Height : pageSize.Width, (switchSides ? pageSize.Width : pageSize.Height) + offset, rotation);

            return new PdfDocumentArea(page.PageNumber, new PdfRectangle(translateRect.Left, translateRect.Top, translateRect.Right, translateRect.Bottom));
        }

        /// <summary>
        /// Rotation 0 flips Y against maxHeight: height 842, Y 100 and height 20 give 722. 90 swaps
        /// the axes, 180 mirrors X only, and 270 swaps and mirrors both; other angles fall into the
        /// default flip.
        /// </summary>
        private Rect TranslateRectangle(Rect rect, double maxWidth, double maxHeight, double rotation)
        {
            Rect result = new Rect(rect.X, rect.Y, rect.Width, rect.Height);
            switch (rotation)
            {
                case 90:
                    result.X = rect.Y;
                    result.Y = rect.X;
                    result.Width = rect.Height;
                    result.Height = rect.Width;
                    break;
                case 180:
                    result.X = maxWidth - rect.Right;
                    result.Y = rect.Y;
                    break;
                case 270:
                    result.X = maxHeight - rect.Bottom;
                    result.Y = maxWidth - rect.Right;
                    result.Width = rect.Height;
                    result.Height = rect.Width;
                    break;
                default:
                    result.Y = maxHeight - rect.Bottom;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Walks pages in number order adding effective heights; the first page whose cumulative
        /// end lies beyond y is returned. With 842-high pages, y 900 and y 842 both give page 2,
        /// and y past the last page gives null.
        /// </summary>
        private IPdfPage GetPage(double y)
        {
            double sum = 0;
            if (this.pdfCtrl?.Document?.Pages != null)
            {
                foreach (var page in this.pdfCtrl.Document.Pages.OrderBy(a => a.PageNumber))
                {
                    sum += this.GetPageOffset(page);
                    if (sum > y)
                    {
                        return page;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The Annotation* properties hand the selection's metadata to the AnnotationCreating
        /// handler, which HighlightSelectedText triggers. The finally block clears them so
        /// highlights created later by the user get no stale metadata.
        /// </summary>
        public void AddSelection(IPreviewSelection info)
        {
            this.pdfCtrl.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    AnnotationAutor = info.Author;
                    AnnotationComment = info.Comment;
                    AnnotationColor = info.Color;
                    AnnotationName = info.Name;
                    var page = this.WorldToPage(info.Area);
                    if (page != null)
                    {
                        this.pdfCtrl.Select(page);
                        this.pdfCtrl.HighlightSelectedText();
                    }
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
                finally
                {
                    AnnotationAutor = null;
                    AnnotationName = null;
                    AnnotationComment = null;
                    AnnotationColor = Colors.Transparent;
                }
            })
            , DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Runs on the UI thread at background priority; presenter updates pause during the bulk
        /// add, and the token lets the dispatcher drop the work if the run is cancelled before it
        /// starts.
        /// </summary>
        private void DoAddHighlights(IEnumerable<HighlightMatch> hlws, Action<IEnumerable<HighlightMatch>, CancellationToken> addHighlights, CancellationToken cancelToken)
        {
            this.pdfCtrl.Dispatcher.InvokeAsync(() =>
            {
                this.pdfCtrl.CustomPresenter?.DisableUpdates();
                bool ena = this.pdfCtrl.CustomPresenter != null;
                addHighlights(hlws, cancelToken);
                if (ena)
                {
                    this.pdfCtrl.CustomPresenter.EnableUpdates();
                }
            }, DispatcherPriority.Background, cancelToken);
        }

        /// <summary>
        /// One highlight annotation is added per distinct word, covering all its rectangles. Groups
        /// spanning more than one page are skipped, since the page index is taken from the first
        /// match (page number minus 1).
        /// </summary>
        private void AddHighlightsBulk(IEnumerable<HighlightMatch> hlws, CancellationToken cancelToken)
        {
            if (hlws?.Any() != true)
            {
                return;
            }

            try
            {
                foreach (IGrouping<IHighlightWord, HighlightMatch> hlwGrp in hlws.GroupBy(a => a.GetWord()))
                {
                    if (cancelToken.IsCancellationRequested)
                    {
                        return;
                    }
                    if (hlwGrp.Count() == 0 || hlwGrp.Any(a => a.GetPageNumber() != hlwGrp.First().GetPageNumber()))
                    {
                        continue;
                    }

                    // The word supplies its own colour; alpha becomes opacity and RGB is scaled to
                    // 0-1.
                    Color c = hlwGrp.Key.Color(hlwGrp.Key);
                    var tmab = new PdfTextMarkupAnnotationBuilder(hlwGrp.SelectMany(a => a.GetWords().SelectMany(b => b.Rectangles)), PdfTextMarkupAnnotationType.Highlight);
                    tmab.Color = new PdfRGBColor(c.R / 255d, c.G / 255d, c.B / 255d);
                    tmab.Opacity = c.A / 255d;
                    (this.pdfCtrl.Document as PdfDocumentViewModel)?.DocumentController?.Pages[hlwGrp.First().GetPageNumber() - 1]?.AddTextMarkupAnnotation(tmab);

                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }

        /// <summary>
        /// Metadata slots filled only while an AddSelection callback runs; AnnotationCreating reads
        /// them.
        /// </summary>
        private string AnnotationAutor { get; set; }
        private string AnnotationName { get; set; }
        private string AnnotationComment { get; set; }
        private Color AnnotationColor { get; set; }
        #endregion

        #region Bindings

        /// <summary>
        /// Every read rebuilds the menu: old items lose their commands and are removed, then Copy
        /// and one item per preview action (or a separator) are added.
        /// </summary>
        public ObservableCollection<BarItem> ContextMenuItems
        {
            get
            {
                foreach (BarItem item in m_contextMenuItems)
                {
                    item.Command = null;
                }
                m_contextMenuItems.Clear();

                if (!m_contextMenuItems.Any())
                {
                    if (this.pdfCtrl != null)
                    {
                        m_contextMenuItems.Add(new BarButtonItem
                        {
                            Content = Translator._("Copy"),
                            Command = this.pdfCtrl.CopyCommand,
                            ShowKeyGesture = true,
                            KeyGesture = new KeyGesture(Key.C, ModifierKeys.Control)
                        });
                    }

                    if (this.PreviewInfo?.Commands != null)
                    {
                        foreach (IPreviewAction action in this.PreviewInfo?.Commands)
                        {
                            if (action.IsSeparator)
                            {
                                m_contextMenuItems.Add(new BarItemSeparator());
                                continue;
                            }
                            // Each item's command asks the action at click time, with a parameter
                            // built from the current selection.
                            BarButtonItem item = new BarButtonItem
                            {
                                Content = action.DisplayName,
                                Command = new DelegateCommand(() => this.PerformAction(action), () => this.CanPerformAction(action))
                            };
                            // Visibility follows IsEnabled, so actions that cannot run are hidden
                            // instead of greyed out.
                            item.SetBinding(BarButtonItem.IsVisibleProperty, new Binding(nameof(item.IsEnabled))
                            {
                                Source = item,
                                Mode = BindingMode.OneWay,
                                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                            });
                            m_contextMenuItems.Add(item);
                        }
                    }
                }
                return m_contextMenuItems;
            }
        }

        private ObservableCollection<BarItem> m_contextMenuItems = new ObservableCollection<BarItem>();

        public override ICommand NextPageCommand { get { return this.pdfCtrl.NextPageCommand; } }

        public override ICommand PrevPageCommand { get { return this.pdfCtrl.PreviousPageCommand; } }

        /// <summary>
        /// Backing command replaced by UpdateHighlightCommands; null while no highlighting is set.
        /// </summary>
        public override ICommand PrevHighlightCommand { get { return m_prevHighlightCommand; } set { m_prevHighlightCommand = value; } }
        private ICommand m_prevHighlightCommand;

        public override ICommand NextHighlightCommand { get { return m_nextHighlightCommand; } set { m_nextHighlightCommand = value; } }
        private ICommand m_nextHighlightCommand;
        public override ICommand ClockwiseRotateCommand { get { return this.pdfCtrl?.ClockwiseRotateCommand; } }
        public override ICommand CounterClockwiseRotateCommand { get { return this.pdfCtrl?.CounterClockwiseRotateCommand; } }

        /// <summary>
        /// Runs synchronously on the UI thread. Scrolls the match's anchor point to the top left,
        /// then selects a zero-height line across the middle of the first word's first rectangle,
        /// which moves the viewer's selection to the match.
        /// </summary>
        private void SelectHighlight(HighlightMatch hw)
        {
            if (hw != null)
            {
                this.pdfCtrl?.Dispatcher?.Invoke(() =>
                {
                    m_selectedHighlight = hw;
                    try
                    {
                        if (hw.HasValidPoint())
                        {
                            if (this.pdfCtrl?.Document?.IsLoaded == true)
                            {
                                this.pdfCtrl.ScrollIntoView(new PdfDocumentPosition(hw.GetPageNumber(), hw.GetPoint()), ScrollIntoViewMode.TopLeft);
                            }
                        }

                        PdfOrientedRectangle wordRect = hw.GetWords()?.FirstOrDefault()?.Rectangles?.FirstOrDefault();
                        // Vertical midpoint of the word box: top 700 and bottom 688 give 694;
                        // without a rectangle it is NaN and no selection is made.
                        double height = wordRect != null ? (wordRect.BoundingRectangle.Top + wordRect.BoundingRectangle.Bottom) / 2d : double.NaN;
                        if (UtilityFunctions.IsFinite(height))
                        {
                            if (this.pdfCtrl?.Document?.IsLoaded == true)
                            {
                                this.pdfCtrl.Select(new PdfDocumentArea(hw.GetPageNumber(), new PdfRectangle(wordRect.BoundingRectangle.Left, height, wordRect.BoundingRectangle.Right, height)));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                    }
                });
            }
        }

        /// <summary>
        /// Steps to the previous match: on the anchor page from the selected highlight, from the
        /// user selection, or from the page end; otherwise on the nearest earlier page marked as
        /// having hits.
        /// </summary>
        private void PrevHighlightExecute()
        {
            HighlightMatch hw = null;
            int keyPage = m_selectedHighlight?.GetPageNumber() ?? this.CurrentPage;
            if (m_loadedHighlights.TryGetValue(keyPage, out var hws))
            {
                if (m_selectedHighlight != null)
                {
                    // An unknown highlight gives -1, decremented to -2; a first element gives -1;
                    // both yield null and fall through to earlier pages.
                    var idx = hws?.IndexOf(m_selectedHighlight) ?? -1;
                    hw = hws?.ElementAtOrDefault(--idx);
                }
                else if (m_userSelection != null && m_userSelection.PageNumber == keyPage)
                {
                    // Last match above the user's position or left of it on the same line, in
                    // top-to-bottom order.
                    hw = hws?.LastOrDefault(w => w.HasValidPoint() && (w.GetPoint().Y > m_userSelection.Point.Y || (w.GetPoint().Y == m_userSelection.Point.Y && w.GetPoint().X < m_userSelection.Point.X)));
                }
                else
                {
                    hw = hws?.LastOrDefault();
                }
            }
            if (hw == null)
            {
                // Only the nearest earlier page with hits is tried. If it is not applied yet it is
                // loaded, and its last match is selected when loading completes.
                for (int i = keyPage - 1; i >= 0; i--)
                {
                    if (m_highlightMap.TryGetValue(i, out var has) && has)
                    {
                        if (m_loadedHighlights.TryGetValue(i, out var hls))
                        {
                            hw = hls?.LastOrDefault();
                        }
                        else
                        {
                            CancellationToken ct = GetHighlightLoadingToken();
                            this.ApplyHighlighting(i, ct).ContinueWith(a =>
                            {
                                if (!ct.IsCancellationRequested && m_loadedHighlights.TryGetValue(i, out var loaded))
                                {
                                    SelectHighlight(loaded?.LastOrDefault());
                                }
                            });
                        }
                        break;
                    }
                }
            }
            SelectHighlight(hw);
        }

        /// <summary>
        /// Mirrors PrevHighlightExecute: enabled when any earlier page has hits, or when the anchor
        /// page holds a match before the selected highlight or the user's position.
        /// </summary>
        private bool PrevHighlightCanExecute()
        {
            if (m_highlighting == null)
            {
                return false;
            }
            int keyPage = m_selectedHighlight?.GetPageNumber() ?? this.CurrentPage;
            if (m_highlightMap.Any(a => a.Key < keyPage && a.Value))
            {
                return true;
            }

            if (m_loadedHighlights.TryGetValue(keyPage, out var hls) && hls?.Any() == true)
            {
                if (m_selectedHighlight != null)
                {
                    var idx = hls?.IndexOf(m_selectedHighlight) ?? -1;
                    return idx > 0;
                }
                else if (m_userSelection != null && m_userSelection.PageNumber == keyPage)
                {
                    return hls.Any(w => w.HasValidPoint() && (w.GetPoint().Y > m_userSelection.Point.Y || (w.GetPoint().Y == m_userSelection.Point.Y && w.GetPoint().X < m_userSelection.Point.X)));
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Steps to the next match, in the same order as PrevHighlightExecute but forward,
        /// searching later pages up to NumPages.
        /// </summary>
        private void NextHighlightExecute()
        {
            HighlightMatch hw = null;
            int keyPage = m_selectedHighlight?.GetPageNumber() ?? this.CurrentPage;

            if (m_loadedHighlights.TryGetValue(keyPage, out var hws))
            {
                if (m_selectedHighlight != null)
                {
                    // A last element or unknown highlight runs past the list end, giving null, and
                    // the search moves to later pages.
                    var idx = hws?.IndexOf(m_selectedHighlight) ?? -1;
                    hw = hws?.ElementAtOrDefault(++idx);
                }
                else if (m_userSelection != null && m_userSelection.PageNumber == keyPage)
                {
                    // First match below the user's position or right of it on the same line.
                    hw = hws?.FirstOrDefault(w => w.HasValidPoint() && (w.GetPoint().Y < m_userSelection.Point.Y || (w.GetPoint().Y == m_userSelection.Point.Y && w.GetPoint().X > m_userSelection.Point.X)));
                }
                else
                {
                    hw = hws?.FirstOrDefault();
                }
            }
            if (hw == null)
            {
                for (int i = keyPage + 1; i <= this.NumPages; i++)
                {
                    if (m_highlightMap.TryGetValue(i, out var has) && has)
                    {
                        if (m_loadedHighlights.TryGetValue(i, out var hls))
                        {
                            hw = hls?.FirstOrDefault();
                        }
                        else
                        {
                            CancellationToken ct = GetHighlightLoadingToken();
                            this.ApplyHighlighting(i, ct).ContinueWith(a =>
                            {
                                if (!ct.IsCancellationRequested && m_loadedHighlights.TryGetValue(i, out var loaded))
                                {
                                    SelectHighlight(loaded?.FirstOrDefault());
                                }
                            });
                        }
                        break;
                    }
                }
            }
            SelectHighlight(hw);
        }

        /// <summary>
        /// Enabled when a later page has hits or a later match exists on the anchor page; with
        /// three matches and the third selected, idx 2 &lt; 2 is false.
        /// </summary>
        private bool NextHighlightCanExecute()
        {
            if (m_highlighting == null)
            {
                return false;
            }
            int keyPage = m_selectedHighlight?.GetPageNumber() ?? this.CurrentPage;
            if (m_highlightMap.Any(a => a.Key > keyPage && a.Value))
            {
                return true;
            }

            if (m_loadedHighlights.TryGetValue(keyPage, out var hls) && hls?.Any() == true)
            {
                if (m_selectedHighlight != null)
                {
                    var idx = hls?.IndexOf(m_selectedHighlight) ?? -1;
                    return idx < hls.Count - 1;
                }
                else if (m_userSelection != null && m_userSelection.PageNumber == keyPage)
                {
                    return hls.Any(w => w.HasValidPoint() && (w.GetPoint().Y < m_userSelection.Point.Y || (w.GetPoint().Y == m_userSelection.Point.Y && w.GetPoint().X > m_userSelection.Point.X)));
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// New command instances are created per run, and the notifications let bindings pick them
        /// up; without highlighting both commands are null.
        /// </summary>
        private void UpdateHighlightCommands()
        {
            if (m_highlighting != null)
            {
                m_prevHighlightCommand = new DelegateCommand(() =>
                {
                    PrevHighlightExecute();
                },
                () =>
                {
                    return PrevHighlightCanExecute();
                }
                );

                m_nextHighlightCommand = new DelegateCommand(() =>
                {
                    NextHighlightExecute();
                },
                () =>
                {
                    return NextHighlightCanExecute();
                }
                );
            }
            else
            {
                m_prevHighlightCommand = null;
                m_nextHighlightCommand = null;
            }
            OnPropertyChanged(nameof(this.PrevHighlightCommand));
            OnPropertyChanged(nameof(this.NextHighlightCommand));
        }

        /// <summary>
        /// Routed Copy and Find handlers forward to the viewer's own commands.
        /// </summary>
        private void CopyCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.pdfCtrl.CopyCommand.CanExecute(null);
        }

        private void CopyExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.pdfCtrl.CopyCommand.Execute(null);
        }

        private void FindCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.pdfCtrl.ShowFindTextCommand.CanExecute(null);
        }

        private void FindExecute(object sender, ExecutedRoutedEventArgs e)
        {
            this.pdfCtrl.ShowFindTextCommand.Execute(null);
        }


        /// <summary>
        /// Clicking the preview gives this control keyboard focus.
        /// </summary>
        private void PreviewBase_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Focus();
        }

        /// <summary>
        /// Links in the document are never opened; marking the event handled stops the viewer's
        /// default handling.
        /// </summary>
        private void pdfCtrl_UriOpening(DependencyObject d, UriOpeningEventArgs e)
        {
            // prevent uri opening
            e.Handled = true;
        }

        /// <summary>
        /// The action receives the current text selection and its world-space area.
        /// </summary>
        private void PerformAction(IPreviewAction action)
        {
            if (action?.PerformAction != null)
            {
                IPreviewActionParameter param = this.GetPreviewActionParameter();
                action?.PerformAction(param);
            }
        }

        /// <summary>
        /// Actions without a CanPerformAction check count as always available.
        /// </summary>
        private bool CanPerformAction(IPreviewAction action)
        {
            if (action?.CanPerformAction != null)
            {
                IPreviewActionParameter param = this.GetPreviewActionParameter();
                return (bool)action?.CanPerformAction(param);
            }
            return true;
        }

        /// <summary>
        /// Text selections with highlights also get the bounding rectangle of the first highlight's
        /// markup, converted to world space with page index + 1. This is the same space
        /// AddSelection and RemoveSelection expect in IPreviewSelection.Area.
        /// </summary>
        private IPreviewActionParameter GetPreviewActionParameter()
        {
            IPdfDocumentSelectionResults result = this.pdfCtrl?.Document?.SelectionResults;
            PreviewActionParameter param = new PreviewActionParameter();
            param.SetSelectedText(result?.Text);
            if (result is PdfDocumentSelectionResults)
            {
                if ((result as PdfDocumentSelectionResults).Selection is PdfTextSelection && (result as PdfDocumentSelectionResults).Selection.Highlights?.Any() == true)
                {
                    var hilit = (result as PdfDocumentSelectionResults).Selection.Highlights.First();
                    var markupRect = new PdfTextMarkupAnnotationBuilder(hilit.MarkupRectangles, PdfTextMarkupAnnotationType.Highlight).Rect;
                    if (markupRect != null)
                    {
                        RectangleF? bounds = this.PageToWorld(new PdfDocumentArea(hilit.PageIndex + 1, markupRect));
                        if (bounds != null)
                        {
                            param.SetArea(bounds.Value);
                        }
                    }
                }
            }
            return (param);
        }
        #endregion

        #region Nested types

        /// <summary>
        /// A search word split on whitespace into parts; "foo  bar" gives ["foo", "bar"] and counts
        /// as a phrase, while a null or empty content gives no parts.
        /// </summary>
        private sealed class SearchTerm
        {
            private readonly IHighlightWord m_word;
            private readonly bool m_isMultiWord;
            private readonly string[] m_parts;

            public SearchTerm(IHighlightWord word)
            {
                m_word = word;
                string[] parts = word?.Content?.Split((string[])null, StringSplitOptions.RemoveEmptyEntries) ?? Array.Empty<string>();
                m_isMultiWord = parts.Length > 1;
                m_parts = parts;
            }

            public IHighlightWord GetWord()
            {
                return m_word;
            }

            public bool IsMultiWord()
            {
                return m_isMultiWord;
            }

            public string[] GetParts()
            {
                return m_parts;
            }

            public override int GetHashCode()
            {
                int hash = 0;
                if (GetWord() != null)
                {
                    hash ^= GetWord().Content?.GetHashCode() ?? 0;
                }
                if (GetParts() != null)
                {
                    GetParts().ForEach(a => hash ^= a.GetHashCode());
                }
                return hash;
            }

            /// <summary>
            /// Two terms are equal when their words share all three flags and their content matches
            /// under the first word's case rule.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (ReferenceEquals(this, obj))
                {
                    return true;
                }
                SearchTerm other = obj as SearchTerm;
                return other != null && AreEqual(GetWord(), other.GetWord());
            }

            private static bool AreEqual(IHighlightWord first, IHighlightWord second)
            {
                if (ReferenceEquals(first, second))
                {
                    return true;
                }
                if (first == null || second == null)
                {
                    return false;
                }
                if (first.CaseSensitive != second.CaseSensitive)
                {
                    return false;
                }
                if (first.ExactMatch != second.ExactMatch)
                {
                    return false;
                }
                if (first.MatchInfixes != second.MatchInfixes)
                {
                    return false;
                }
                return string.Equals(first.Content, second.Content, first.CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// One term occurrence on one page. Its anchor is the first vertex of the first word's
        /// first rectangle, NaN when missing (HasValidPoint false); page -1 when there are no
        /// words.
        /// </summary>
        private sealed class HighlightMatch
        {
            private static readonly PdfPoint s_invalidPoint = new PdfPoint(double.NaN, double.NaN);

            private readonly IHighlightWord m_word;
            private readonly IEnumerable<PdfPageWord> m_words;
            private readonly int m_pageNumber;
            private readonly PdfPoint m_point;
            private readonly bool m_hasValidPoint;

            public HighlightMatch(IHighlightWord word, IEnumerable<PdfPageWord> words)
            {
                m_word = word;
                m_words = words;
                m_pageNumber = words?.FirstOrDefault()?.PageNumber ?? -1;
                PdfPoint? point = words?.FirstOrDefault()?.Rectangles?.FirstOrDefault()?.Vertices?.FirstOrDefault();
                m_point = point ?? s_invalidPoint;
                m_hasValidPoint = UtilityFunctions.IsFinite(m_point.X) && UtilityFunctions.IsFinite(m_point.Y);
            }

            public HighlightMatch(IHighlightWord word, PdfPageWord pageWord)
                : this(word, new PdfPageWord[] { pageWord })
            {
            }

            public IHighlightWord GetWord()
            {
                return m_word;
            }

            public IEnumerable<PdfPageWord> GetWords()
            {
                return m_words;
            }

            public int GetPageNumber()
            {
                return m_pageNumber;
            }

            public PdfPoint GetPoint()
            {
                return m_point;
            }

            public bool HasValidPoint()
            {
                return m_hasValidPoint;
            }
        }

        #endregion

    }
}
