/*
 * Event data carrying the old and new row handles of a row change, with Cancel starting false so
 * that a handler can set it.
 */
using System;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    public class CanceledEventArgs : EventArgs
    {
        public CanceledEventArgs(int oldRowHandle, int newRowHandle)
        {
            this.OldRowHandle = oldRowHandle;
            this.NewRowHandle = newRowHandle;
            this.Cancel = false;
        }

        public int NewRowHandle { get; private set; }

        public int OldRowHandle { get; private set; }

        public bool Cancel { get; set; }
    }
}
