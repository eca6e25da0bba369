/*
 * Builds and evaluates the binary operators. ParseBinary tries the operators from the loosest
 * binding to the tightest, and ParseOperatorXY splits the text at the first occurrence of the
 * first one found, parsing both sides through ExpressionHandler.ParseOperand. So "a*b+c" splits at
 * '+' into (a*b)+c. Evaluate reads the operands' values through their string forms. && and || need
 * booleans and skip the right side when the left decides; == and != compare as booleans, then
 * decimals, then text; arithmetic and comparisons need decimals.
 */
using System.Collections.Generic;

namespace MelnoTec.Common.Expression
{
    public class ExpressionOp : Expression
    {
        private Expression p1;
        private Expression p2;
        private string opstr;
        /// <summary>
        /// The operator's original position, used as the error location when the fault lies with
        /// neither operand alone.
        /// </summary>
        private int opPos;
        /// <summary>
        /// The node spans from the left operand's start to the right operand's end.
        /// </summary>
        public ExpressionOp(ExpressionContext ctx, int opPos, string op, Expression expr1, Expression expr2)
            : base(ctx, expr1.Start, expr2.End + 1 - expr1.Start)
        {
            this.opPos = opPos;
            this.opstr = op;
            p1 = expr1;
            p2 = expr2;
        }
        /// <summary>
        /// Longer operators come before their one-character prefixes, "&gt;=" before "&gt;" and
        /// "&lt;=" before "&lt;", so "a&gt;=b" is never split at '&gt;' with "=b" left over.
        /// </summary>
        internal static Expression ParseBinary(ExpressionContext e, TrackedString ji, ref Dictionary<string, Expression> idxtable)
        {
            Expression ret = ParseOperatorXY("^", e, ji, ref idxtable);
            if (ret != null)
            {
                return ret;
            }
            //or
            ret = ParseOperatorXY("||", e, ji, ref idxtable);
            if (ret != null)
            {
                return ret;
            }
            //and
            ret = ParseOperatorXY("&&", e, ji, ref idxtable);
            if (ret != null)
            {
                return ret;
            }
            //equals
            ret = ParseOperatorXY("==", e, ji, ref idxtable);
            if (ret != null)
            {
                return ret;
            }
            //unequals
            ret = ParseOperatorXY("!=", e, ji, ref idxtable);
            if (ret != null)
            {
                return ret;
            }
            //greater or equal
            ret = ParseOperatorXY(">=", e, ji, ref idxtable);
            if (ret != null)
            {
                return ret;
            }
            //greater
            ret = ParseOperatorXY(">", e, ji, ref idxtable);
            if (ret != null)
            {
                return ret;
            }
            //less or equal
            ret = ParseOperatorXY("<=", e, ji, ref idxtable);
            if (ret != null)
            {
                return ret;
            }
            //less
            ret = ParseOperatorXY("<", e, ji, ref idxtable);
            if (ret != null)
            {
                return ret;
            }
            //add
            ret = ParseOperatorXY("+", e, ji, ref idxtable);
            if (ret != null)
            {
                return ret;
            }
            //subtract
            ret = ParseOperatorXY("-", e, ji, ref idxtable);
            if (ret != null)
            {
                return ret;
            }
            //divide
            ret = ParseOperatorXY("/", e, ji, ref idxtable);
            if (ret != null)
            {
                return ret;
            }
            //modulo
            ret = ParseOperatorXY("%", e, ji, ref idxtable);
            if (ret != null)
            {
                return ret;
            }
            //multiply
            ret = ParseOperatorXY("*", e, ji, ref idxtable);
            if (ret != null)
            {
                return ret;
            }
            return null;
        }
        private static Expression ParseOperatorXY(string op, ExpressionContext e, TrackedString ji, ref Dictionary<string, Expression> idxtable)
        {
            int index = ji.IndexOfText(op);
            // A '-' right after '/', '%' or '*' is the sign of the number that follows, as in
            // "10/-2": the split is at the next '-', or left to that operator.
            while (op == "-" && index > 0 && "/%*".IndexOf(ji[index - 1]) >= 0)
            {
                index = ji.IndexOfCharFrom('-', index + 1);
            }
            if (index >= 0)
            {
                // Both sides are parsed before either is checked. For "-5" the left side is empty
                // and null, so null is returned, the remaining operators are tried, and
                // ParseOperand finally reads the text as the number -5.
                TrackedString str1 = ji.Slice(0, index);
                TrackedString str2 = ji.SliceFrom(index + op.Length);
                Expression op1;
                Expression op2;
                int pos = ji.GetOriginalIndex(index);
                // A side that is exactly a placeholder key is taken straight from the table.
                if (!idxtable.TryGetValue(str1.AsText(), out op1))
                {
                    op1 = ExpressionHandler.ParseOperand(e, str1, ref idxtable);
                }
                if (!idxtable.TryGetValue(str2.AsText(), out op2))
                {
                    op2 = ExpressionHandler.ParseOperand(e, str2, ref idxtable);
                }
                if (op1 == null)
                {
                    return null;
                }
                if (op2 == null)
                {
                    return null;
                }
                return new ExpressionOp(e, pos, op, op1, op2);
            }
            return null;
        }
        public override object Evaluate(EvaluationContext ctx)
        {
            object obj1 = p1.Evaluate(ctx);
            object obj2 = null;
            // The right operand is evaluated only when the left does not already settle the
            // result.
            if ((opstr == "&&") || (opstr == "||"))
            {
                if (obj1 == null)
                {
                    throw new ExpressionContextException(Context, "Invalid argument type for operator", this, p1.Center);
                }
                // Booleans are read back from the string form, so a string "true" works as well as
                // a bool.
                if (!bool.TryParse(obj1.ToString(), out bool b1))
                {
                    throw new ExpressionContextException(Context, "Unrecognized value type. Must be a boolean.", this, p1.Center);
                }
                if ((opstr == "&&") && (!b1))
                {
                    return false;
                }
                if ((opstr == "||") && (b1))
                {
                    return true;
                }
                obj2 = p2.Evaluate(ctx);
                if (obj2 == null)
                {
                    throw new ExpressionContextException(Context, "Invalid argument type for operator", this, p2.Center);
                }
                if (!bool.TryParse(obj2.ToString(), out bool b2))
                {
                    throw new ExpressionContextException(Context, "Unrecognized value type. Must be a boolean.", this, p2.Center);
                }
                if (opstr == "&&")
                {
                    return b1 && b2;
                }
                else
                {
                    return b1 || b2;
                }
            }
            obj2 = p2.Evaluate(ctx);
            // Two-bit masks: bit value 1 means obj1 parsed and bit value 2 means obj2 parsed, as a
            // bool for valid and as a decimal for valid2. Each failed parse clears its bit, so 3
            // means both parsed.
            int valid = 0x03;
            int valid2 = 0x03;
            if ((obj1 == null) || (obj2 == null))
            {
                // With a null operand only == and != are allowed. They compare references, so ==
                // is true only when both operands are null.
                if ((opstr != "==") && (opstr != "!="))
                {
                    throw new ExpressionContextException(Context, "Invalid argument type", this, opPos);
                }
                if (opstr == "==")
                {
                    return (obj1 == obj2);
                }
                else
                {
                    return (obj1 != obj2);
                }
            }
            else
            {
                if (!bool.TryParse(obj1.ToString(), out bool vbool1))
                {
                    valid--;
                }
                if (!bool.TryParse(obj2.ToString(), out bool vbool2))
                {
                    valid -= 0x02;
                }
                // decimal.TryParse here uses the current culture, whereas number literals were
                // read with the invariant culture at parse time.
                if (!decimal.TryParse(obj1.ToString(), out decimal vdec1))
                {
                    valid2--;
                }
                if (!decimal.TryParse(obj2.ToString(), out decimal vdec2))
                {
                    valid2 -= 0x02;
                }
                if ((opstr == "==") || (opstr == "!="))
                {
                    bool equals = false;
                    // Booleans are tried first, then decimals, then text: 5 == "5" compares 5 with
                    // 5 as decimals and is true, while "a" == "A" compares text and is false.
                    if (valid == 0x03)
                    {
                        equals = (vbool1 == vbool2);
                    }
                    else
                        if (valid2 == 0x03)
                    {
                        equals = (vdec1 == vdec2);
                    }
                    else
                    {
                        equals = (obj1.ToString() == obj2.ToString());
                    }
                    if (opstr == "==")
                    {
                        return equals;
                    }
                    else
                    {
                        return !equals;
                    }
                }
                if ((opstr == "+") || (opstr == "-") || (opstr == "*") || (opstr == "/") || (opstr == ">=") || (opstr == ">") || (opstr == "<") || (opstr == "<=") || (opstr == "%"))
                {
                    // A valid2 of 2 means only obj2 parsed, so the left operand is reported; a
                    // valid2 of 1 means the reverse.
                    if (valid2 == 0x02)
                    {
                        throw new ExpressionContextException(Context, "Unrecognized value type. Value must be a decimal.", this, p1.Center);
                    }
                    else
                        if (valid2 == 0x01)
                    {
                        throw new ExpressionContextException(Context, "Unrecognized value type. Value must be a decimal.", this, p2.Center);
                    }
                    else
                        if (valid2 == 0x00)
                    {
                        throw new ExpressionContextException(Context, "Invalid argument type for operator", this, opPos);
                    }
                    switch (opstr)
                    {
                        case "+":
                            return vdec1 + vdec2;
                        case "*":
                            return vdec1 * vdec2;
                        case "/":
                            // A zero right operand makes decimal division, and % as well, throw
                            // DivideByZeroException.
                            return vdec1 / vdec2;
                        case "-":
                            return vdec1 - vdec2;
                        case ">":
                            return vdec1 > vdec2;
                        case ">=":
                            return vdec1 >= vdec2;
                        case "<":
                            return vdec1 < vdec2;
                        case "<=":
                            return vdec1 <= vdec2;
                        case "%":
                            return vdec1 % vdec2;
                    }
                }
            }
            // Of the operators ParseBinary produces, only "^" gets here. It joins the two string
            // forms, so 1^2 gives "12".
            return obj1.ToString() + obj2.ToString();
        }
    }
}
