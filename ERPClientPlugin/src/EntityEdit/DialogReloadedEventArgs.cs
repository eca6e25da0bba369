/*
 * Event data that tells handlers whether a dialog reload was a full reload, as set at
 * construction.
 */
using System;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit
{
    internal class DialogReloadedEventArgs : EventArgs
    {
        public DialogReloadedEventArgs(bool fullReload)
        {
            FullReload = fullReload;
        }

        public bool FullReload { get; set; }
    }
}
