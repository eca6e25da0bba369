// Stand-in for DevExpress.Data.Extensions (DevExpress is not served): the FindIndex extension its callers
// (017, 026) use on any sequence.
using System;
using System.Collections.Generic;

namespace DevExpress.Data.Extensions
{
    /// <summary>
    /// List.FindIndex for any sequence (arrays, observable collections): the index of the first
    /// element the predicate accepts, -1 when none does.
    /// </summary>
    public static class EnumerableExtensions
    {
        public static int FindIndex<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            int index = 0;
            foreach (T item in source)
            {
                if (predicate(item))
                    return index;
                index++;
            }
            return -1;
        }
    }
}
