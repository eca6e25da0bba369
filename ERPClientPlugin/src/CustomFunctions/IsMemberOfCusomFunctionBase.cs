/*
 * Shared base for two-operand membership tests over a dictionary that maps a name to its members.
 * Subclasses pass only a name and a description. Evaluate treats the first operand as the key and
 * reports whether the second operand appears in that key's list.
 */
using MelnoTec.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.CustomFunctions
{
    internal abstract class IsMemberOfCusomFunctionBase : CustomFunctionBase
    {
        protected Dictionary<string, List<string>> m_Dictionary;

        public IsMemberOfCusomFunctionBase(Dictionary<string, List<string>> values, string name, string description) : base(name, description, 2, 2)
        {
            m_Dictionary = values;
        }
        public override object Evaluate(params object[] operands)
        {
            // A null dictionary, a wrong operand count, a non-string first operand or a missing
            // key all give false. With {"g1": ["u1"]}, ("g1","u1") is true, while ("g1","u2") and
            // ("g2","u1") are false.
            if (m_Dictionary == null)
                return false;
            if (!(operands.Any() && operands.Count() == 2))
                return false;

            if (!(operands[0] is string group))
                return false;

            if (m_Dictionary.TryGetValue(group, out List<string> owners))
            {
                return owners.Contains(operands[1] as string);
            }
            return false;

        }

        public override bool IsValidOperandType(int operandIndex, int operandCount, Type type)
        {
            if (operandIndex == 0 || operandIndex == 1)
            {
                if (type == typeof(string))
                    return true;
            }
            return false;
        }
    }

}
