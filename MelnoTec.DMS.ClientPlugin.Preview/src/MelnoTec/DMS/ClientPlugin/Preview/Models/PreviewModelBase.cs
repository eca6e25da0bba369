/*
 * Holds the state shared by every preview model: the preview info, the file, page-action and
 * attachment providers, the file icon, and 1-based paging. Subclasses call this constructor first,
 * then assign their own providers and document content. Changing Info later pushes the new file
 * name to both action providers. Dispose only records that disposal happened; subclasses override
 * Dispose(bool) to release what they hold.
 */
using MelnoTec.DMS.ClientPlugin.API;
using DevExpress.Mvvm;
using System;
using System.Windows.Media;
using MelnoTec.Common.WPF;

namespace MelnoTec.DMS.ClientPlugin.Preview.Models
{
    public abstract class PreviewModelBase : ViewModelBase, IDisposable
    {
        public IPreviewInfo Info
        {
            get => GetValue<IPreviewInfo>();
            // The callback runs when the stored value changes; during construction no providers
            // exist yet, so the first assignment updates nothing.
            set => SetValue(value, PreviewInfoUpdated);
        }

        public virtual IFileActionProvider FileActionProvider
        {
            get => GetValue<IFileActionProvider>();
            set => SetValue(value);
        }

        public virtual IFileActionProvider FilePageActionProvider
        {
            get => GetValue<IFileActionProvider>();
            set => SetValue(value);
        }

        public virtual IFileAttachmentProvider FileAttachmentProvider
        {
            get => GetValue<IFileAttachmentProvider>();
            set => SetValue(value);
        }

        protected virtual void PreviewInfoUpdated()
        {
            if (Info != null)
            {
                FileActionProvider?.UpdateFilename(Info.FileName);
                FilePageActionProvider?.UpdateFilename(Info.FileName);
            }
        }

        /// <summary>
        /// One wrapper instance is shared by all preview models.
        /// </summary>
        static SystemIconWrapper m_iconWrapper = new SystemIconWrapper();

        public PreviewModelBase(IPreviewInfo info) 
        {
            Info = info;
            if (!string.IsNullOrEmpty(info?.FileName) && info?.Uri?.IsFile == true)
            {
                // A file action provider is created only for a local file that also has a display
                // name.
                FileActionProvider = new TempPreviewFile(info?.Uri.LocalPath, info.FileName);
            }
            if (info?.Uri?.IsFile == true)
            {
                // The icon is picked by the extension of the local path, not of the display file
                // name.
                FileIcon = m_iconWrapper.getSystemIconForExtension(System.IO.Path.GetExtension(info.Uri.LocalPath));
            }
            else
            {
                FileIcon = m_iconWrapper.DefaultIcon;
            }
        }

        public ImageSource FileIcon { get; }

        #region paging
        private int m_numPages = 1;

        public int NumPages
        {
            get => m_numPages;
            set
            {
                if (m_numPages != value)
                {
                    m_numPages = value;
                    RaisePropertyChanged(nameof(NumPages));
                    // DoesHavePages depends on the page count, so it is notified together with it.
                    RaisePropertyChanged(nameof(DoesHavePages));
                }
            }
        }

        /// <summary>
        /// More than one page, so that paging means something.
        /// </summary>
        public bool DoesHavePages => m_numPages > 1;

        private int m_currPage = 1;
        public virtual int CurrentPage
        {
            get => m_currPage;
            set
            {
                if (m_currPage != value)
                {
                    // Pages are 1-based; a value outside 1..NumPages is ignored, but
                    // PropertyChanged is still raised so a bound view re-reads the unchanged page,
                    // e.g. entering 5 with 3 pages snaps back.
                    if (value > 0 && value <= m_numPages)
                    {
                        m_currPage = value;
                    }
                    RaisePropertyChanged(nameof(CurrentPage));
                }
            }
        }

        /// <summary>
        /// With the default page count of 1 this is true; models whose content is not paged
        /// override it to return false.
        /// </summary>
        public virtual bool CanChangePage => m_numPages > 0;
        #endregion

        #region IDisposable Support
        private bool disposedValue = false; // Dient zur Erkennung redundanter Aufrufe.

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // The flag makes later calls skip this block; overrides still run their own code
                // on every call.
                disposedValue = true;
            }
        }

        // Dieser Code wird hinzugefügt, um das Dispose-Muster richtig zu implementieren.
        public void Dispose()
        {
            // Ändern Sie diesen Code nicht. Fügen Sie Bereinigungscode in Dispose(bool disposing) weiter oben ein.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
