/*
 * Tracks which entities are locked by which lock group, on top of entity locks taken through the
 * ERP connection. AcquireEntityLock refuses entities already held by a different group, takes the
 * server lock, and records each entity under the caller's group ID. It returns a wrapper whose
 * release frees the server lock and then drops that group's entries. IsEntityLocked reads the same
 * dictionary, and every access to it goes through m_lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// ERP lock helper.
    /// </summary>
    internal class ERPLockHelper
    {
        private ConnectionAddon m_addon;
        /// <summary>
        /// Maps a key of the form "sourceId#id" to the lock group ID that registered it.
        /// </summary>
        private Dictionary<string, string> m_lockedEntities;
        private readonly object m_lock = new object ();

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="addon">Connection addon.</param>
        public ERPLockHelper(ConnectionAddon addon)
        {
            m_addon = addon;
            m_lockedEntities = new Dictionary<string, string>();
        }

        /// <summary>
        /// To lock string.
        /// </summary>
        /// <param name="sourceId">Source ID.</param>
        /// <param name="ids">IDs.</param>
        /// <returns>Locked entities.</returns>
        private IEnumerable<string> toLockString(int sourceId, int[] ids)
        {
            if (ids == null || sourceId < 0)
            {
                // A null ID array or a negative source ID yields no keys, so no local conflict
                // check or bookkeeping happens, though the server lock is still requested with the
                // raw IDs.
                return new string[0];
            }

            // For example, source 3 with IDs 7 and 9 gives the keys "3#7" and "3#9".
            return ids.Select(it => $"{sourceId}#{it}");
        }

        /// <summary>
        /// Entity locked?
        /// </summary>
        /// <param name="sourceId">Source ID.</param>
        /// <param name="id">ID.</param>
        /// <returns>True if entity is locked, false otherwise.</returns>
        public bool IsEntityLocked(int sourceId, int id)
        {
            lock (m_lock)
            {
                return m_lockedEntities.ContainsKey($"{sourceId}#{id}");
            }
        }
        
        /// <summary>
        /// Lock entity.
        /// </summary>
        /// <param name="refId">Reference ID.</param>
        /// <param name="sourceId">Source ID.</param>
        /// <param name="lockGroupId">Lock group ID.</param>
        /// <param name="noExceptions">Do not throw exceptions?</param>
        /// <param name="ids">IDs.</param>
        /// <returns>Entry lock.</returns>
        public EntryLock AcquireEntityLock(int refId, int sourceId, string lockGroupId, bool noExceptions, params int[] ids)
        {
            lock (m_lock)
            {
                // Materialized once so the conflict check, the registration and the release
                // closure all use the same keys instead of re-running the lazy Select.
                string[] entities = toLockString(sourceId, ids).ToArray();

                foreach (string entity in entities)
                {
                    // An entry held by the same group passes, so one group can lock an entity
                    // again; only an entry from a different group blocks the request.
                    if (m_lockedEntities.ContainsKey(entity) && m_lockedEntities [entity] != lockGroupId)
                    {
                        if (noExceptions)
                        {
                            return null;
                        }

                        throw new ERPException(RequestResultType.Unknown, -1, string.Empty, null);
                    }
                }

                // Reached only when no key conflicts; a null result here is passed straight back
                // without registering any key.
                EntryLock el = m_addon.ERPConnection.AcquireEntityLock(refId, noExceptions, ids);

                if (el == null)
                {
                    return null;
                }

                foreach (string entity in entities)
                {
                    // An entity that is already present keeps its existing group entry.
                    if (!m_lockedEntities.ContainsKey(entity))
                    {
                        m_lockedEntities.Add(entity, lockGroupId);
                    }
                }

                return new EntryLock (new Action(() => 
                {
                    // The server lock is released before m_lock is taken, then only entries still
                    // owned by this group are removed, so entries registered by another group
                    // stay.
                    el.Release();

                    lock (m_lock)
                    {
                        foreach (string entity in entities)
                        {
                            if (m_lockedEntities.ContainsKey(entity) && m_lockedEntities [entity] == lockGroupId)
                            {
                                m_lockedEntities.Remove(entity);
                            }
                        }
                    }}));
            }
        }
    }
}
