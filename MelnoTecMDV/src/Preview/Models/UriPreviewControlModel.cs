/*
 * Shows a preview for a selected URI. It owns a PreviewControl view whose DataContext is this
 * object. On a BackgroundWorker thread it finds a preview plugin that accepts the URI and lets
 * that plugin preload its data, then builds the plugin's preview element in the completion
 * handler. Progress and info-text properties raise PropertyChanged on the control's dispatcher, so
 * bindings update while the worker runs. UriChanged starts a load or queues one in m_uriToLoad,
 * and each result is checked against m_selectedUri so only the latest selection is displayed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;

namespace TorroNix.Preview.Models
{
    class UriPreviewControlModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Created in the constructor and never replaced; its Dispatcher is used to marshal
        /// notifications and reads that may come from the worker thread.
        /// </summary>
        private Views.PreviewControl m_ctrl;
        /// <summary>
        /// Current plugin preview; it is only replaced through SetPreviewElement, which disposes
        /// the previous one.
        /// </summary>
        private IPreview m_preview;

        private Visibility m_progressVisibility = Visibility.Hidden;
        private int m_progressValue;
        private bool m_progressIsIndeterminate = true;

        private string m_infoText;
        private bool m_showInfoText = true;

        private System.ComponentModel.BackgroundWorker m_bgWorker = new System.ComponentModel.BackgroundWorker();

        /// <summary>
        /// URI waiting for the running load to finish; LoadingCompleted starts it and clears it.
        /// </summary>
        private Uri m_uriToLoad;
        /// <summary>
        /// Latest URI accepted by UriChanged, or null when nothing is previewable; results for any
        /// other URI are dropped.
        /// </summary>
        private Uri m_selectedUri;

        public UriPreviewControlModel()
        {
            m_ctrl = new Views.PreviewControl();
            m_ctrl.DataContext = this;

            m_infoText = tr._("No file selected");

            // DoWork runs BackgroundUriChanged on a pool thread, so the property setters it calls
            // must tolerate a non-UI thread.
            m_bgWorker.DoWork += BackgroundUriChanged;
            m_bgWorker.WorkerSupportsCancellation = true;
            m_bgWorker.RunWorkerCompleted += LoadingCompleted;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            // Setters are called from BackgroundUriChanged on the worker thread, so the
            // notification is reposted asynchronously to the control's dispatcher and rerun there.
            if (!m_ctrl.Dispatcher.CheckAccess())
            {
                m_ctrl.Dispatcher.BeginInvoke(new Action(() => OnPropertyChanged(name)));
                return;
            }

            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public UIElement Control { get { return m_ctrl; } }
        public UIElement PreviewElement { get { return m_preview?.Control; } }

        private void SetPreviewElement(IPreview prev)
        {
            // Reference check: passing the current preview again does nothing, so a preview still
            // in use is not disposed; passing null disposes it and clears PreviewElement.
            if (this.m_preview != prev)
            {
                m_preview?.Dispose();
                this.m_preview = prev;

                OnPropertyChanged("PreviewElement");
            }
        }

        public string InfoText
        {
            get { return m_infoText; }
            set
            {
                if (value != m_infoText)
                {
                    m_infoText = value;
                    OnPropertyChanged("InfoText");
                }
            }
        }

        public bool ShowInfoText
        {
            get { return m_showInfoText; }
            set
            {
                if (value != m_showInfoText)
                {
                    m_showInfoText = value;
                    OnPropertyChanged("ShowInfoText");
                    // The ProgressIsIndeterminate getter reads ShowInfoText, so bindings to it
                    // must be refreshed too.
                    OnPropertyChanged("ProgressIsIndeterminate");
                }
            }
        }

        public System.Windows.Visibility ProgressVisibility
        {
            get { return m_progressVisibility; }
            set
            {
                if (value != m_progressVisibility)
                {
                    m_progressVisibility = value;
                    OnPropertyChanged("ProgressVisibility");
                    OnPropertyChanged("ProgressIsIndeterminate");
                }
            }
        }

        public int ProgressValue
        {
            get { return m_progressValue; }
            set
            {
                if (value != m_progressValue)
                {
                    m_progressValue = value;
                    OnPropertyChanged("ProgressValue");
                }
            }
        }

        public bool ProgressIsIndeterminate
        {
            // True only when all three hold; e.g. flag true and info text shown but progress
            // Hidden gives false.
            get { return m_progressIsIndeterminate && m_showInfoText && (m_progressVisibility == Visibility.Visible); }
            set
            {
                if (value != m_progressIsIndeterminate)
                {
                    m_progressIsIndeterminate = value;
                    OnPropertyChanged("ProgressIsIndeterminate");
                }
            }
        }

        private bool GetIsEnabled()
        {
            if (!m_ctrl.Dispatcher.CheckAccess())
            {
                // Synchronous Invoke: a caller on another thread blocks until the UI thread
                // returns IsEnabled.
                return m_ctrl.Dispatcher.Invoke(new Func<bool>(() => GetIsEnabled()));
            }

            return m_ctrl.IsEnabled;
        }

        /// <summary>
        /// URI to preview (has to be processed in a background thread)
        /// </summary>
        public void UriChanged(Uri uri)
        {
            // CancelAsync only sets a request; IsBusy stays true until the run ends, which is why
            // the busy branch below queues the URI.
            if (m_bgWorker.IsBusy)
            {
                m_bgWorker.CancelAsync();
            }

            // Stays false on every path that does not hand a load to the worker, so the finally
            // block clears the old preview; e.g. a null uri sets the no-preview text, returns, and
            // the old preview is disposed.
            bool haveSetElement = false;
            ShowInfoText = true;

            try
            {
                if (!GetIsEnabled() || uri == null)
                {
                    ProgressVisibility = Visibility.Hidden;
                    InfoText = tr._("No preview available for selected file");

                    m_selectedUri = null;
                    return;
                }

                m_selectedUri = uri;
                InfoText = tr._("Preview initialization");

                ProgressIsIndeterminate = true;
                ProgressVisibility = Visibility.Visible;
                haveSetElement = true;

                // RunWorkerAsync throws InvalidOperationException while busy, so the URI is stored
                // instead; if several selections arrive during one load, only the last stored one
                // is loaded.
                if (m_bgWorker.IsBusy)
                {
                    m_uriToLoad = uri;
                    m_bgWorker.CancelAsync();
                }
                else
                {
                    m_bgWorker.RunWorkerAsync(uri);
                }
            }
            catch (Exception ex)
            {
                // If the exception arises before haveSetElement is set, the finally block also
                // clears the preview.
                Logging.WriteException(ex);

                ProgressVisibility = Visibility.Hidden;
                InfoText = tr._("Loading preview failed: {0}", ex.Message);
            }
            finally
            {
                if (!haveSetElement)
                {
                    SetPreviewElement(null);
                }
            }
        }

        private void InitPlugins()
        {
            // Called before every plugin enumeration here, including from the worker thread.
            PluginManager.Instance.InitPreviewPlugins();
        }

        public void SaveState(UIState state)
        {
            try
            {
                InitPlugins();

                foreach (var item in PluginManager.Instance.PreviewPlugins)
                {
                    // E.g. a plugin named "Image View" gets "PreviewPlugin_image_view";
                    // RestoreState builds the same key and must stay in step.
                    string key = "PreviewPlugin_" + item.Metadata.Name.Replace(' ', '_').ToLower();

                    string pState = item.Value.SaveState();

                    // An empty result removes any stored entry, so old data is not handed back on
                    // restore.
                    if (!string.IsNullOrEmpty(pState))
                    {
                        state.StringParameters[key] = pState;
                    }
                    else
                    {
                        if (state.StringParameters.ContainsKey(key))
                        {
                            state.StringParameters.Remove(key);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed; plugins after the failing one are not saved.
                Logging.WriteException(ex);
            }
        }

        public void RestoreState(UIState state)
        {
            try
            {
                InitPlugins();

                foreach (var item in PluginManager.Instance.PreviewPlugins)
                {
                    string key = "PreviewPlugin_" + item.Metadata.Name.Replace(' ', '_').ToLower();

                    // A missing key passes null, so every plugin's RestoreState is called even
                    // without saved data.
                    string data = state.StringParameters.ContainsKey(key) ? (state.StringParameters[key] as string) : null;

                    item.Value.RestoreState(data);
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }


        /// <summary>
        /// Passed into each PreviewInformation built by the background load.
        /// </summary>
        public IEnumerable<IPreviewAction> Commands { get; set; }

        private void BackgroundUriChanged(object sender, DoWorkEventArgs e)
        {
            Uri uri = e.Argument as Uri;

            try
            {
                InitPlugins();

                // The first plugin in PluginManager order that supports the URI wins.
                var plugin = PluginManager.Instance.PreviewPlugins
                    .FirstOrDefault(a => a.Value.SupportsPreview(uri))?.Value;

                if (plugin == null)
                {
                    InfoText = tr._("File format is not supported");
                    // e.Result stays null, so LoadingCompleted only hides progress and clears the
                    // preview, leaving this message visible.
                    return;
                }

                var info = new PreviewInformation(uri, Commands, null, null);

                // Blocks the worker thread until the plugin's preload finishes; its failures
                // arrive as AggregateException and are handled below.
                var selData = System.Threading.Tasks.Task.Run(() => { return plugin.PreloadPreview(info).Result; }).Result;

                // Only the preloaded data is produced here; the UIElement is created later by this
                // closure in LoadingCompleted.
                e.Result = new LoadResult
                {
                    Uri = uri,
                    CreatePreview = new Func<UIElement, IPreview>((prevControl) =>
                    {
                        return plugin.CreatePreview(prevControl, selData);
                    })
                };
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);

                // Unwraps nested AggregateExceptions; e.g. one wrapping an IOException shows the
                // IOException's message.
                while (ex is AggregateException && (ex.InnerException != null))
                {
                    ex = ex.InnerException;
                }

                InfoText = tr._("Loading preview failed: {0}", ex.Message);
            }
            finally
            {
                // Runs on every exit, including the unsupported-format return.
                ProgressVisibility = Visibility.Hidden;
            }
        }

        private void LoadingCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The worker is no longer busy when this event is raised, so the queued load can start
            // here, before this result is processed.
            if (m_uriToLoad != null)
            {
                m_bgWorker.RunWorkerAsync(m_uriToLoad);
                m_uriToLoad = null;
            }

            if (e.Cancelled)
                return;

            bool haveSetElement = false;
            try
            {
                if (e.Result == null)
                    return;

                LoadResult result = (LoadResult)e.Result;
                // Stale result: if A was loading when B was selected, A's result is dropped here,
                // the finally block clears the preview, and B's queued load follows.
                if (result.Uri != m_selectedUri)
                    return;

                // The old preview's element is passed to the plugin before SetPreviewElement
                // disposes that preview.
                SetPreviewElement(result.CreatePreview(PreviewElement));
                haveSetElement = true;
                // Hiding the info text also makes ProgressIsIndeterminate report false.
                ShowInfoText = false;
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);

                while (ex is AggregateException && (ex.InnerException != null))
                {
                    ex = ex.InnerException;
                }

                InfoText = tr._("Loading preview failed: {0}", ex.Message);
            }
            finally
            {
                ProgressVisibility = Visibility.Hidden;

                if (!haveSetElement)
                {
                    SetPreviewElement(null);
                }
            }
        }

        #region IDisposable Support
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls do nothing.
            if (!disposedValue)
            {
                if (disposing)
                {
                    m_bgWorker.Dispose();
                }

                disposedValue = true;
            }
        }

        // Dieser Code wird hinzugefügt, um das Dispose-Muster richtig zu implementieren.
        void IDisposable.Dispose()
        {
            Dispose(true);
        }
        #endregion

        /// <summary>
        /// Pairs the loaded URI with the deferred factory so LoadingCompleted can compare it with
        /// m_selectedUri before creating any UI.
        /// </summary>
        private sealed class LoadResult
        {
            public Uri Uri { get; set; }
            public Func<UIElement, IPreview> CreatePreview { get; set; }
        }
    }
}
