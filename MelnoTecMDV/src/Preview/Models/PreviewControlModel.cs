/*
 * Drives the plug-in based preview. On a selection change it validates the item, shows status text
 * with an indeterminate progress indicator, and hands the item to a BackgroundWorker. On the
 * worker thread, a plug-in is chosen by file extension, the file is downloaded and the plug-in
 * preloads a model. In the completion handler, the plug-in builds the view that replaces the
 * previous preview. Selecting again with the same hash and extension only updates the loaded
 * model. The static SaveState and RestoreState persist each plug-in's settings in UI state under a
 * key derived from the plug-in's name.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Windows;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;

namespace TorroNix.Preview.Models
{   
    class PreviewControlModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// The worker is wired once here; cancellation support is enabled because SelectionChanged
        /// calls CancelAsync on it.
        /// </summary>
        public PreviewControlModel()
        {
            m_ctrl = new Views.PreviewControl();
            m_ctrl.DataContext = this;

            m_infoText = tr._("Preview_Select_a_file_to_display_preview_");

            m_bgWorker.DoWork += this.BackgroundSelectionChanged;
            m_bgWorker.WorkerSupportsCancellation = true;
            m_bgWorker.RunWorkerCompleted += LoadingCompleted;
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The worker thread also sets InfoText and ProgressVisibility, so off-thread notifications
        /// are queued asynchronously on the control's dispatcher.
        /// </summary>
        private void OnPropertyChanged(string name)
        {
            if (!m_ctrl.Dispatcher.CheckAccess())
            {
                m_ctrl.Dispatcher.BeginInvoke(new Action(() =>
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
                }));
            }
            else
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }

        private Views.PreviewControl m_ctrl;
        public UIElement Control { get { return m_ctrl; } }

        public UIElement PreviewElement
        {
            get
            {
                // Comes from the current IPreview and is null until a load completes.
                return m_preview?.Control;
            }
        }

        public bool ShowPreviewElement
        {
            get
            {
                return m_showPreviewElement;
            }
        }

        /// <summary>
        /// A null argument only hides the preview area and leaves the current preview in place. A
        /// different preview disposes the old one. PreviewElement is then announced twice, first
        /// with null and then with the new view. Any non-null preview also makes the area visible.
        /// </summary>
        void SetPreviewElement(IPreview pref)
        {
            if (pref == null)
            {
                m_showPreviewElement = false;
                OnPropertyChanged(nameof(ShowPreviewElement));
                return;
            }
            if (m_preview != pref)
            {
                (m_preview as IDisposable)?.Dispose();
                m_preview = null;
                OnPropertyChanged(nameof(PreviewElement));

                m_preview = pref;
                OnPropertyChanged(nameof(PreviewElement));
            }
            if (!m_showPreviewElement)
            {
                m_showPreviewElement = true;
                OnPropertyChanged(nameof(ShowPreviewElement));
            }
        }
        public string InfoText
        {
            get
            {
                return m_infoText;
            }
            set
            {
                if (value != m_infoText)
                {
                    m_infoText = value;
                    OnPropertyChanged(nameof(InfoText));
                }
            }
        }

        public bool ShowInfoText
        {
            get
            {
                return m_showInfoText;
            }
            set
            {
                if (value != m_showInfoText)
                {
                    m_showInfoText = value;
                    OnPropertyChanged(nameof(ShowInfoText));
                    OnPropertyChanged(nameof(ProgressIsIndeterminate));
                }
            }
        }

        public Visibility ProgressVisibility
        {
            get
            {
                return m_progressVisibility;
            }
            set
            {
                if (value != m_progressVisibility)
                {
                    m_progressVisibility = value;
                    OnPropertyChanged(nameof(ProgressVisibility));
                    OnPropertyChanged(nameof(ProgressIsIndeterminate));
                }
            }
        }

        public int ProgressValue
        {
            get
            {
                return m_progressValue;
            }
            set
            {
                if (value != m_progressValue)
                {
                    m_progressValue = value;
                    OnPropertyChanged(nameof(ProgressValue));
                }
            }
        }

        public bool ProgressIsIndeterminate
        {
            get
            {
                // True only while the flag is set, the info text is shown and progress is visible.
                // This is why the ShowInfoText and ProgressVisibility setters also announce this
                // property.
                return m_progressIsIndeterminate && m_showInfoText && (m_progressVisibility == Visibility.Visible);
            }
            set
            {
                if (value != m_progressIsIndeterminate)
                {
                    m_progressIsIndeterminate = value;
                    OnPropertyChanged(nameof(ProgressIsIndeterminate));
                }
            }
        }

        /// <summary>
        /// From a non-UI thread this blocks on a synchronous dispatcher call that re-enters on the
        /// UI thread.
        /// </summary>
        bool GetIsEnabled()
        {
            if (!m_ctrl.Dispatcher.CheckAccess())
            {
                return m_ctrl.Dispatcher.Invoke(() => GetIsEnabled());
            }
            return m_ctrl.IsEnabled;
        }

        IPreview m_preview;
        int m_progressValue;
        string m_infoText;
        Visibility m_progressVisibility = Visibility.Hidden;
        bool m_progressIsIndeterminate = true;
        bool m_showInfoText = true;

        BackgroundWorker m_bgWorker = new BackgroundWorker();
        /// <summary>
        /// Holds an item parked while the worker was busy; LoadingCompleted starts it once the
        /// current run ends.
        /// </summary>
        BaseItemPreviewInfo m_itemToLoad;
        BaseItemPreviewInfo m_selectedItem;
        IPreviewModel m_loadedModel;
        /// <summary>
        /// Hash and extension recorded at selection time, used to detect an unchanged item. Both
        /// are cleared before each new selection is evaluated.
        /// </summary>
        string m_selectedItemHash;
        string m_selectedItemExt;
        bool m_showPreviewElement;
        /// <summary>
        /// With an existing selection, an info with the same hash and extension only refreshes the
        /// loaded model, even if it is a different object. For example, re-selecting a file with
        /// hash "AB12" and ".pdf" goes to UpdateItem, while the same hash with ".txt" forces a full
        /// reload.
        /// </summary>
        public void SelectionChanged(BaseItemPreviewInfo info)
        {
            if (m_selectedItem != null)
            {
                //check if item was not changed
                if (m_selectedItemHash == info?.Hash)
                {
                    if (info?.Extension == m_selectedItemExt)
                    {
                        //only update item and do not preview again
                        UpdateItem(info);
                        return;
                    }
                }
            }
            // CancelAsync only requests cancellation. A run that still finishes is dropped in
            // LoadingCompleted when its item is no longer the selection.
            if (m_bgWorker.IsBusy)
                m_bgWorker.CancelAsync();

            // Stays false on every early return and on error, so the finally block hides the
            // preview area; it becomes true only when a load is about to start.
            bool success = false;
            ShowInfoText = true;
            try
            {
                if (m_selectedItem?.Item != null)
                {
                    m_selectedItem.Item.PropertyChanged -= SelectedItemPropertyChanged;
                }

                m_selectedItemHash = null;
                m_selectedItemExt = null;

                // Clearing the selection here also disables the unchanged-item shortcut for the
                // next call.
                if (!GetIsEnabled() || info?.IsValid != true)
                {
                    ProgressVisibility = Visibility.Hidden;
                    InfoText = tr._("Preview_Select_a_file_to_display_preview_");
                    m_selectedItem = null;
                    return;
                }

                m_selectedItem = info;
                m_selectedItemHash = info.Hash;
                m_selectedItemExt = info.Extension;
                m_selectedItem.Item.PropertyChanged += SelectedItemPropertyChanged;

                m_selectedItem.Update();
                // For an item that cannot be opened, progress is hidden, the message depends on
                // whether a file name is known, and the finally block hides the preview area.
                if(!m_selectedItem.CanOpen)
                {
                    ProgressVisibility = Visibility.Hidden;
                    if (m_selectedItem.HasFileName)
                    {
                        InfoText = tr._("Preview_No_preview_available_for");
                    }
                    else
                    {
                        InfoText = tr._("Preview_Select_a_file_to_display_preview_");
                    }
                    return;
                }

                InfoText = tr._("Preview_Loading_");
                ProgressIsIndeterminate = true;
                ProgressVisibility = Visibility.Visible;
                success = true;

                // A BackgroundWorker cannot start a second run while busy, so the item is parked
                // and started from LoadingCompleted. If several selections arrive meanwhile, only
                // the last one parked is loaded.
                if (m_bgWorker.IsBusy)
                {
                    m_itemToLoad = m_selectedItem;
                    m_bgWorker.CancelAsync();
                }
                else
                {
                    m_bgWorker.RunWorkerAsync(m_selectedItem);
                }

            }
            catch(Exception ex)
            {
                Logging.WriteException(ex);
                ProgressVisibility = Visibility.Hidden;
                InfoText = tr._("Preview_Error___0_", ex.Message);
            }
            finally
            {
                if (!success)
                {
                    SetPreviewElement(null);
                }
            }
        }
        /// <summary>
        /// The event is queued on the dispatcher because the item may raise it from another thread.
        /// A reload happens only when the hash or extension differs from the values recorded at
        /// selection; other property changes are ignored.
        /// </summary>
        private void SelectedItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            m_ctrl?.Dispatcher?.BeginInvoke(new Action(() =>
            {
                if (m_selectedItem != null)
                {
                    if ((m_selectedItem.Hash != m_selectedItemHash)
                        || (m_selectedItem.Extension != m_selectedItemExt))
                    {
                        SelectionChanged(m_selectedItem);
                    }
                }
            }));
        }

        private static void InitPlugins()
        {
            PluginManager.Instance.InitPreviewPlugins();
        }

        /// <summary>
        /// The key is "preview.params_" plus the plug-in name with spaces replaced by underscores
        /// and lower-cased; "Image Viewer" becomes "preview.params_image_viewer". An empty or null
        /// state removes the key. Any exception is logged and ends the loop, leaving the remaining
        /// plug-ins unsaved.
        /// </summary>
        public static void SaveState(UIState state)
        {
            try
            {
                InitPlugins();
                foreach (var plugin in PluginManager.Instance.PreviewPlugins)
                {
                    var paramName = "preview.params_" + plugin.Metadata.Name.Replace(' ', '_').ToLower();
                    var value = plugin.Value.SaveState();
                    if (string.IsNullOrEmpty(value))
                    {
                        if (state.StringParameters.ContainsKey(paramName))
                            state.StringParameters.Remove(paramName);
                    }
                    else
                    {
                        state.StringParameters[paramName] = value;
                    }
                }
            }
            catch (Exception ex)
            {
                MelnoTec.Common.Logging.WriteException(ex);
            }
        }

        /// <summary>
        /// Uses the same key as SaveState; a plug-in with no saved entry receives null.
        /// </summary>
        public static void RestoreState(UIState state)
        {
            try
            {
                InitPlugins();
                foreach (var plugin in PluginManager.Instance.PreviewPlugins)
                {
                    var paramName = "preview.params_" + plugin.Metadata.Name.Replace(' ', '_').ToLower();
                    var value = state.StringParameters.ContainsKey(paramName) ? state.StringParameters[paramName] : null;
                    plugin.Value.RestoreState(value);
                }
            }
            catch (Exception ex)
            {
                MelnoTec.Common.Logging.WriteException(ex);
            }
        }

        /// <summary>
        /// Forwards the item to the model from the last completed load; does nothing before any
        /// load has completed.
        /// </summary>
        void UpdateItem(BaseItemPreviewInfo item)
        {
            m_loadedModel?.UpdatePreviewInfo(item);
        }

        /// <summary>
        /// Runs on the worker thread. It picks the plug-in by extension, downloads the file (which
        /// sets the item's Uri), then preloads the model. Building the view is deferred to a
        /// factory that LoadingCompleted invokes. Early returns leave e.Result null and only set
        /// InfoText. Progress is hidden in every case.
        /// </summary>
        void BackgroundSelectionChanged(object sender, DoWorkEventArgs e)
        {
            if (!(e.Argument is BaseItemPreviewInfo item))
                return;
            try
            {
                InitPlugins();
                var plugin = item.GetPlugin();
                if (plugin == null)
                {
                    InfoText = tr._("Preview_No_preview_available_for");
                    return;
                }

                if (!item.DownloadFile(e))
                {
                    InfoText = tr._("Preview_Error_loading_item");
                    return;
                }

                // Reading Result blocks the worker until the task finishes, and failures from the
                // task reach this catch wrapped in an AggregateException.
                var model = System.Threading.Tasks.Task.Run(() => plugin.PreloadPreview(item)).Result;
                e.Result = new LoadResult { Info = item, ViewFactory = new Func<UIElement, IPreview>((uiElem) => plugin.CreatePreview(uiElem, model)), Model = model };
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                InfoText = tr._("Preview_Error___0_", ex.Unwrap().Message);
            }
            finally
            {
                ProgressVisibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// A parked item is started first, because the worker is no longer busy at this point. A
        /// null result, or one for an item that is no longer selected, returns early; the finally
        /// block then hides progress and the preview area. A run flagged as cancelled returns
        /// before any of this and leaves the view untouched.
        /// </summary>
        private void LoadingCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (m_itemToLoad != null)
            {
                m_bgWorker.RunWorkerAsync(m_itemToLoad);
                m_itemToLoad = null;
            }
            if (e.Cancelled)
            {
                return;
            }
            bool success = false;
            try
            {
                if (e.Result == null)
                {
                    return;
                }
                var obj = (LoadResult)e.Result;
                if (obj.Info != m_selectedItem)
                    return;

                m_loadedModel = obj.Model;
                // The factory receives the view currently shown (null on the first load).
                // SetPreviewElement then disposes the previous preview if the new one differs.
                SetPreviewElement(obj.ViewFactory(PreviewElement));
                success = true;

                ShowInfoText = false;
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                InfoText = tr._("Preview_Error___0_", ex.Unwrap().Message);
            }
            finally
            {
                ProgressVisibility = Visibility.Hidden;
                if (!success)
                    SetPreviewElement(null);
            }
        }
        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Disposes the worker and detaches the item handler. SetPreviewElement(null) hides the
        /// preview area. Calls after the first do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    m_bgWorker.Dispose();
                    if (m_selectedItem?.Item != null)
                    {
                        m_selectedItem.Item.PropertyChanged -= SelectedItemPropertyChanged;
                    }
                    SetPreviewElement(null);
                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        void IDisposable.Dispose()
        {
            // Do not change this code.Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion

        /// <summary>
        /// Carries a worker result to the completion handler: the item it was loaded for, used to
        /// reject stale results, the preloaded model, and a factory that builds the view from that
        /// model.
        /// </summary>
        private sealed class LoadResult
        {
            public IPreviewInfo Info { get; set; }
            public Func<UIElement, IPreview> ViewFactory { get; set; }
            public IPreviewModel Model { get; set; }
        }
    }
}
