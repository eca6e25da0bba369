/*
 * Extends CancelEventArgs with two plain flags, CanCancel and HasSaved, for the raiser and
 * handlers of a cancelable event to set and read. Nothing here links either flag to Cancel.
 */
using System.ComponentModel;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    class ExtCancelEventArgs : CancelEventArgs
    {
        public ExtCancelEventArgs()
        {
        }
        bool _canCancel;

        public bool CanCancel
        {
            get { return _canCancel; }
            set { _canCancel = value; }
        }

        bool _hasSaved;

        public bool HasSaved
        {
            get { return _hasSaved; }
            set { _hasSaved = value; }
        }
    }
}
