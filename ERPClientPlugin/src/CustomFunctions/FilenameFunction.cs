/*
 * Criteria function with no operands that stands for the file name. Constant supplies its token
 * for IConstantCustomFunction. Evaluate returns the result of the same lookup as Constant rather
 * than reading any file.
 */
using MelnoTec.Common;
using DevExpress.Data.Filtering;
using System;

namespace MelnoTec.DMS.ClientPlugin.ERP.CustomFunctions
{
    internal class FilenameFunction : ICustomFunctionOperatorBrowsable, IConstantCustomFunction
    {

        public FilenameFunction()
        {

        }

        public FunctionCategory Category => FunctionCategory.All;

        public string Description => tr._(w.bcm(-643509358) /*"Liefert den Dateinamen der Datei"*/);

        public string Constant => w.bcm(-643509404) /*"[filename]"*/;

        public int MaxOperandCount => 0;

        public int MinOperandCount => 0;

        public string Name => w.bcm(-643509417) /*"GetFilename"*/;

        public object Evaluate(params object[] operands)
        {
            return w.bcm(-643509404) /*"[filename]"*/;
        }

        public bool IsValidOperandCount(int count)
        {
            return count == 0;
        }

        public bool IsValidOperandType(int operandIndex, int operandCount, Type type)
        {
            // Every operand type is accepted here, although IsValidOperandCount allows no operands
            // at all.
            return true;
        }

        public Type ResultType(params Type[] operands)
        {
            return typeof(string);
        }
    }

}
