/*
 * One preview view: a UIElement that shows an IPreviewInfo, with names, info text and visibility.
 * ShowPreview returns Task<bool>, so callers await it for the outcome.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
namespace MelnoTec.DMS.ClientPlugin.API
{
    public interface IPreviewItem : IDisposable
    {
        UIElement Control { get; }

        // show preview
        Task<bool> ShowPreview(IPreviewInfo info);

        string ItemName { get; set; }

        string InternalName { get; set; }

        string ItemInfoText { get; set; }

        bool Visible { get; set; }
    }
}
