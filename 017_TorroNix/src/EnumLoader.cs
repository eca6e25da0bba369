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
            Type t = typeof(T);
            var l = new List<Tuple<string, T, int>>();
            foreach (T e in Enum.GetValues(t).Cast<T>())
            {
                string name = Enum.GetName(t, e);
                OrderAttribute attribute = (OrderAttribute)(t.GetField(name).GetCustomAttributes(typeof(OrderAttribute), false).FirstOrDefault());
                if (attribute != null && attribute.Order >= 0)
                    l.Add(new Tuple<string, T, int>(name, e, attribute.Order));
            }
            // orderby is a stable sort, so members with equal Order keep their declaration order.
            var c = from x in l orderby x.Item3 select x.Item2;
            return c.ToArray();
        }
        #endregion
    }
}
