/*
 * Adapts a wait-window status object and a parent window to the IProgressStatus interface. Thread
 * marshalling is passed straight through to the parent window, so code on a worker thread can
 * check InvokeRequired and route UI work through the Invoke and InvokeAsync members. Progress
 * reports change only the two message lines of the status object.
 */
using System;
using System.Threading.Tasks;
using MelnoTec.Common;
using MelnoTec.Common.WPF.Models;

using MelnoTec.DMS.ClientPlugin.API;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    ////--------------------------------------------------------------------------
    #region --- WaitWindowProgressModel ---
    ////--------------------------------------------------------------------------
    internal class WaitWindowProgressModel : IProgressStatus
    {
        ////----------------------------------------------
        private IParentWindow mParent;
        /// <summary>
        /// May be null; Status then does nothing, and WWStatus returns null.
        /// </summary>
        private WaitWindowStatus mStatus;
        ////----------------------------------------------
        public WaitWindowProgressModel(WaitWindowStatus status, IParentWindow parent)
        {
            mStatus = status;
            mParent = parent;
        }
        ////----------------------------------------------
        #region --- public methods ---
        #endregion
        ////----------------------------------------------
        #region --- private methods ---
        #endregion
        ////----------------------------------------------
        #region --- implemented members ---
        public bool Cancel
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public IntPtr Handle
        {
            get
            {
                throw new NotImplementedException();
            }
        }

        public bool InvokeRequired
        {
            get
            {
                // Answered by the parent window, so this model reports the same thread affinity as
                // the window it was created with.
                return mParent.InvokeRequired;
            }
        }
        public WaitWindowStatus WWStatus
        {
            get
            {
                return mStatus;
            }
        }

        /// <summary>
        /// All four Invoke variants forward to the parent unchanged, so the work runs on whichever
        /// thread the parent dispatches to.
        /// </summary>
        public void Invoke(Action action)
        {
            mParent.Invoke(action);
        }

        public T Invoke<T>(Func<T> action)
        {
            return mParent.Invoke(action);
        }

        public Task InvokeAsync(Action action)
        {
            return mParent.InvokeAsync(action);
        }

        public Task<T> InvokeAsync<T>(Func<T> action)
        {
            return mParent.InvokeAsync(action);
        }

        /// <summary>
        /// Only line1 and line2 are used: line1 becomes the main wait message and line2 the sub
        /// message, while val and force have no effect on the result.
        /// </summary>
        public void Status(double val, string line1, string line2, bool force)
        {
            if (mStatus != null)
            {
                mStatus.WaitMessage = line1;
                mStatus.WaitSubMessage = line2;
            }
        }

        #endregion
    }
    //    --- WaitWindowProgressModel --- //
    #endregion
}
