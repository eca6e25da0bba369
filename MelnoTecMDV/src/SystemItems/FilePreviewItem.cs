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

        public override async Task<bool> ShowPreview(IPreviewInfo info)
        {
            // A plug-in hands the file's DMS link: the item it names is shown, with the plug-in's
            // file name, commands, selection and highlighting over it.
            var itemInfo = info as BaseItemPreviewInfo;
            if (itemInfo == null && info?.Uri != null)
            {
                try
                {
                    var item = await Controller.GetItemAsync(info.Uri);
                    if (item != null)
                        itemInfo = new BaseItemPreviewInfo(item, info);
                }
                catch (Exception ex)
                {
                    MelnoTec.Common.Logging.WriteException(ex);
                }
            }
            return await PreviewController.InvokeAsyncIfNeeded(m_model.Control, () =>
            {
                m_info = itemInfo;
                m_model.SelectionChanged(m_info);
                if (m_info == null && info != null)
                    ItemInfoText = MelnoTec.Common.tr._("Preview_No_preview_available_for");
                return m_info != null;
            });
        }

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
