using System;
using System.Threading.Tasks;
using System.Windows;
namespace MelnoTec.DMS.ClientPlugin.API
{
    public interface IPreviewPlugin : IDMSPlugin
    {
        /// <summary>
        /// Save current state (used for session store)
        /// </summary>
        /// <returns>output => sessionstore</returns>
        string SaveState();

        /// <summary>
        /// Restore current state (used for session store)
        /// </summary>
        /// <param name="state">sessionstore => input</param>
        void RestoreState(string state);

        /// <summary>
        /// Load the basic structures of the preview
        /// </summary>
        Task Preload();

        /// <summary>
        /// Checks wether or not the URI can be shown
        /// </summary>
        /// <param name="uri">Target URI to be shown</param>
        /// <returns>preview possible/not possible</returns>
        bool SupportsPreview(Uri uri);

        /// <summary>
        /// Indicates wether or not the URI content might have highlights to show
        /// </summary>
        /// <param name="uri">URI to check</param>
        /// <returns>hightlights shown/not shown</returns>
        bool SupportsHighlighting(Uri uri);

        /// <summary>
        /// Allow plugins to do some additional loading, even in background
        /// </summary>
        Task<IPreviewModel> PreloadPreview(IPreviewInfo info);

        /// <summary>
        /// Create the actual edit window
        /// </summary>
        /// <param name="currentCtrl">hosting window/control</param>
        /// <param name="param">none</param>
        /// <returns>complete preview</returns>
        IPreview CreatePreview(UIElement currentCtrl, object param);
    }
}
