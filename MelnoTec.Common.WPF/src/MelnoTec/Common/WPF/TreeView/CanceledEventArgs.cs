using System;
using System.Linq;

namespace MelnoTec.Common.WPF.TreeView
{
    /// <summary>
    /// EventArgs class allowing to prevent the switch from one row to another.
    /// </summary>
    public class CanceledEventArgs : EventArgs
    {
        /// <summary>
        /// Instantiates an instance of <see cref="CanceledEventArgs"/>. 
        /// </summary>
        /// <param name="oldRowHandle"></param>
        /// <param name="newRowHandle"></param>
        public CanceledEventArgs(int oldRowHandle, int newRowHandle)
        {
            OldRowHandle = oldRowHandle;
            NewRowHandle = newRowHandle;
            // Starts out allowing the row switch; handlers set Cancel to true to block it.
            Cancel = false;
        }

        /// <summary>
        /// The data source index of the new row.
        /// </summary>
        public int NewRowHandle { get; private set; }

        /// <summary>
        /// The data source index of the old row.
        /// </summary>
        public int OldRowHandle { get; private set; }

        /// <summary>
        /// Returns or sets whether the switch to the new row index should be prevented.
        /// </summary>
        public bool Cancel { get; set; }
    }

}
