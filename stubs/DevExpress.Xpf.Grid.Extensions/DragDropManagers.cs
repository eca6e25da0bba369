// Stand-in for DevExpress (DevExpress.Xpf.Grid drag-and-drop managers): behaviors attached to a grid or tree
// list through Interaction.Behaviors, raising their drag events; nothing of their own is rendered.
using System;
using System.Windows;
using System.Windows.Markup;
using DevExpress.Mvvm.UI.Interactivity;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/grid", "DevExpress.Xpf.Grid")]

namespace DevExpress.Xpf.Grid
{
    public class GridDragDropManager : Behavior<FrameworkElement>
    {
    }

    public class TreeListDragDropManager : Behavior<FrameworkElement>
    {
    }
}
