/*
 * Abstract base for criteria functions whose name, description and operand range are fixed once at
 * construction. Subclasses supply only Evaluate and the operand type check. It always reports the
 * All category and a boolean result, and it accepts an operand count only inside the inclusive
 * range.
 */
using MelnoTec.Common;
using DevExpress.Data.Filtering;
using System;

namespace MelnoTec.DMS.ClientPlugin.ERP.CustomFunctions
{
    internal abstract class CustomFunctionBase : ICustomFunctionOperatorBrowsable
    {
        private string name;
        private string description;

        public CustomFunctionBase(string name, string desciption, int minOperandCount, int maxOperandCount)
        {
            this.Name = name;
            this.Description = desciption;
            this.MinOperandCount = minOperandCount;
            this.MaxOperandCount = maxOperandCount;
        }

        public FunctionCategory Category => FunctionCategory.All;

        public string Name
        {
            get { return name; }
            private set { name = value; }
        }

        public string Description
        {
            get { return description; }
            private set { description = value; }
        }

        public int MaxOperandCount { get; private set; }

        public int MinOperandCount { get; private set; }

        public Type ResultType(params Type[] operands)
        {
            return typeof(bool);
        }

        public abstract object Evaluate(params object[] operands);

        public bool IsValidOperandCount(int count)
        {
            // For a range of 1 to 1, exactly one operand passes and both 0 and 2 are rejected. For
            // 2 to 2, only two operands pass.
            return count >= MinOperandCount && count <= MaxOperandCount;
        }

        public abstract bool IsValidOperandType(int operandIndex, int operandCount, Type type);
    }
}
