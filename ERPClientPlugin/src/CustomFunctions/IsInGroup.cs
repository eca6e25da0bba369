/*
 * Checks whether its single string operand appears in the user's group list given at construction.
 * It relies on the base class for the one-operand range and the boolean result. A null list
 * becomes empty, so every check then returns false.
 */
using MelnoTec.Common;
using DevExpress.Data.Filtering;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.CustomFunctions
{
    internal class IsInGroup : CustomFunctionBase
    {
        private List<string> groups;

        public IsInGroup(List<string> groups) : base(w.bcm(-643509969) /*"IsInGroup"*/, tr._(w.bcm(-643509985) /*"Liefert ob die übergebene Gruppe Teil der Gruppen-Mitgliedschaft des aktuellen Nutzers ist"*/), 1, 1)
        {
            this.groups = groups ?? new List<string>();
        }

        public override object Evaluate(params object[] operands)
        {
            // A missing or non-string operand gives false instead of throwing.
            if (!(operands.Any() && operands.FirstOrDefault() is string))
                return false;
            // List Contains compares strings case-sensitively, so "Admins" does not match
            // "admins".
            return groups.Contains(operands.FirstOrDefault() as string);
        }

        public override bool IsValidOperandType(int operandIndex, int operandCount, Type type)
        {
            if (operandIndex == 0 && type == typeof(string))
                return true;
            return false;
        }
    }

}
