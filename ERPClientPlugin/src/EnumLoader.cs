/*
 * Supplies enum value lists for binding. DataTypes yields every ERPDataType value in the order
 * Enum.GetValues returns them. The three expression lists come from GetEnumSorted, which keeps
 * only values with a non-negative OrderAttribute and sorts them by that number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    class EnumLoader
    {
        public EnumLoader()
        {
           
        }

        public IEnumerable<ERPDataType> DataTypes
        {
            get
            {
                return Enum.GetValues(typeof(ERPDataType)).Cast<ERPDataType>();
            }
        }

        public IEnumerable<ERPExpressionDataType> ExpressionDataTypes
        {
            get
            {
                return GetEnumSorted<ERPExpressionDataType>();
            }
        }

        public IEnumerable<ERPExpressionDateType> ExpressionDateTypes
        {
            get
            {
                return GetEnumSorted<ERPExpressionDateType>();
            }
        }

        public IEnumerable<ERPExpressionDisplayType> ExpressionDisplayTypes
        {
            get
            {
                return GetEnumSorted<ERPExpressionDisplayType>();
            }
        }

        /// <summary>
        /// A value with no OrderAttribute or with a negative Order is left out, so a negative order
        /// hides it. OrderBy is stable, so equal orders keep the Enum.GetValues order. Example: A
        /// (Order 2), B (Order 0), C (Order -1) gives [B, A]. T must be an enum type, otherwise
        /// Enum.GetValues throws.
        /// </summary>
        public static T[] GetEnumSorted<T>()
        {
            var enumType = typeof(T);

            var enumValues = new List<Tuple<string, T, int>>();

            foreach (var enumValue in (T[]) Enum.GetValues(enumType))
            {
                var valueName = Enum.GetName(enumType, enumValue);

                var field = enumType.GetField(valueName);

                var attribute = (OrderAttribute) field.GetCustomAttributes(typeof(OrderAttribute), false).FirstOrDefault();
                if (attribute != null && attribute.Order >= 0)
                {
                    enumValues.Add(new Tuple<string, T, int>(valueName, enumValue, attribute.Order));
                }
            }

            return enumValues.OrderBy(e => e.Item3).Select(e => e.Item2).ToArray();
        }
    }
}
