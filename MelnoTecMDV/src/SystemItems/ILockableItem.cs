using System;
using MelnoTec.DMS.Connection.Types;

namespace TorroNix.SystemItems
{
    /// <summary>An item the server can lock (files and folders).</summary>
    internal interface ILockableItem
    {
        LockInfo LockInfo { get; }
        bool Locked { get; }
        bool OwnLock { get; }
        bool IsLocalLock { get; }
        bool CanDropLock { get; }
        DateTime? LockTimestamp { get; }
    }
}
