/*
 * Maps lowercase file extensions to Previewer entries and answers from that table whether a local
 * file URI can be previewed or highlighted. Each entry holds a view type, a factory for its
 * preview model and per-format zoom settings. PreloadPreview builds a model on a fresh STA thread
 * and returns a PreviewResult, which CreatePreview later needs as its parameter to pair the model
 * with its view. Preload and DoPreload share the Preloading/Preloaded flags under m_preloadSync,
 * so each Previewer shows its PreloadWnd once. SaveState and RestoreState turn the zoom settings
 * into a delimited string and back.
 */
using DevExpress.Xpf.PdfViewer;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.ClientPlugin.Preview.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using DevExpress.Xpf.Core;
using MelnoTec.DMS.ClientPlugin.Preview.Views;

namespace MelnoTec.DMS.ClientPlugin.Preview {
    /// <summary>
    /// Eine Vorschau im Dokumentenmanagementsystem
    /// </summary>
    [Export(typeof(IDMSPlugin))]
    [Export(typeof(IPreviewPlugin))]
    [DMSPluginMetadataAttribute(typeof(PreviewPlugin))]
    public class PreviewPlugin : IPreviewPlugin
    {
        /// <summary>
        /// Written by the MEF import setter below, so every composed instance overwrites the same
        /// static value; it can be read without a reference to a plugin instance.
        /// </summary>
        internal static IMelveVo MelveVoHelper;

        /// <summary>
        /// Set-only import: MEF assigns the IMelveVo export here, and the setter copies it into the
        /// static field.
        /// </summary>
        [Import(typeof(IMelveVo))]
        private IMelveVo MelveVo { set { MelveVoHelper = value; } }

        /// <summary>
        /// Keys are lowercase extensions with the leading dot, matching what
        /// Path.GetExtension(...).ToLower() yields. Several keys share one Previewer instance, so
        /// those extensions also share its zoom settings and preload flags.
        /// </summary>
        private Dictionary<string, Previewer> m_supported = new Dictionary<string, Previewer>();

        /// <summary>
        /// Guards the Preloading and Preloaded flags of every Previewer; each check-and-set of
        /// those flags happens inside this lock.
        /// </summary>
        private object m_preloadSync = new object();
        /// <summary>
        /// Starts signalled. Preload resets it when a previewer starts loading and sets it when
        /// that one ends, and DoPreload waits on it while another preload is running.
        /// </summary>
        private System.Threading.ManualResetEvent m_preloadEvent = new System.Threading.ManualResetEvent(true);

