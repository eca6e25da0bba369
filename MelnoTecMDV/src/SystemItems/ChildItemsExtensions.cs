/*
 * Synchronous wrappers that run the async child-item queries on a thread-pool task and block on
 * Result until they finish. Each returns an array copy, or null when the query yields null.
 * GetItemsNonCached disposes the fetched collection after copying it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TorroNix.SystemItems
{
    static class ChildItemsExtensions
    {
        public static IEnumerable<BaseItem> GetItemsNonCached(this SystemConnection conn, BaseItem parent, Type[] types, bool ignorePermissionDenied)
        {
            using (var coll = Task.Run(async () => await conn.GetItems(parent, types, ignorePermissionDenied)).Result)
                return coll?.ToArray();
        }

        public static BaseItem[] GetChildItemsLegacy(this BaseItem item, ViewMode mode)
        {
            var coll = Task.Run(async () => await item.GetChildItems(mode)).Result;
            return coll?.ToArray();
        }
    }
}
