using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// ERPLockDictionary.
    /// </summary>
    internal class ERPLockDictionary : IDisposable
    {
        private ConnectionAddon m_addon;
        private Dictionary<string, List<EntryLock>> m_locks;
        private string m_lockGroupId;
        private bool m_wasDisposed;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="addon">Connection add-on.</param>
        public ERPLockDictionary(ConnectionAddon addon)
        {
            m_addon = addon;
            m_locks = new Dictionary<string, List<EntryLock>>();
            // Every lock taken through this dictionary shares one fresh group ID. Entities already
            // held under that same ID do not block each other in the helper.
            m_lockGroupId = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Get all locks for entry.
        /// </summary>
        /// <param name="lockKey">Lock key.</param>
        /// <returns>Locks.</returns>
        private List<EntryLock> getAllLocksForEntry(string lockKey)
        {
            // Creates and stores an empty list on a miss, so even a lookup leaves a key behind
            // until a release removes it.
            if (!m_locks.ContainsKey(lockKey))
            {
                m_locks[lockKey] = new List<EntryLock>();
            }

            return m_locks[lockKey];
        }

        /// <summary>
        /// Get lock key from reference ID and entity IDs.
        /// </summary>
        /// <param name="refId">Reference ID.</param>
        /// <param name="entityIds">Entity IDs.</param>
        /// <returns>Lock key.</returns>
        private string getLockKey(int refId, int[] entityIds)
        {
            // Builds the key from the reference ID plus the entity IDs in the order given, e.g.
            // refId 7 with ids {3, 9} gives "7_3|9". The same IDs in another order give a
            // different key, so callers must pass them in a consistent order.
            return refId + "_" + string.Join("|", entityIds);
        }

        /// <summary>
        /// Acquire lock.
        /// </summary>
        /// <param name="refId">Reference ID.</param>
        /// <param name="sourceId">Source ID.</param>
        /// <param name="entityIds">Entity IDs.</param>
        /// <exception cref="ERPException">Thrown in case of errors.</exception>
        public void AcquireLock(int refId, int sourceId, params int[] entityIds)
        {
            // The backend lock is acquired before the list is touched; if it throws, nothing is
            // recorded. Repeated calls for the same key stack further locks in the list.
            getAllLocksForEntry(getLockKey(refId, entityIds)).Add(m_addon.AcquireEntityLock(refId, sourceId, m_lockGroupId, false, entityIds));
        }

        /// <summary>
        /// Has lock on object.
        /// </summary>
        /// <param name="refId">Reference ID.</param>
        /// <param name="entityIds">Entity IDs.</param>
        /// <returns>Has lock?</returns>
        public bool HasLock(int refId, params int[] entityIds)
        {
            string lockKey = getLockKey(refId, entityIds);

            // Checks for the key directly, so it does not create the empty list that
            // getAllLocksForEntry would.
            if (!m_locks.ContainsKey(lockKey))
            {
                return false;
            }

            return m_locks[lockKey].Count > 0;
        }

        /// <summary>
        /// Release all locks.
        /// </summary>
        public void ReleaseAllLocks()
        {
            // A failing release is logged and skipped, so the remaining locks are still released
            // and the dictionary is always cleared.
            foreach (KeyValuePair<string, List<EntryLock>> value in m_locks)
            {
                foreach (EntryLock currentLock in value.Value)
                {
                    try
                    {
                        currentLock.Release();
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                    }
                }
            }

            m_locks.Clear();
        }

        /// <summary>
        /// Releases locks except the passed one.
        /// </summary>
        /// <param name="refId">Reference ID.</param>
        /// <param name="entityIds">IDs to keep.</param>
        public void ReleaseExcept(int refId, params int[] entityIds)
        {
            // A null entityIds array releases every key, because no stored key equals null.
            string keyToKeep = entityIds == null ? null : getLockKey(refId, entityIds);

            // The matches are copied with ToArray because entries are removed from m_locks inside
            // the loop.
            foreach (var value in m_locks.Where(it => it.Key != keyToKeep).ToArray())
            {
                foreach (EntryLock currentLock in value.Value)
                {
                    try
                    {
                        currentLock.Release();
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                    }
                }

                m_locks.Remove(value.Key);
            }
        }

        /// <summary>
        /// Release a single lock.
        /// </summary>
        /// <param name="refId">Reference ID.</param>
        /// <param name="entityIds">Entity IDs.</param>
        public void ReleaseLock(int refId, params int[] entityIds)
        {
            var locklist = getAllLocksForEntry(getLockKey(refId, entityIds));
            // Releases only the oldest lock stored for the key. The key is dropped once its list
            // is empty, so HasLock then returns false.
            var lockToRel = locklist.FirstOrDefault();

            if (lockToRel != null)
            {
                // If Release throws, the lock stays in the list and the exception reaches the
                // caller.
                lockToRel.Release();
                locklist.Remove(lockToRel);

                if (locklist.Count == 0)
                {
                    m_locks.Remove(getLockKey(refId, entityIds));
                }
            }
        }

        /// <summary>
        /// Get ERP Connection.
        /// </summary>
        public ERPConnection Connection => m_addon.ERPConnection;

        /// <summary>
        /// Releases all locks when disposing.
        /// </summary>
        /// <param name="disposing">Called from Dispose?</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_wasDisposed)
            {
                // Locks are released only on an explicit Dispose. There is no finalizer, so
                // without Dispose the locks stay held.
                if (disposing)
                {
                    ReleaseAllLocks();
                }

                m_wasDisposed = true;
            }
        }
        
        /// <inheritdoc/>
        public void Dispose()
        {
            Dispose(true);
        }
    }
}
