using System.Collections;
using System.Windows.Input;
using MelnoTec.DMS.ClientPlugin.API;

namespace TorroNix.HomeView.Models
{
    /// <summary>A menu entry of the home view as the view shows it.</summary>
    internal interface IMenuItemModel
    {
        IMenuItem Item { get; }
        string Name { get; }
        string IconName { get; }
        bool IsVisible { get; }
        IEnumerable SubItems { get; }
        ICommand Command { get; }
    }
}