        public PreviewPlugin()
        {
            // The PDF previewer is the only entry with SupportsHighlighting set, so
            // SupportsHighlighting returns true just for .pdf.
            Previewer pdfPreview = new Previewer()
            {
                ViewType = typeof(PdfPreview),
                PreparePreview = a => new PdfPreviewModel(a),
                SupportsHighlighting = true
            };

            Previewer wordPreview = new Previewer()
            {
                ViewType = typeof(DocumentPreview),
                PreparePreview = a => new DocumentPreviewModel(a)
            };

            Previewer txtPreview = new Previewer()
            {
                ViewType = typeof(PlainTextPreview),
                PreparePreview = a => new PlainTextPreviewModel(a)
            };

            Previewer excelPreview = new Previewer()
            {
                ViewType = typeof(SpreadsheetPreview),
                PreparePreview = a => new SpreadsheetPreviewModel(a)
            };

            Previewer imagePreview = new Previewer()
            {
                ViewType = typeof(ImagePreview),
                PreparePreview = a => new ImagePreviewModel(a)
            };

            Previewer mailPreview = new Previewer()
            {
                ViewType = typeof(MailPreview),
                PreparePreview = a => new MailPreviewModel(a)
            };

            // Dictionary.Add throws on a repeated key, so each extension must be added once.
            m_supported.Add(".pdf", pdfPreview); //Adobe PDF Format
            m_supported.Add(".doc", wordPreview); //Word 97-2003 Dokument
            m_supported.Add(".dot", wordPreview); //Word 97-2003 Vorlage
            m_supported.Add(".rtf", wordPreview); //Rich Text Format
            m_supported.Add(".docx", wordPreview); //Word Dokument (MS Open XML)
            m_supported.Add(".docm", wordPreview); //Word Dokument (MS Open XML, mit Macros)
            m_supported.Add(".dotx", wordPreview); //Word Vorlage (MS Open XML)
            m_supported.Add(".dotm", wordPreview); //Word Vorlage (MS Open XML, mit Macros)

            m_supported.Add(".txt", txtPreview); //Text

            m_supported.Add(".xls", excelPreview); //Excel 97-2003 Arbeitsmappe
            m_supported.Add(".xlw", excelPreview); //Excel 97-2003 Arbeitsmappe
            m_supported.Add(".xlt", excelPreview); //Excel 97-2003 Vorlage
            m_supported.Add(".xlsx", excelPreview); //Excel Arbeitsmappe (MS Open XML)-
            m_supported.Add(".xlsm", excelPreview); //Excel Arbeitsmappe (MS Open XML, mit Makros)
            m_supported.Add(".xltx", excelPreview); //Excel Vorlage (MS Open XML)
            m_supported.Add(".xltm", excelPreview); //Excel Vorlage (MS Open XML, mit Makros)
            m_supported.Add(".xlsb", excelPreview); //Excel 2007 Binary-Arbeitsmappen

            m_supported.Add(".jpg", imagePreview); //JPEG
            m_supported.Add(".jpe", imagePreview); //JPEG
            m_supported.Add(".jpeg", imagePreview); //JPEG
            m_supported.Add(".bmp", imagePreview); //Bitmap
            m_supported.Add(".png", imagePreview); //Portable Network Graphics
            m_supported.Add(".gif", imagePreview); //Graphics Interchange Format (GIF)
            m_supported.Add(".tif", imagePreview); //Tagged Image File Format (TIFF)
            m_supported.Add(".tiff", imagePreview); //Tagged Image File Format (TIFF)
            m_supported.Add(".emf", imagePreview); //Extended Metafile

            m_supported.Add(".eml", mailPreview);
            // ".msg" is registered only where Outlook's automation class is registered (the mail
            // model opens it through Outlook); otherwise such files are reported as unsupported.
            if (Type.GetTypeFromProgID("Outlook.Application") != null)
            {
                m_supported.Add(".msg", mailPreview);
            }
        }

        public async Task Preload()
        {
            // On an STA thread the work is queued on this thread's dispatcher at SystemIdle
            // priority, so it runs only when the dispatcher has nothing else to do.
            if ((ApartmentState.STA == System.Threading.Thread.CurrentThread.GetApartmentState()))
            {
                // Values contains the Word, Excel and image previewers several times, once per
                // extension; the flag check below lets only the first operation for a shared
                // Previewer do the work.
                var tasks = m_supported.Values.Select(pv => Dispatcher.CurrentDispatcher.InvokeAsync(() =>
                {
                    lock (m_preloadSync)
                    {
                        if (pv.Preloaded || pv.Preloading)
                        {
                            return;
                        }
                        pv.Preloading = true;
                        m_preloadEvent.Reset();
                    }

                    try
                    {
                        PreloadWnd wnd = new PreloadWnd();
                        wnd.DataContext = pv.GetView(null);
                        // Any failure in creating or showing the window is swallowed, and the
                        // previewer is still marked as preloaded below, so it is not tried again.
                        wnd.ShowDialog();
                    }
                    catch { }

                    lock (m_preloadSync)
                    {
                        pv.Preloaded = true;
                        pv.Preloading = false;
                        m_preloadEvent.Set();
                    }
                }, DispatcherPriority.SystemIdle).Task).ToArray();

                await Task.WhenAll(tasks);
            }
            else
            {
                // Off an STA thread, a new STA thread preloads the previewers one after another,
                // and the returned task completes through the TaskCompletionSource.
                TaskCompletionSource<Object> completionSource = new TaskCompletionSource<object>();
                System.Threading.Thread t = new System.Threading.Thread(() =>
                {
                    foreach (var pv in m_supported.Values)
                    {
                        lock (m_preloadSync)
                        {
                            if (pv.Preloaded || pv.Preloading)
                            {
                                continue;
                            }
                            pv.Preloading = true;
                            m_preloadEvent.Reset();
                        }
                        try
                        {
                            PreloadWnd wnd = new PreloadWnd();
                            wnd.DataContext = pv.GetView(null);
                            wnd.ShowDialog();
                        }
                        catch { }

                        lock (m_preloadSync)
                        {
                            pv.Preloaded = true;
                            pv.Preloading = false;
                            m_preloadEvent.Set();
                        }
                    }
                    // The result is set only after the loop, so the awaiting caller resumes once
                    // every previewer has been handled; then the dispatcher that CurrentDispatcher
                    // gives this thread is shut down.
                    completionSource.SetResult(null);
                    var dispatcher = Dispatcher.CurrentDispatcher;
                    dispatcher?.InvokeShutdown();
                });
                t.SetApartmentState(ApartmentState.STA);
                t.Start();
                await completionSource.Task;
            }
        }

