using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.SME.GUI.Progress;
using TorroNix.FileView.Models;
using TorroNix.SystemItems;
using DataFormats = System.Windows.Forms.DataFormats;
using DragDropEffects = System.Windows.Forms.DragDropEffects;

namespace TorroNix
{
    /// <summary>
    /// Dragging DMS items out of a view: each file travels as a virtual file (name, size and time
    /// in the file descriptor, the content downloaded when the target asks for it), the caller's
    /// extra formats beside them.
    /// </summary>
    internal static class FileSystemDragDrop
    {
        /// <summary>Name, change time and size of an item as a file; valid is false for items without a name.</summary>
        public static void GetItemProperties(BaseItem item, out string name, out DateTime? modified, out long? size, out bool valid)
        {
            modified = null;
            size = null;
            switch (item)
            {
                case VersionItem vi: name = vi.FileNameWithVersion; size = vi.Size; modified = vi.Date; break;
                case FileItem fi: name = fi.Name; size = fi.DataInfo?.Size; modified = fi.DataInfo?.Modified ?? fi.DataInfo?.Created; break;
                case SearchGridItem si: name = si.FileName; size = si.Size; modified = si.ModifiedOn ?? si.CreatedOn; break;
                case FileAttachmentItemBase ai: name = ai.FileName; size = ai.Size; modified = ai.Modified; break;
                default: name = item?.Name; break;
            }
            if (modified == DateTime.MinValue) modified = null;
            valid = !string.IsNullOrEmpty(name);
        }

        public static void StartDrag(IFileSystemDragDropView view, BaseItem dragFrom, List<BaseItem> items, Action onStart, Action onFinished, bool notMove, Dictionary<string, byte[]> additionalData)
        {
            var vfdo = new VirtualFileDataObject(_ => onStart?.Invoke(), _ => onFinished?.Invoke()) { IsAsynchronous = true };
            var files = new List<VirtualFileDataObject.FileDescriptor>();
            foreach (var item in items.Where(a => a is IActionItem))
            {
                GetItemProperties(item, out var name, out var modified, out var size, out var valid);
                if (!valid) continue;
                files.Add(new VirtualFileDataObject.FileDescriptor
                {
                    Name = name,
                    Length = size,
                    ChangeTimeUtc = modified?.ToUniversalTime(),
                    CopyToStream = stream => ProgressWrapper.RunJob(view.Window, name, o => BgJobs.ExtractToStream(o, item, stream)),
                });
            }
            if (files.Any()) vfdo.SetData(files);
            foreach (var kv in additionalData ?? new Dictionary<string, byte[]>())
                vfdo.SetData((short)DataFormats.GetFormat(kv.Key).Id, kv.Value);
            vfdo.PreferredDropEffect = DragDropEffects.Copy;
            VirtualFileDataObject.DoDragDrop(vfdo, notMove ? DragDropEffects.Copy : DragDropEffects.Copy | DragDropEffects.Move, view.Window as DependencyObject);
            view.Focus();
        }
    }

    /// <summary>A plug-in window as the source of a drag: no selection of its own.</summary>
    internal sealed class ParentWindowDragDropView : IFileSystemDragDropView
    {
        public ParentWindowDragDropView(IParentWindow window) => Window = window;
        public IParentWindow Window { get; }
        public void ClearSelection() { }
        public void Focus() { }
        public void SelectItem(BaseItem item) { }
    }
}
