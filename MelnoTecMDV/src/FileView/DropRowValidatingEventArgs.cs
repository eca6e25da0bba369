using System;
using System.Windows;

namespace TorroNix.FileView
{
    /// <seealso cref="System.EventArgs" />
    public class DropRowValidatingEventArgs : EventArgs
    {
        /// <summary>
        /// Assigned only in the constructor, so the drag data stays fixed for the event's life.
        /// </summary>
        private DragEventArgs m_DragEventArgs;
        /// <summary>
        /// The row handle stays settable, so a handler can change which row the drop targets.
        /// </summary>
        private int m_RowHandle;

        /// <summary>
        /// Initializes a new instance of the <see cref="DropRowValidatingEventArgs"/> class.
        /// </summary>
        /// <param name="rowHandle">The row handle.</param>
        /// <param name="args">The <see cref="DragEventArgs"/> instance containing the event data.</param>
        public DropRowValidatingEventArgs(int rowHandle, DragEventArgs args)
        {
            RowHandle = rowHandle;
            SetDragEventArgs(args);
        }

        /// <summary>
        /// Gets the drag event arguments.
        /// </summary>
        /// <value>
        /// The drag event arguments.
        /// </value>
        public DragEventArgs DragEventArgs => m_DragEventArgs;

        private void SetDragEventArgs(DragEventArgs a)
        {
            m_DragEventArgs = a;
        }

        /// <summary>
        /// Gets the current row handle.
        /// </summary>
        /// <value>
        /// The current row handle.
        /// </value>
        public int RowHandle
        {
            get => m_RowHandle;

            set => m_RowHandle = value;
        }
    }
}
