// Stand-in for DevExpress (DevExpress.Xpf.Grid drag-and-drop managers): behaviors attached to a grid or tree
// list through Interaction.Behaviors, raising their drag events; nothing of their own is rendered.
using System;
using System.Windows;
using System.Windows.Markup;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Xpf.Grid.DragDrop;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/grid", "DevExpress.Xpf.Grid")]

namespace DevExpress.Xpf.Grid
{
    public class GridDragDropManager : Behavior<FrameworkElement>
    {
        public bool AllowDrag { get; set; } = true;
        public bool AllowDrop { get; set; } = true;

        public event EventHandler<GridStartDragEventArgs> StartDrag;
        public event EventHandler<GridDragOverEventArgs> DragOver;
        public event EventHandler<GridDroppedEventArgs> Dropped;

        protected virtual void OnStartDrag(GridStartDragEventArgs e) => StartDrag?.Invoke(this, e);
        protected virtual void OnDragOver(GridDragOverEventArgs e) => DragOver?.Invoke(this, e);
        protected virtual void OnDropped(GridDroppedEventArgs e) => Dropped?.Invoke(this, e);
    }

    public class TreeListDragDropManager : Behavior<FrameworkElement>
    {
        public bool AllowDrag { get; set; } = true;
        public bool AllowDrop { get; set; } = true;

        public event EventHandler<TreeListStartDragEventArgs> StartDrag;
        public event EventHandler<TreeListDragOverEventArgs> DragOver;
        public event EventHandler<TreeListDropEventArgs> Drop;

        protected virtual void OnStartDrag(TreeListStartDragEventArgs e) => StartDrag?.Invoke(this, e);
        protected virtual void OnDragOver(TreeListDragOverEventArgs e) => DragOver?.Invoke(this, e);
        protected virtual void OnDrop(TreeListDropEventArgs e) => Drop?.Invoke(this, e);
    }
}
