/*
 * Orders items for the folder view. Two server items, or two PAC items, are compared by SortValue,
 * and ties are broken by the order of their connections in SystemConnection.Connections. All other
 * pairs, and same-type pairs left undecided, go by AlwaysTop/AlwaysBottom flags, then SortValue,
 * then a natural comparison of names.
 */
using TorroNix.SystemItems;
using System.Collections.Generic;

namespace TorroNix
{
    class FolderViewComparer : IComparer<BaseItem>
    {
        public FolderViewComparer()
        {

        }

        public int Compare(BaseItem a, BaseItem b)
        {
            return StaticCompare(a, b);
        }

        /// <summary>
        /// Negative means a sorts before b. For two server items with equal SortValue, the item
        /// whose connection appears first in SystemConnection.Connections comes first; if neither
        /// connection is found, the general rules below decide.
        /// </summary>
        public static int StaticCompare(BaseItem a, BaseItem b)
        {
            //Server-Items bzw. PACItems untereinander: nach SortValue, sonst nach Connection-Reihenfolge sortiert
            if ((a is ServerItem && b is ServerItem) || (a is PACItem && b is PACItem))
            {
                //Gleiches Element
                if (a == b)
                {
                    return 0;
                }
                else if (a.SortValue == b.SortValue)
                {
                    foreach (var con in SystemConnection.Connections)
                    {
                        //a vor b
                        if (con == a.Connection)
                        {
                            return -1;
                        }
                        //b vor a
                        else if (con == b.Connection)
                        {
                            return 1;
                        }
                    }
                }
                else
                {
                    if (a.SortValue < b.SortValue)
                        return -1;
                    return 1;
                }
            }

            // Flags are consulted only when they differ, and the first matching rule wins:
            // AlwaysTop on a or AlwaysBottom on b puts a first even if the other item also carries
            // a flag.
            if (a.SortFlags != b.SortFlags)
            {
                //In jedem Fall eine Priorität
                if (a.SortFlags.HasFlag(BaseItem.ItemSortFlags.AlwaysTop) || b.SortFlags.HasFlag(BaseItem.ItemSortFlags.AlwaysBottom))
                    return -1;
                if (a.SortFlags.HasFlag(BaseItem.ItemSortFlags.AlwaysBottom) || b.SortFlags.HasFlag(BaseItem.ItemSortFlags.AlwaysTop))
                    return 1;
            }

            //Priority
            if (a.SortValue != b.SortValue)
            {
                if (a.SortValue < b.SortValue)
                    return -1;
                return 1;
            }

            // StrCmpLogicalW compares runs of digits by numeric value, so "Item 2" sorts before
            // "Item 10".
            return Win32.StrCmpLogicalW(a.Name, b.Name);
        }
    }
}
