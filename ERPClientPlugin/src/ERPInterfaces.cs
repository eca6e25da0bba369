using System.ComponentModel;
using System.IO;
using System.Windows.Input;
using DevExpress.Xpf.Grid;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// An entry of a custom context menu.
    /// </summary>
    internal interface IContextMenuItem
    {
        string Name { get; }
        string IconName { get; }
        ICommand Command { get; }
        bool IsSeparator { get; }
        bool Highlight { get; }
    }

    /// <summary>
    /// A model that offers toolbar actions.
    /// </summary>
    internal interface IToolbarActionContainer
    {
    }

    /// <summary>
    /// The records of a list screen that a record dialog steps through.
    /// </summary>
    internal interface IViewEntityContainer
    {
        int CurrentIndex { get; set; }
        int MaxIndex { get; }
        T GetEntity<T>(int idx) where T : class;
    }

    /// <summary>
    /// A file to import, read from disk or from a mail program.
    /// </summary>
    internal interface IStreamProvider
    {
        string Filename { get; }
        Stream GetStream();
    }

    internal interface IExpandableTreeItem : INotifyPropertyChanged
    {
        bool IsExpanded { get; set; }
    }

    public interface IPropertyChangeProxyParent : INotifyPropertyChanged
    {
        bool SurpressChangeNotifications { get; }
    }

    internal interface IERPGridService
    {
        GridControl GridControl { get; }
        IViewEntityContainer ViewEntityContainer { get; }
    }

    /// <summary>
    /// Grid display settings shared by the list screens.
    /// </summary>
    internal interface IGridSettings
    {
    }
}

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Event arguments that carry one value.
    /// </summary>
    internal class EventArgs<T> : System.EventArgs
    {
        public EventArgs(T data)
        {
            Data = data;
        }

        public T Data { get; }
    }
}
