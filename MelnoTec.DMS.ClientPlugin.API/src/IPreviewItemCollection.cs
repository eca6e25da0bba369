/*
 * A named, showable and disposable group of preview items, with one of them selected.
 */
using System;
using System.Collections.Generic;
namespace MelnoTec.DMS.ClientPlugin.API
{
    public interface IPreviewItemCollection : IDisposable
    {
        string Name { get; set; }

        string DisplayName { get; set; }

        bool Visible { get; set; }

        IList<IPreviewItem> Items { get; }

        IPreviewItem SelectedItem { get; set; }
    }
}
