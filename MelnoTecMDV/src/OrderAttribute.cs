using System;

namespace TorroNix
{
    /// <summary>The place of an enum member in the client's choice lists (EnumLoader.GetEnumSorted; members without it are not offered).</summary>
    [AttributeUsage(AttributeTargets.Field)]
    internal class OrderAttribute : Attribute
    {
        public readonly int Order;

        public OrderAttribute(int order) => Order = order;
    }
}
