/*
 * Adapts a Comparison delegate to both the generic and the non-generic comparer interfaces, so one
 * lambda can serve APIs that need either.
 */
using System;
using System.Collections.Generic;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class ComparisonComparer<T> : IComparer<T>, System.Collections.IComparer
    {
        private readonly Comparison<T> comparison;

        public ComparisonComparer(Comparison<T> comparison)
        {
            this.comparison = comparison;
        }

        #region IComparer<T> Members

        public int Compare(T x, T y)
        {
            return this.comparison(x, y);
        }

        /// <summary>
        /// Both arguments are cast to T, so arguments of another type throw.
        /// </summary>
        public int Compare(object o1, object o2)
        {
            return this.comparison((T)o1, (T)o2);
        }

        #endregion
    }
}
