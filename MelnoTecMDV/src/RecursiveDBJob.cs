/*
 * Walks the item tree of a DMS connection depth-first for a RecursiveJob. Each container's
 * children are fetched without the cache and handed to ContainerChildren; then its folders are
 * walked before its files are passed to IterateChild. Path holds the chain of containers currently
 * open.
 */
using System.Collections.Generic;
using TorroNix.SystemItems;
using MelnoTec.DMS.Connection;
using System.Collections;
using System.Linq;

namespace TorroNix
{
    abstract class RecursiveDBJob : RecursiveJob<BaseItem>
    {
        public RecursiveDBJob()
        {
        }

        /// <summary>
        /// Returns false only on cancellation, which unwinds every level. EnterContainer returning
        /// false skips that container but lets its siblings continue. Once a container is entered,
        /// the finally block pops Path and calls LeaveContainer on every exit, including a null
        /// child list, a cancel or an exception.
        /// </summary>
        protected override bool IterateContainer(BaseItem parent)
        {
            if (this.Job.Cancel)
            {
                return false;
            }
            if (!EnterContainer(parent))
            {
                // no depth, just go on
                return true;
            }
            Path.Add(parent);
            try
            {
                IEnumerable<BaseItem> items = parent.Connection.GetItemsNonCached(parent, this.Types, true);
                if (items == null)
                {
                    // no children or no access
                    return true;
                }
                ContainerChildren(items);
                foreach (BaseItem item in items.Where(a => a is FolderItem))
                {
                    if (this.Job.Cancel)
                    {
                        return false;
                    }
                    if (!IterateContainer(item))
                    {
                        return false;
                    }
                }
                foreach (BaseItem item in items.Where(a => a is FileItem))
                {
                    if (this.Job.Cancel)
                    {
                        return false;
                    }
                    IterateChild(item);
                }
                return true;
            }
            finally
            {
                Path.RemoveAt(Path.Count - 1);
                LeaveContainer(parent);
            }
        }
    }
}
