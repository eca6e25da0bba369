/*
 * Holds a GridControl and subscribes a handler to its SelectionChanged event for the manager's
 * lifetime. Dispose detaches that handler.
 */
using System;
using System.Windows;

using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.Native;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	internal class GridStateManager : IDisposable
    {
        private GridControl _grid;
        private bool isDisposed;

        public GridStateManager(GridControl grid)
        {
            SetControl(grid);

            // The subscription keeps this manager reachable from the grid until Dispose removes
            // it.
            Grid.SelectionChanged += OnGrid_SelectionChanged;
        }
        
        private void OnGrid_SelectionChanged(object sender, GridSelectionChangedEventArgs e) { }

        public GridControl Grid
        {
            get => _grid;
        }

        void SetControl(GridControl grid)
        {
            _grid = grid;
        }

        protected virtual void Dispose(bool disposing)
        {
            // The isDisposed flag makes repeated Dispose calls unsubscribe only once.
            if (!isDisposed)
            {
                if (disposing)
                {
                    Grid.SelectionChanged -= OnGrid_SelectionChanged;
                }

                isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
