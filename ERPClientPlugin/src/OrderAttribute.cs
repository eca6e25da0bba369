/*
 * Attribute that carries one integer order value, which is read through the public Order field.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP
{
    using System;

    public class OrderAttribute : Attribute
    {
        public readonly int Order;

        public OrderAttribute(int order)
        {
            this.Order = order;
        }
    }
}
