/*
 * Wraps a plug-in's WPF view. It exposes the view's UIElement, is notified through Attached and
 * Detached, and can be reloaded or sent to a content path. Its selection is read through
 * GetSelection after SelectionChanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.API
{
    [System.Flags]
    public enum ViewProperties
    {
        None = 0,
        FilePreview = 1 << 0,
    }

    public interface IViewControlWrapper : INotifyPropertyChanged
    {
        UIElement Control { get; }

        void Attached();

        void Detached();

        void Reload();

        ViewProperties ViewProperties { get; }

        event System.EventHandler SelectionChanged;

        IEnumerable<ISelection> GetSelection();

        void Goto(string[] contentPath);
    }
}
