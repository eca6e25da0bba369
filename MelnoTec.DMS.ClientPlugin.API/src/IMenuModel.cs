/*
 * Holds a plug-in's menu items under its AddonId and extends INotifyPropertyChanged so that
 * bindings can follow SelectedMenuItem.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
namespace MelnoTec.DMS.ClientPlugin.API
{
    public interface IMenuModel : INotifyPropertyChanged
    {
        string AddonId { get; }

        ObservableCollection<IMenuItem> MenuItems { get; }

        IMenuItem SelectedMenuItem { get; set; }
    }
}
