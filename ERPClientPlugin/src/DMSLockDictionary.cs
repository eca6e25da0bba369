using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.Common;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Helper class that handles DMS locks related to a <see cref="ERPForm"/>
    /// </summary>
    internal class DMSLockDictionary : IDisposable
    {
        /// <summary>
        /// Keyed by the normalised link part; each acquire adds one entry, so the same link can
        /// hold several locks, released one at a time.
        /// </summary>
        private Dictionary<string, List<EntryLock>> dmslockDict;
        private MelveVoConnection dmsConnection;

        private bool disposed;

        /// <summary>
        /// Create new <see cref="DMSLockDictionary"/> object
        /// </summary>
        /// <param name="connection"></param>
        public DMSLockDictionary(MelveVoConnection connection)
        {
            dmsConnection = connection;
            dmslockDict = new Dictionary<string, List<EntryLock>>();
        }

        /// <summary>
        /// Get a <see cref="List{T}"/> of lock objects for a given link from the dictionary. If the entry does not
        /// exist, it is created first
        /// </summary>
        /// <param name="link"></param>
        /// <returns></returns>
        private List<EntryLock> GetLocks(string link)
        {
            // Reading a link that has no entry creates an empty list as a side effect.
            if (!dmslockDict.ContainsKey(link))
            {
                dmslockDict[link] = new List<EntryLock>();
            }

            return dmslockDict[link];
        }

        /// <summary>
        /// Acquires the DMS lock object for the given DMS link
        /// </summary>
        /// <param name="link">link string</param>
        public void AcquireLock(string link)
        {
            // Works on "name|link" field strings; only the link part is used as the key and for
            // locking.
            link = DMSHelper.GetLinkLink(dmsConnection, link);

            if (link == null) return;

            string item;
            try
            {
                // A link that cannot be split is logged and skipped instead of failing the caller.
                dmsConnection.SplitDMSLink(link, out item, out var _);
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
                return;
            }

            // The lock is stored only after it is acquired, so a failed acquire leaves the
            // dictionary unchanged.
            var lck = dmsConnection.AcquireLock(item, false);
            GetLocks(link).Add(lck);
        }

        /// <summary>
        /// Releases all locks stored in the dictionary
        /// </summary>
        public void ReleaseAllLocks()
        {
            // One failing release is logged and does not stop the others, and the dictionary is
            // cleared either way.
            foreach (var e in dmslockDict)
            {
                foreach (var l in e.Value)
                {
                    try
                    {
                        l.Dispose();
                    }
                    catch (Exception exc)
                    {
                        Logging.WriteException(exc);
                    }
                }
            }

            dmslockDict.Clear();
        }

        /// <summary>
        /// Release the lock object related to the given link and remove the entry from the dictionary
        /// </summary>
        /// <param name="link"></param>
        public void ReleaseLock(string link)
        {
            link = DMSHelper.GetLinkLink(dmsConnection, link);
            if (link == null) return;

            // GetLocks adds an empty entry for unknown links, and that entry is not removed when
            // there is nothing to release.
            var locks = GetLocks(link);

            var firstEntry = locks.FirstOrDefault();
            if (firstEntry != null)
            {
                // Locks are released oldest-first; the entry is dropped once its last lock is
                // gone.
                firstEntry.Dispose();
                locks.Remove(firstEntry);

                if (locks.Count == 0)
                {
                    dmslockDict.Remove(link);
                }
            }
        }

        /// <summary>
        /// Releases the lock for the existing link and aquires one for the new link
        /// </summary>
        /// <param name="oldLink">link object to release lock for</param>
        /// <param name="newLink">link object to acquire lock for</param>
        public void SwitchLock(string oldLink, string newLink)
        {
            // No need to switch when the files are the same
            if (oldLink == newLink) return;

            // The new lock is acquired before the old one is released. When both resolve to the
            // same document, it stays locked throughout.
            if (newLink != null)
                AcquireLock(newLink);

            if (oldLink != null)
                ReleaseLock(oldLink);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Only sets the flag; locks are not released here, so callers must call
            // ReleaseAllLocks themselves.
            if (!this.disposed)
            {
                disposed = true;
            }
        }


        /// <summary>  
        /// Dispose
        /// </summary>  
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
