/*
 * Keeps a running intersection of several ascending sequences. The first call takes its input as
 * is, and each later call keeps only the elements also present in the new input by walking both
 * sequences in step.
 */
using System;
using System.Collections.Generic;

internal sealed class SortedIntersector<T0> where T0 : IComparable
{
    private List<T0> items;

    public SortedIntersector()
    {
        items = null;
    }

    public bool IntersectWith(IEnumerable<T0> other)
    {
        if (items == null) {
            items = new List<T0>(other);
        }
        else {
            // Both inputs must be sorted ascending by CompareTo, and matches pair off one to one.
            // For example, {1,2,2,5} with {2,5,7} leaves {2,5}.
            List<T0> previous = new List<T0>(items);
            items.Clear();
            using (IEnumerator<T0> left = previous.GetEnumerator())
            using (IEnumerator<T0> right = other.GetEnumerator()) {
                bool hasLeft = left.MoveNext();
                bool hasRight = right.MoveNext();
                while (hasLeft) {
                    if (!hasRight) {
                        break;
                    }
                    if (left.Current.CompareTo(right.Current) == 0) {
                        items.Add(left.Current);
                        hasLeft = left.MoveNext();
                        hasRight = right.MoveNext();
                    }
                    else if (left.Current.CompareTo(right.Current) < 0) {
                        hasLeft = left.MoveNext();
                    }
                    else {
                        hasRight = right.MoveNext();
                    }
                }
            }
        }

        // Reports whether any items remain. Once the list is empty, later calls keep it empty.
        return (items.Count > 0);
    }

    /// <summary>
    /// Returns the live list itself, or null before the first IntersectWith call.
    /// </summary>
    public IEnumerable<T0> GetItems()
    {
        return items;
    }
}
