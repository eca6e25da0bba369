using MelnoTec.Common;
using DevExpress.Data.Filtering;
using System;

namespace MelnoTec.DMS.ClientPlugin.ERP.CustomFunctions
{
    /// <summary>
    /// Criteria function with no operands that returns the display name captured at construction.
    /// </summary>
    internal class CurrentUserDisplayName : ICustomFunctionOperatorBrowsable, IERPCustomFunction, ICustomFunctionOperatorFormattable
    {
        private string username;

        public CurrentUserDisplayName(string username)
        {
            // A null name is replaced by the fixed placeholder, so Evaluate and Format never see
            // null.
            this.username = username ?? w.bcm(-643508963) /*"n.v."*/;
        }

        public FunctionCategory Category => FunctionCategory.All;

        public string Description => tr._(w.bcm(-643508979) /*"Der Name des aktuellen Nutzers"*/);

        public string FilterName => tr._(w.bcm(-643509564) /*"Der Name des aktuellen Nutzers (Anzeigename)"*/);


        public int MaxOperandCount => 0;

        public int MinOperandCount => 0;

        public string Name => w.bcm(-643505322) /*"$CurrentUserDisplayName"*/;

        public object Evaluate(params object[] operands)
        {
            return username;
        }

        /// <summary>
        /// Format emits the name as a quoted literal rather than a function call; any quote inside
        /// the name is doubled.
        /// </summary>
        public string Format(Type providerType, params string[] operands)
        {
            return w.bcm(-643509586) /*"'"*/ + username.Replace("'", "''") + w.bcm(-643509586) /*"'"*/;
        }

        public bool IsValidOperandCount(int count)
        {
            return count == 0;
        }

        public bool IsValidOperandType(int operandIndex, int operandCount, Type type)
        {
            // No operand type is valid because the function takes no operands.
            return false;
        }

        public Type ResultType(params Type[] operands)
        {
            return typeof(string);
        }
    }

}
