/*
 * Backs a preview control whose preview area is an HTML view, exposing properties that the control
 * binds to through its DataContext. SelectionChanged chooses between an info message and the
 * preview element. It also subscribes to the selected item's PropertyChanged, so later changes to
 * the item re-run the same check on the dispatcher. HtmlDescription supplies the selected item's
 * HTML, or a cached default page when the item has none. The progress properties return fixed
 * values and their setters ignore input. Dispose detaches the handler from the selected item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Windows;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;

namespace TorroNix.Preview.Models
{   
    class HtmlPreviewControlModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// The control is created first and bound to this model; OnPropertyChanged and GetIsEnabled
        /// use its dispatcher, so it must exist before any notification is raised.
        /// </summary>
        public HtmlPreviewControlModel()
        {
            m_ctrl = new Views.PreviewControl();
            m_ctrl.DataContext = this;

            m_infoText = tr._("Preview_Select_a_file_to_display_preview_");
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A notification raised off the UI thread is queued on the control's dispatcher with
        /// BeginInvoke, so it arrives later and asynchronously; on the UI thread it is raised at
        /// once.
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

        /// <summary>
        /// Created lazily on the first read and reused for the rest of the model's lifetime.
        /// </summary>
        public UIElement PreviewElement
        {
            get
            {
                if (m_previewElement == null)
                    CreatePreviewElement();
                return m_previewElement;
            }
        }

        private void CreatePreviewElement()
        {
            m_previewElement = new Views.HtmlPreviewControl();
        }

        public bool ShowPreviewElement
        {
            get
            {
                return m_showPreviewElement;
            }
            set
            {
                if (value != m_showPreviewElement)
                {
                    m_showPreviewElement = value;
                    OnPropertyChanged(nameof(ShowPreviewElement));
                }
            }
        }

        public string HtmlDescription
        {
            get
            {
                // Missing or whitespace-only HTML, including the case of no selection, falls back
                // to the default page.
                if (string.IsNullOrWhiteSpace(m_selectedItem?.Item?.HtmlDescription))
                {
                    return GetDefaultDescription();
                }
                
                return m_selectedItem.Item.HtmlDescription;
            }
        }

        private string GetDefaultDescription()
        {
            // Built on first use and cached, so later calls return the same string.
            if (string.IsNullOrEmpty(m_defaultDescription))
            {
                var document = new System.Text.StringBuilder();
                document.AppendLine($@"<div id=""blocktext"">");
                document.AppendLine($@"<table border=0 width=""100%"">");
                document.AppendLine($@"<tbody>");
                document.AppendLine($@"<tr>");
                document.AppendLine($@"<td width=""100%"">");

                document.Append($@"<h1>");
                document.Append(tr._("HTML_Preview"));
                document.AppendLine($@"</h1>");

                document.AppendLine($@"</td></tr></tbody>");
                document.AppendLine($@"</table></div>");

                m_defaultDescription = document.ToString();
            }

            return m_defaultDescription;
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
                    // ProgressIsIndeterminate is announced as well, so bindings re-read it
                    // whenever the visibility of the info text changes.
                    OnPropertyChanged(nameof(ProgressIsIndeterminate));
                }
            }
        }

        /// <summary>
        /// Progress is never shown here: the getter is constant and any assigned value is
        /// discarded.
        /// </summary>
        public Visibility ProgressVisibility
        {
            get
            {
                return Visibility.Hidden;
            }
            set
            {
                
            }
        }

        public int ProgressValue
        {
            get
            {
                return 0;
            }
            set
            {
                
            }
        }

        public bool ProgressIsIndeterminate
        {
            get
            {
                return false;
            }
            set
            {
                
            }
        }

        /// <summary>
        /// From a non-UI thread this blocks on a synchronous dispatcher call that re-enters the
        /// method on the UI thread, where IsEnabled can be read.
        /// </summary>
        bool GetIsEnabled()
        {
            if (!m_ctrl.Dispatcher.CheckAccess())
            {
                return m_ctrl.Dispatcher.Invoke(() => GetIsEnabled());
            }
            return m_ctrl.IsEnabled;
        }

        string m_infoText;
        bool m_showPreviewElement;
        bool m_showInfoText = true;

        Models.BaseItemPreviewInfo m_selectedItem;
        UIElement m_previewElement;
        string m_defaultDescription;

        /// <summary>
        /// Each call first shows the info text and hides the preview; only a valid, openable item
        /// switches them back. The subscription is swapped only when a different item arrives or
        /// nothing is selected yet. Passing the current item again goes straight to refreshing it.
        /// Commands is announced in the finally block, so it fires on every early return and on
        /// error too.
        /// </summary>
        public void SelectionChanged(BaseItemPreviewInfo info)
        {
            ShowInfoText = true;
            ShowPreviewElement = false;
            try
            {
                if (info != m_selectedItem || m_selectedItem == null)
                {
                    // The old item is detached before the new one is checked, so a rejected
                    // selection still stops the old item from triggering refreshes.
                    if (m_selectedItem?.Item != null)
                    {
                        m_selectedItem.Item.PropertyChanged -= SelectedItemPropertyChanged;
                    }
                    // A disabled control or an invalid item clears the selection, so the next call
                    // is treated as a new selection.
                    if (!GetIsEnabled() || info?.IsValid != true)
                    {
                        InfoText = tr._("Preview_Select_a_file_to_display_preview_");
                        m_selectedItem = null;
                        return;
                    }

                    m_selectedItem = info;
                    m_selectedItem.Item.PropertyChanged += SelectedItemPropertyChanged;
                }

                m_selectedItem.Update();
                // For an item that cannot be opened, the message depends on whether a file name is
                // known, and the preview stays hidden.
                if (!m_selectedItem.CanOpen)
                {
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

                ShowInfoText = false;
                ShowPreviewElement = true;

            }
            catch(Exception ex)
            {
                // The error message stays visible because ShowInfoText was set to true on entry.
                Logging.WriteException(ex);
                InfoText = tr._("Preview_Error___0_", ex.Message);
            }
            finally
            {
                OnPropertyChanged(nameof(Commands));
            }
        }
        /// <summary>
        /// The item may raise this event from any thread, so the refresh is queued on the
        /// dispatcher. The selection can be cleared by the time it runs, hence the null check. Any
        /// property change re-runs SelectionChanged for the current item.
        /// </summary>
        private void SelectedItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            m_ctrl?.Dispatcher?.BeginInvoke(new Action(() =>
            {
                if (m_selectedItem != null)
                {
                    SelectionChanged(m_selectedItem);
                }
            }));
        }
        public IEnumerable<IPreviewAction> Commands { get; set; }
        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Only the item handler is detached here. Calls after the first do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (m_selectedItem?.Item != null)
                    {
                        m_selectedItem.Item.PropertyChanged -= SelectedItemPropertyChanged;
                    }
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
    }
}
