/*
 * Shows a URI through a lazily created UriPreviewControlModel and exposes that model's control and
 * info text. ShowPreview records the URI from the preview info and passes it to the model. After
 * disposal, ShowPreview returns false without touching the model.
 */
using TorroNix.Preview.Models;
using MelnoTec.DMS.ClientPlugin.API;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace TorroNix.Preview
{
    internal class UriPreviewItem : PreviewItemBase
    {
        private UriPreviewControlModel m_model;
        private Uri m_uri;
        private Boolean m_disposed;

        public UriPreviewItem(PreviewController c, String itemName) : base(c, itemName) { }


        protected override void Dispose(Boolean disposing)
        {
            base.Dispose(disposing);
            // Once the model is released, ShowPreview returns false.
            if (disposing)
            {
                ((IDisposable)m_model)?.Dispose();
                m_disposed = true;
            }
        }

        /// <summary>
        /// The model is created on first access and immediately given the most recently recorded
        /// URI, so a model built after ShowPreview still starts on that URI.
        /// </summary>
        private UriPreviewControlModel Model
        {
            get
            {
                if (m_model == null)
                {
                    m_model = new UriPreviewControlModel();
                    m_model.UriChanged(m_uri);
                }
                return m_model;
            }
        }

        public override UIElement Control => Model.Control;
        public override String ItemInfoText { get => Model.InfoText; set => Model.InfoText = value; }

        public override async Task<Boolean> ShowPreview(IPreviewInfo info)
        {
            var uri = info.Uri;
            // The URI is stored before the disposal check, so the latest URI is kept even when
            // nothing is shown.
            m_uri = uri;

            if (m_disposed)
            {
                return false;
            }

            // Model.Control is evaluated as the argument, so m_model exists before the delegate
            // uses the field directly. The delegate clears the model and yields false for a null
            // URI, and yields true otherwise.
            return await PreviewController.InvokeAsyncIfNeeded(Model.Control, () =>
            {
                if (uri == null)
                {
                    m_model.UriChanged(null);
                    return false;
                }
                else
                {
                    m_model.UriChanged(m_uri);
                }
                return true;
            });
        }
    }
}