        /// <summary>
        /// Throws NotSupportedException for a null or non-file URI or for an extension not in
        /// m_supported, which are the cases where SupportsPreview returns false. Otherwise the
        /// returned task yields a PreviewResult pairing the Previewer with the model its
        /// PreparePreview built.
        /// </summary>
        public Task<IPreviewModel> PreloadPreview(IPreviewInfo info)
        {
            //Wir sind von einer einfachen Datei abhängig
            Uri previewUri = info.Uri;

            if (previewUri == null || !previewUri.IsFile)
            {
                throw new NotSupportedException();
            }

            string filepath = previewUri.LocalPath;
            string ext = System.IO.Path.GetExtension(filepath).ToLower();

            if (!m_supported.ContainsKey(ext))
            {
                throw new NotSupportedException();
            }

            // Both steps run on a dedicated STA thread: first the previewer for this extension is
            // preloaded, then the model is created from the preview info.
            Task<PreviewModelBase> previewModelBase = StartSTATask<PreviewModelBase>(() =>
            {
                DoPreload(ext);
                return m_supported[ext].PreparePreview(info);
            });

            // If the STA task faulted, reading t.Result throws an AggregateException, so the
            // returned task faults as well.
            return previewModelBase.ContinueWith(t => (IPreviewModel)new PreviewResult(m_supported[ext], t.Result));
        }

        /// <summary>
        /// Preloads one extension's previewer on the calling thread. It returns at once if the
        /// previewer is already preloaded; if a preload of it is under way, it waits up to 3000 ms
        /// on m_preloadEvent and returns without loading it itself.
        /// </summary>
        private void DoPreload(string ext)
        {
            lock (m_preloadSync)
            {
                if (m_supported[ext].Preloaded)
                {
                    return;
                }
                else if (m_supported[ext].Preloading)
                {
                    m_preloadEvent.WaitOne(3000);
                    return;
                }

                m_supported[ext].Preloading = true;
            }

            // As in Preload, errors are ignored and the previewer is still flagged as preloaded.
            try
            {
                PreloadWnd wnd = new PreloadWnd();
                wnd.DataContext = m_supported[ext].GetView(null);
                wnd.ShowDialog();
            }
            catch { }

            lock (m_preloadSync)
            {
                m_supported[ext].Preloaded = true;
                m_supported[ext].Preloading = false;
            }
        }

        /// <summary>
        /// param must be the PreviewResult produced by PreloadPreview's task; anything else, null
        /// included, throws NotSupportedException.
        /// </summary>
        public IPreview CreatePreview(System.Windows.UIElement currentCtrl, object param)
        {
            PreviewResult pm = param as PreviewResult;
            if (pm == null)
            {
                throw new NotSupportedException();
            }

            return new PreviewHandle(pm.GetPreviewer(), pm.GetModel(), currentCtrl);
        }

