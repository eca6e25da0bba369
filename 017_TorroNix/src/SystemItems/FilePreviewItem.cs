using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using MelnoTec.DMS.ClientPlugin.API;
using TorroNix.Preview;
using TorroNix.Preview.Models;

namespace TorroNix.SystemItems
{
    /// <summary>
    /// A preview tab showing an item's content (a file, a version, an attachment) through the preview
    /// plug-ins; the commands and the highlighting given later go to the item shown.
    /// </summary>
    internal class FilePreviewItem : PreviewItemBase
    {
        private readonly PreviewControlModel m_model = new PreviewControlModel();
        private BaseItemPreviewInfo m_info;

        public FilePreviewItem(PreviewController controller, string itemName) : base(controller, itemName) { }

        public override UIElement Control => m_model.Control;

        public override string ItemInfoText { get => m_model.InfoText; set => m_model.InfoText = value; }

        public override Task<bool> ShowPreview(IPreviewInfo info) => PreviewController.InvokeAsyncIfNeeded(m_model.Control, () =>
        {
            m_info = info as BaseItemPreviewInfo;
            m_model.SelectionChanged(m_info);
            return m_info != null;
        });

        public void SetCommands(IEnumerable<IPreviewAction> commands) => m_info?.UpdateCommands(commands);

        public void SetHighlighting(IHighlighting highlighting) => m_info?.UpdateHighlighting(highlighting);

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
                ((IDisposable)m_model).Dispose();
        }
    }
}
