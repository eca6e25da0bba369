using System.Collections.ObjectModel;
using System.Windows.Input;

namespace MelnoTec.DMS.ClientPlugin.API
{
    /// <summary>
    /// Contract for one menu entry that the host reads to build first- and second-level menus.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", Exclude = true)]
    public interface IMenuItem
    {
        string Id { get; }

        string Name { get; }

        string IconName { get; }

        /// <summary>
        /// Command is only available if there's no subitem
        /// </summary>
        ICommand Command { get; }

        /// <summary>
        /// If MainItem is available only the subitems are accessible
        /// with MainItemName you can give both an overview about the subitems
        /// and create a group of the subitems
        /// </summary>
        string MainItemName { get; }

        string MainItemIcon { get; }

        /// <summary>
        /// Counterpart of Command for the group entry shown when MainItemName is set.
        /// </summary>
        ICommand MainItemCommand { get; }

        bool ShowMainItem { get; }

        bool ShowOldMenu { get; }

        /// <summary>
        /// Second level of menu
        /// </summary>
        ObservableCollection<IMenuItem> SubItems { get; }

        /// <summary>
        /// Tells the host whether CreateView may be called for this entry.
        /// </summary>
        bool HasView { get; }

        /// <summary>
        /// You have to cache the view instance
        /// </summary>
        IViewControlWrapper CreateView();

        bool ShowIndicator { get; }

        int IndicatorValue { get; }

        IndicatorType IndicatorFlags { get; }

        bool IsVisible { get; }

        /// <summary>
        /// Ordering key among sibling items in the same menu level.
        /// </summary>
        int SortIndex { get; }

        MenuFlags Flags { get; }
    }
}
