/*
 * Checks whether its single string operand appears in the user's role list given at construction.
 * It implements the browsable interface directly, so it declares its own exactly-one operand count
 * and boolean result. A null list becomes empty, so every check then returns false.
 */
using MelnoTec.Common;
using DevExpress.Data.Filtering;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.CustomFunctions
{
    internal class IsInRole : ICustomFunctionOperatorBrowsable
    {
        private List<string> roles;

        public IsInRole(List<string> role)
        {
            this.roles = role ?? new List<string>();
        }

        public FunctionCategory Category => FunctionCategory.All;

        public string Description => tr._(w.bcm(-643510565) /*"Liefert ob übergebene Rolle eine Berechtigung des aktuellen Nutzers ist"*/);

        public int MaxOperandCount => 1;

        public int MinOperandCount => 1;

        public string Name => w.bcm(-643510652) /*"IsInRole"*/;

        public object Evaluate(params object[] operands)
        {
            // A missing or non-string operand gives false instead of throwing.
            if (!(operands.Any() && operands.FirstOrDefault() is string))
                return false;
            // The match is exact and case-sensitive through List Contains. Duplicate roles in the
            // list make no difference.
            return roles.Contains(operands.FirstOrDefault() as string);
        }


        public bool IsValidOperandCount(int count)
        {
            return count == 1;
        }

        public bool IsValidOperandType(int operandIndex, int operandCount, Type type)
        {
            if (operandIndex == 0 && type == typeof(string))
                return true;
            return false;
        }

        public Type ResultType(params Type[] operands)
        {
            return typeof(bool);
        }
    }

}
