/*
 * Data handed to a preview: the Uri and file name, its commands, its selections and its
 * highlighting.
 */
using System;
using System.Collections.Generic;
namespace MelnoTec.DMS.ClientPlugin.API
{
    public interface IPreviewInfo
    {
        event EventHandler HighlightingUpdated;

        Uri Uri { get; }

        string FileName { get; }

        IEnumerable<IPreviewAction> Commands { get; }

        /// <summary>
        /// Commands and Highlighting are get-only, so their contents are replaced through
        /// UpdateCommands and UpdateHighlighting.
        /// </summary>
        void UpdateCommands(IEnumerable<IPreviewAction> updateContent);

        IEnumerable<IPreviewSelection> Selection { get; }

        IHighlighting Highlighting { get; }

        void UpdateHighlighting(IHighlighting updateContent);
    }
}
