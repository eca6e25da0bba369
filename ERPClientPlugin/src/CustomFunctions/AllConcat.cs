/*
 * Criteria function that joins its string operands into one text. The whole result becomes empty
 * as soon as any string operand is null or empty. Min and max are both two, but
 * IsValidOperandCount accepts any count of two or more.
 */
using MelnoTec.Common;
using DevExpress.Data.Filtering;
using System;
using System.Linq;
using System.Security.Principal;

namespace MelnoTec.DMS.ClientPlugin.ERP.CustomFunctions
{
    internal class AllConcat : ICustomFunctionOperatorBrowsable
    {
        public FunctionCategory Category => FunctionCategory.Text;

        public string Description => tr._(w.bcm(-643508817) /*"Verknüpft alle alle nicht leeren Strings"*/);

        public int MaxOperandCount => 2;

        public int MinOperandCount => 2;

        public string Name => w.bcm(-643508947) /*"AllConcat"*/;

        public object Evaluate(params object[] operands)
        {
            string val = string.Empty;
            // Non-string operands are skipped; a null operand empties the result.
            foreach (string s in operands.Where(o => o == null || o is string).Cast<string>())
            {
                // For example ("ab", "cd") gives "abcd", while ("ab", "") gives an empty string
                // and discards the text already joined. ("ab", 5) gives "ab" because 5 is filtered
                // out.
                if (string.IsNullOrEmpty(s) == true)
                {
                    return string.Empty;
                }
                val += s;
            }
            return val;
        }

        public bool IsValidOperandCount(int count)
        {
            return count >= MinOperandCount;
        }

        public bool IsValidOperandType(int operandIndex, int operandCount, Type type)
        {
            return type == typeof(string);
        }

        public Type ResultType(params Type[] operands)
        {
            return typeof(string);
        }
    }

}
