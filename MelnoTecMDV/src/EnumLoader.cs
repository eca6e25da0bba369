/*
 * Returns the members of an enum that carry a non-negative OrderAttribute, ordered by that Order.
 * PreviewTypes recomputes this list for ConfigPreviewType on every access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using TorroNix.Config;

namespace TorroNix
{
    class EnumLoader
    {
        #region Statics

        public static IEnumerable<ConfigPreviewType> PreviewTypes => GetEnumSorted<ConfigPreviewType>();

        /// <summary>
        /// returns all enum values that have the attribute @OrderAttribute@ set (and value > -1) sorted by <c>OrderAttribute.Order</c>
        /// </summary>
        public static T[] GetEnumSorted<T>()
        {
            Type enumType = typeof(T);
            var entries = new List<Tuple<string, T, int>>();
            // T is not constrained, so a non-enum type makes Enum.GetValues throw
            // ArgumentException.
            foreach (T e in Enum.GetValues(enumType).Cast<T>())
            {
                string name = Enum.GetName(enumType, e);
                OrderAttribute attribute = (OrderAttribute)(enumType.GetField(name).GetCustomAttributes(typeof(OrderAttribute), false).FirstOrDefault());
                // A member without the attribute, or with a negative Order such as -1, is left
                // out.
                if (attribute != null && attribute.Order >= 0)
                    entries.Add(new Tuple<string, T, int>(name, e, attribute.Order));
            }
            // orderby sorts ascending and is stable: with A Order 2, B Order 0 and C Order 0,
            // listed by GetValues as A, B, C, the result is [B, C, A].
            var sorted = from x in entries orderby x.Item3 select x.Item2;
            return sorted.ToArray();
        }
        #endregion
    }
}