        /// <summary>
        /// Returns false instead of throwing: null or non-file URIs fail the first check, and any
        /// exception while taking the extension lands in the catch below.
        /// </summary>
        public bool SupportsPreview(Uri uri)
        {
            //Wir sind von einer einfachen Datei abhängig
            if (uri == null || !uri.IsFile)
            {
                return false;
            }

            try
            {
                string filepath = uri.LocalPath;
                string ext = System.IO.Path.GetExtension(filepath).ToLower();
                return m_supported.ContainsKey(ext);
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Same lookup as SupportsPreview, but reports the matched Previewer's SupportsHighlighting
        /// flag; unknown extensions give false.
        /// </summary>
        public bool SupportsHighlighting(Uri uri)
        {
            //Wir sind von einer einfachen Datei abhängig
            if (uri == null || !uri.IsFile)
            {
                return false;
            }

            try
            {
                string filepath = uri.LocalPath;
                string ext = System.IO.Path.GetExtension(filepath).ToLower();
                if (m_supported.TryGetValue(ext, out var previewer))
                {
                    return previewer.SupportsHighlighting;
                }
            }
            catch { }

            return false;
        }

        public string SaveState()
        {
            // Writes one entry per extension whose settings changed, as extension|mode as int|zoom
            // factor|ExpandMetadata, joined with ';', e.g. .pdf|1|1.5|True, with the factor
            // formatted in the current culture. Word, Excel and image extensions share a
            // Previewer, so one changed setting yields an entry for every extension of that
            // previewer. If nothing changed, the result is an empty string.
            return String.Join(";", m_supported.Where(a => a.Value.ZoomSettings.Changed).Select(a => String.Format("{0}|{1}|{2}|{3}", a.Key, (int)a.Value.ZoomSettings.Mode, a.Value.ZoomSettings.ZoomFactor, a.Value.ZoomSettings.ExpandMetadata)));
        }

        /// <summary>
        /// Every zoom setting is reset to its default first, so a null or empty state, or any
        /// skipped entry, leaves the defaults in place.
        /// </summary>
        public void RestoreState(string state)
        {
            foreach (var pair in m_supported.Values)
            {
                pair.ZoomSettings.ToDefault();
            }

            if (String.IsNullOrEmpty(state))
            {
                return;
            }

            string [] elems = state.Split(';');
            foreach (var element in elems)
            {
                // Entries with other than three or four fields, or with an extension not in the
                // table, are skipped. A mode or factor that fails to parse keeps the default set
                // above.
                string [] settings = element.Split('|');
                try
                {
                    if (settings.Length != 3 && settings.Length != 4)
                    {
                        continue;
                    }
                    
                    if (!m_supported.ContainsKey(settings[0]))
                    {
                        continue;
                    }

                    int mode = 0;
                    if (Int32.TryParse(settings[1], out mode))
                    {
                        m_supported[settings[0]].ZoomSettings.Mode = (ZoomSettings.ZoomMode)mode;
                    }

                    float factor = 1.0f;
                    if (Single.TryParse(settings[2], out factor))
                    {
                        m_supported[settings[0]].ZoomSettings.ZoomFactor = factor;
                    }

                    // ExpandMetadata is true when there is no fourth field; if a fourth field
                    // fails to parse, Boolean.TryParse sets it to false. Example: .docx|2|0.75
                    // sets mode 2, factor 0.75 and ExpandMetadata true. Later entries for
                    // extensions sharing the same Previewer overwrite earlier ones.
                    bool expandMetaData = true;
                    if (settings.Length > 3)
                    {
                        //dont care for ambiguity issue
                        Boolean.TryParse(settings[3], out expandMetaData);
                    }

                    m_supported[settings[0]].ZoomSettings.ExpandMetadata = expandMetaData;
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Die Extensions, die für eine Preview in Frage kommen.
        /// </summary>
        public class Previewer
        {
            /// <summary>
            /// One per supported format group: the view type to instantiate, the factory for its
            /// model, the zoom settings handed to each new view, and the preload flags that the
            /// plugin guards with m_preloadSync.
            /// </summary>
            public ZoomSettings ZoomSettings { get => m_zoomSettings; }

            public bool Preloading { get => m_preloading; set => m_preloading = value; }
            public bool Preloaded { get => m_preloaded; set => m_preloaded = value; }
            public Type ViewType { get => m_viewType; set => m_viewType = value; }
            public bool SupportsHighlighting { get => m_highlighting; set => m_highlighting = value; }

            public Func<IPreviewInfo, PreviewModelBase> PreparePreview { get => m_prepare; set => m_prepare = value; }

            private ZoomSettings m_zoomSettings = new ZoomSettings();
            private bool m_preloading;
            private bool m_preloaded;
            private Type m_viewType;
            private bool m_highlighting;
            /// <summary>
            /// Until a factory is assigned, PreparePreview returns null.
            /// </summary>
            private Func<IPreviewInfo, PreviewModelBase> m_prepare = a => null;

            /// <summary>
            /// Returns null when no ViewType is set or no model is given. Otherwise it reuses the
            /// view inside an existing PreviewHost if that view has the same type and is not
            /// faulted, or creates a new one, and puts it with the model into that host or into a
            /// new one.
            /// </summary>
            public System.Windows.UIElement GetView(PreviewModelBase obj, System.Windows.UIElement currentView = null)
            {
                if (ViewType == null)
                {
                    return null;
                }

                if (obj == null)
                {
                    return null;
                }

                PreviewBase preview = (currentView as PreviewHost)?.PreviewControl as PreviewBase;
                if (preview == null || ViewType != preview.GetType() || preview.IsFaulted)
                {
                    try
                    {
                        // ViewType needs a constructor taking ZoomSettings. If creation throws,
                        // the error is logged and a faulted PreviewBase showing a translated
                        // message takes its place, so a host is still returned.
                        preview = (PreviewBase)Activator.CreateInstance(ViewType, ZoomSettings);
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                        preview = new PreviewBase() { IsFaulted = true, ErrorDisplay = Translator._("Failed_Create_Preview") };
                    }
                }

                if (currentView is PreviewHost ctrl)
                {
                    ctrl.PreviewControl = preview;
                    ctrl.DataContext = obj;
                    return ctrl;
                }

                return new PreviewHost() { PreviewControl = preview, DataContext = obj };
            }


        }

        /// <summary>
        /// Carries the Previewer and the model from PreloadPreview to CreatePreview inside the
        /// IPreviewModel handed to the caller.
        /// </summary>
        private class PreviewResult : IPreviewModel
        {
            private readonly Previewer preview;
            private readonly PreviewModelBase m_previewModel;

            public PreviewResult(Previewer preview, PreviewModelBase previewModel)
            {
                this.preview = preview;
                m_previewModel = previewModel;
            }

            public Previewer GetPreviewer() => preview;

            public PreviewModelBase GetModel() => m_previewModel;


            /// <summary>
            /// Replaces the Info on the existing model rather than building a new one.
            /// </summary>
            public void UpdatePreviewInfo(IPreviewInfo info)
            {
                this.GetModel().Info = info;
            }
        }

        /// <summary>
        /// Runs func on a new STA thread, which WPF controls need, and exposes its outcome as a
        /// task: the return value becomes the result, and any exception faults the task.
        /// </summary>
        public static Task<T> StartSTATask<T>(Func<T> func)
        {
            var tcs = new TaskCompletionSource<T>();
            System.Threading.Thread thread = null;
            // thread is declared before it is assigned so the lambda can look up its own
            // dispatcher; the lambda reads the variable only when it runs, which is after
            // assignment.
            thread = new System.Threading.Thread(() =>
            {
                try
                {
                    tcs.SetResult(func());
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
                finally
                {
                    var dispatcher = Dispatcher.FromThread(thread);
                    if (dispatcher != null)
                    {
                        // need to shut down this thread's wpf dispatcher
                        dispatcher.InvokeShutdown();
                    }
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return tcs.Task;
        }

    }
}
