/*
 * Manages the preview pane: its UIElement, its info text, and a list of preview collections with
 * one of them selected. The Create methods make URI, file or folder preview items from an item
 * name, and GetPreviewCollection and IsPreviewSupported also take that name.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.API
{
    public interface IPreviewController : IDisposable
    {
        UIElement Control { get; }

        string InfoText { get; set; }

        bool AlwaysShowDocumentTabHeader { get; set; }

        Task ClearPreviews();

        IPreviewItemCollection SelectedItem { get; set; }

        IList<IPreviewItemCollection> PreviewItems { get; }

        IPreviewItem CreateUriPreview(string itemName);

        IPreviewItem CreateFilePreview(string itemName);

        IFolderPreviewItem CreateFolderPreview(string itemName);

        IPreviewItemCollection GetPreviewCollection(string itemName);

        bool IsPreviewSupported(string itemName);
    }
}
