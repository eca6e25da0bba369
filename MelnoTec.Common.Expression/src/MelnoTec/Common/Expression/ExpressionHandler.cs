/*
 * Turns expression text into a tree of Expression nodes. Parse first swaps every double-quoted
 * string and every single-quoted name for a placeholder key and strips whitespace. It then hands
 * the text to ParseOperand, which collapses function calls, parentheses and square-bracket indexes
 * into further placeholders before trying the ternary, binary, unary, literal and variable forms
 * in that order. Each placeholder key, "!INPUTIDX" plus a running number plus "!", maps to its
 * already parsed node in one dictionary that is passed by reference through every recursive call,
 * so a key made inside one operand resolves anywhere later. All passes rewrite the same
 * TrackedString in place while keeping each character's original position, and node spans and
 * error positions are measured in those positions.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Linq;

namespace MelnoTec.Common.Expression
{
    public class ExpressionHandler
    {
        /// <summary>
        /// Both patterns are matched against the text up to and including a bracket, so the
        /// trailing "(" or "[" anchors the name to sit directly in front of it.
        /// </summary>
        private static Regex ry = new Regex(@"(?<FUNCTION>(\w|_)+)\s*\($", RegexOptions.Compiled);
        private static Regex rz = new Regex(@"(?<VARNAME>(\w|_)+)\s*\[$", RegexOptions.Compiled);
        /// <summary>
        /// Parses the whole input, from position 0 over input.Length characters.
        /// </summary>
        public static Expression Parse(string input)
        {
            return Parse(new ExpressionContext(null, input, 0, input.Length));
        }
        public static Expression Parse(ExpressionContext ctx)
        {
            // Each new key takes the current Count as its number, and nothing is ever removed from
            // this table, so no two keys in one parse collide.
            Dictionary<string, Expression> idxtable = new Dictionary<string, Expression>();
            TrackedString ji = new TrackedString(ctx.ExpressionString, ctx.ExpressionStart);
            // rs is a copy taken before ji is rewritten in place, so the cache is keyed on the
            // text as given rather than on its placeholder form.
            TrackedString rs = ji.Clone();
            Expression tanswer;
            if (ctx.GetCache().TryGetValue(rs, out tanswer))
            {
                return tanswer;
            }
            // Strings go first, so quotes, brackets, commas, operators and whitespace inside them
            // are hidden behind a key before any later pass or the whitespace removal can touch
            // them.
            ParseStrings(ctx, ji, ref idxtable);
            // Single-quoted names come next, still before whitespace is stripped, so a space
            // inside them survives.
            ParseToCharactersInBrackets(ctx, ji, ref idxtable);
            // From here on, every slice that reaches ParseOperand is free of whitespace.
            ji.RemoveAllChars(' ');
            ji.RemoveAllChars('\r');
            ji.RemoveAllChars('\n');
            ji.RemoveAllChars('\t');
            Expression answer = ParseOperand(ctx, ji, ref idxtable);
            // A null result, from empty or all-whitespace text, is not cached.
            if (answer != null)
            {
                ctx.GetCache()[rs] = answer;
            }
            return answer;
        }
        /// <summary>
        /// Returns null for empty text, which callers read as a missing operand. The function,
        /// bracket and index passes run on every call, including each recursive call on a slice.
        /// </summary>
        internal static Expression ParseOperand(ExpressionContext e, TrackedString ji, ref Dictionary<string, Expression> idxtable)
        {
            if (ji.IsEmpty())
            {
                return null;
            }
            // After these three passes no brackets remain that could hide an operator. For
            // example, "f(a,b)*2" reaches the ternary and binary splitters as "!INPUTIDX0!*2" when
            // the table starts empty.
            ParseFunctions(e, ji, ref idxtable);
            ParseBrackets(e, ji, ref idxtable);
            ParseSqBrackets(e, ji, ref idxtable);
            Expression c = ExpressionChoose.ParseTernary(e, ji, ref idxtable);
            if (c != null)
            {
                return c;
            }
            c = ExpressionOp.ParseBinary(e, ji, ref idxtable);
            if (c != null)
            {
                return c;
            }
            // The unary prefixes are checked only after binary parsing fails. For example, "!a==b"
            // splits at "==" first and becomes (!a)==b. A placeholder key starts with "!" as well
            // and is no negation.
            if (ji.StartsWithText("!") && !ji.StartsWithText("!INPUTIDX"))
            {
                return new ExpressionNot(e, ji.GetOriginalIndex(0), ParseOperand(e, ji.SliceFrom(1), ref idxtable));
            }
            if (ji.StartsWithText("@"))
            {
                return new ExpressionLength(e, ji.GetOriginalIndex(0), ParseOperand(e, ji.SliceFrom(1), ref idxtable));
            }
            // A lone placeholder, such as a bracket body or a string parsed earlier, resolves to
            // its stored node.
            if (idxtable.TryGetValue(ji.AsText(), out c))
            {
                return c;
            }
            // Spans use original positions, so they also cover whitespace removed from between: "1
            // 2" becomes "12" at original positions 0 and 2, giving start 0 and length 3.
            int exStart = ji.GetOriginalIndex(0);
            int exLength = ji.GetOriginalIndex(ji.Length() - 1) + 1 - exStart;
            decimal dummy;
            // Numbers are read with the invariant culture, so "2.5" gives the decimal 2.5, and
            // AllowExponent turns "1e3" into 1000.
            if (decimal.TryParse(ji.AsText(), NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowParentheses | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowExponent | NumberStyles.AllowCurrencySymbol, CultureInfo.InvariantCulture, out dummy))
            {
                return new ExpressionObject(e, exStart, exLength, dummy);
            }
            int dummy2;
            if (Int32.TryParse(ji.AsText(), out dummy2))
            {
                return new ExpressionObject(e, exStart, exLength, dummy2);
            }
            // Only the exact lower-case words are boolean literals; "True" falls through to
            // BuildVariable.
            if (ji.AsText() == "true")
            {
                return new ExpressionObject(e, exStart, exLength, true);
            }
            if (ji.AsText() == "false")
            {
                return new ExpressionObject(e, exStart, exLength, false);
            }
            // Anything else, including the "name.key" form left by ParseSqBrackets, goes to
            // ExpressionVar.BuildVariable.
            return ExpressionVar.BuildVariable(e, ji, ref idxtable);
        }
        /// <summary>
        /// Finds each '(' whose preceding text ends in a name (ry), parses the comma-separated
        /// arguments and replaces the whole call, from the name through ')', with one placeholder
        /// for an ExpressionFunction. A '(' with no name directly before it is left for
        /// ParseBrackets: in "2*(a+b)" the '(' follows '*', so ry fails.
        /// </summary>
        private static void ParseFunctions(ExpressionContext e, TrackedString ji, ref Dictionary<string, Expression> idxtable)
        {
            int last;
            int pStart;
            int nested;
            List<Expression> exParams;
            // searchFrom moves forward only past skipped groups. After a call is replaced, the
            // search starts again from the same place, because the text from there on has changed.
            int searchFrom = 0;
            for (int i = ji.IndexOfCharFrom('(', searchFrom); i >= 0; i = ji.IndexOfCharFrom('(', searchFrom))
            {
                nested = 0;
                string tmp = ji.GetText(0, i + 1);
                Match mtmp = ry.Match(tmp);
                if (!mtmp.Success)
                {
                    // Moves searchFrom to the ')' that closes this group, so a call nested inside
                    // the group is not taken here. Such calls are found when ParseBrackets parses
                    // the group's body.
                    for (searchFrom = i + 1; searchFrom < ji.Length(); searchFrom++)
                    {
                        if (ji[searchFrom] == '(')
                        {
                            nested++;
                            continue;
                        }
                        if (ji[searchFrom] == ')')
                        {
                            if (nested > 0)
                            {
                                nested--;
                                continue;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                    continue;
                }
                // ofunc is where the name starts, and the replacement begins there.
                string func = mtmp.Groups["FUNCTION"].Value;
                int ofunc = mtmp.Groups["FUNCTION"].Index;
                exParams = new List<Expression>();
                int noBrackets = 0;
                nested = 0;
                // offset marks the start of the argument being collected. nested counts the '('
                // opened inside arguments, so their commas and ')' are not taken as the call's
                // own. Commas inside strings cannot split arguments, because strings were replaced
                // earlier.
                int offset = i + 1;
                for (last = i + 1; last < ji.Length(); last++)
                {
                    if (ji[last] == '(')
                    {
                        nested++;
                        continue;
                    }
                    if (ji[last] == ',')
                    {
                        if (nested > 0)
                        {
                            continue;
                        }
                        else
                        {
                            // An empty argument before a comma, as in "f(,a)" or "f(a,,b)",
                            // throws, and the count names which argument is missing.
                            if (offset == last)
                            {
                                throw new ExpressionContextException(e, String.Format("{0} parameter missing at function '{1}'", exParams.Count + 1, func), null, ji.GetOriginalIndex(last));
                            }
                            TrackedString retin = ji.Slice(offset, last - offset);
                            offset = last + 1;
                            Expression par;
                            // Each argument is a full operand parsed recursively, so calls and
                            // brackets inside it collapse within its own slice.
                            if ((par = ParseOperand(e, retin, ref idxtable)) != null)
                            {
                                exParams.Add(par);
                            }
                            else
                            {
                                throw new ExpressionContextException(e, String.Format("{0} parameter missing at function '{1}'", exParams.Count + 1, func, null, retin.GetOriginalIndex(ji.Length() / 2)));
                            }
                        }
                        continue;
                    }
                    if (ji[last] == ')')
                    {
                        if (nested > 0)
                        {
                            nested--;
                            continue;
                        }
                        else
                        {
                            noBrackets = 1;
                            // An empty final argument is an error only after a comma: "f()" yields
                            // a call with no arguments, while "f(a,)" throws.
                            if ((offset == last) && (exParams.Count > 0))
                            {
                                throw new ExpressionContextException(e, String.Format("{0} parameter missing at function '{1}'", exParams.Count + 1, func), null, ji.GetOriginalIndex(last));
                            }
                            if (offset < last)
                            {
                                TrackedString retin = ji.Slice(offset, last - offset);
                                offset = last + 1;
                                Expression par;
                                if ((par = ParseOperand(e, retin, ref idxtable)) != null)
                                {
                                    exParams.Add(par);
                                }
                                else
                                {
                                    throw new ExpressionContextException(e, String.Format("{0} parameter missing at function '{1}'", exParams.Count + 1, func, null, retin.GetOriginalIndex(ji.Length() / 2)));
                                }
                            }
                            pStart = ji.GetOriginalIndex(mtmp.Index);
                            int pEnd = ji.GetOriginalIndex(last);
                            // The node's span runs in original positions from the first letter of
                            // the name to the ')'.
                            Expression dummy = new ExpressionFunction(e, pStart, pEnd + 1 - pStart, func, exParams.ToArray());
                            string tmpkey = String.Format("!INPUTIDX{0}!", idxtable.Count);
                            // The length last - (ofunc - 1) covers ofunc through last. For
                            // "max(a,b)+1" with an empty table, that is 0 to 7, leaving
                            // "!INPUTIDX0!+1".
                            ji.ReplaceRange(ofunc, last - (ofunc - 1), tmpkey);
                            idxtable.Add(tmpkey, dummy);
                            break;
                        }
                    }
                }
                if (noBrackets == 1)
                {
                    continue;
                }
                // Reached only when the scan ran off the end without finding the matching ')'.
                throw new ExpressionContextException(e, "Unexpected '('", null, ji.GetOriginalIndex(i));
            }
        }
        /// <summary>
        /// Runs after ParseFunctions, so each remaining '(' opens a plain group. The first '(' is
        /// taken each time and matched by counting nesting. Its body is parsed as one operand, and
        /// the whole group, brackets included, becomes a placeholder. An empty group "()" is
        /// deleted outright, since ParseOperand returns null for it.
        /// </summary>
        private static void ParseBrackets(ExpressionContext e, TrackedString ji, ref Dictionary<string, Expression> idxtable)
        {
            int last;
            for (int i = ji.IndexOfChar('('); i >= 0; i = ji.IndexOfChar('('))
            {
                int noBrackets = 0;
                int nested = 0;
                for (last = i + 1; last < ji.Length(); last++)
                {
                    if (ji[last] == '(')
                    {
                        nested++;
                        continue;
                    }
                    if (ji[last] == ')')
                    {
                        if (nested > 0)
                        {
                            nested--;
                            continue;
                        }
                        else
                        {
                            noBrackets = 1;
                            TrackedString retin = ji.Slice(i + 1, last - (i + 1));
                            Expression ret = ParseOperand(e, retin, ref idxtable);
                            string tmpkey = String.Format("!INPUTIDX{0}!", idxtable.Count);
                            if (ret != null)
                            {
                                ji.ReplaceRange(i, last - (i - 1), tmpkey);
                                idxtable.Add(tmpkey, ret);
                            }
                            else
                            {
                                ji.RemoveRange(i, last - (i - 1));
                            }
                            break;
                        }
                    }
                }
                if (noBrackets != 1)
                {
                    throw new ExpressionContextException(e, "Unexpected '('", null, ji.GetOriginalIndex(i));
                }
            }
            // Every '(' has been consumed by now, so any ')' left over has no partner.
            if (ji.IndexOfChar(')') >= 0)
            {
                throw new ExpressionContextException(e, "Unexpected ')'", null, ji.GetOriginalIndex(ji.IndexOfChar(')')));
            }
        }
        /// <summary>
        /// Turns "name[index]" into "name." followed by a placeholder for an ExpressionArray that
        /// holds the parsed index. A '[' at position 0 ends the loop, because no name can stand
        /// before it. A '[' without a name directly before it stops the whole pass through the
        /// return, leaving every later '[' untouched.
        /// </summary>
        private static void ParseSqBrackets(ExpressionContext e, TrackedString ji, ref Dictionary<string, Expression> idxtable)
        {
            int last;
            int pStart;
            int pEnd;
            int pLength;
            for (int i = ji.IndexOfChar('['); i >= 1; i = ji.IndexOfChar('['))
            {
                string tmp = ji.GetText(0, i + 1);
                Match mtmp = rz.Match(tmp);
                if (!mtmp.Success)
                {
                    return;
                }
                string arrs = mtmp.Groups["VARNAME"].Value;
                int noBrackets = 0;
                int nested = 0;
                int offset = i + 1;
                // Only '[' and ']' are counted, so "a[b[c]]" closes at the last ']', and "b[c]" is
                // parsed recursively as the index.
                for (last = i + 1; last < ji.Length(); last++)
                {
                    if (ji[last] == '[')
                    {
                        nested++;
                        continue;
                    }
                    if (ji[last] == ']')
                    {
                        if (nested > 0)
                        {
                            nested--;
                            continue;
                        }
                        else
                        {
                            noBrackets = 1;
                            // An empty index such as "a[]" has no expression to hold.
                            if (offset == last)
                            {
                                throw new ExpressionContextException(e, String.Format("Expression missing at array '{0}'", arrs), null, ji.GetOriginalIndex(last));
                            }
                            TrackedString retin = ji.Slice(offset, last - offset);
                            offset = last + 1;
                            pStart = ji.GetOriginalIndex(i);
                            pEnd = ji.GetOriginalIndex(last);
                            pLength = pEnd + 1 - pStart;
                            Expression ret = ParseOperand(e, retin, ref idxtable);
                            if (ret == null)
                            {
                                throw new ExpressionContextException(e, String.Format("Expression missing at array '{0}'", arrs), null, pStart + pLength / 2);
                            }
                            Expression dummy = new ExpressionArray(e, pStart, pLength, ret);
                            string tmpkey = String.Format("!INPUTIDX{0}!", idxtable.Count);
                            // The index becomes an accessor of the name before it, as in "x.key".
                            ji.ReplaceRange(i, last - (i - 1), "." + tmpkey);
                            idxtable.Add(tmpkey, dummy);
                            break;
                        }
                    }
                }
                if (noBrackets != 1)
                {
                    throw new ExpressionContextException(e, "Unexpected '('", null, ji.GetOriginalIndex(i));
                }
            }
        }
        /// <summary>
        /// Replaces each 'text' span with a placeholder for an ExpressionVar built from the raw
        /// text between the quotes. No escapes are processed here, and an unclosed quote throws at
        /// the position after it. A single quote inside a double-quoted string never gets here,
        /// because ParseStrings has already replaced that string.
        /// </summary>
        private static void ParseToCharactersInBrackets(ExpressionContext e, TrackedString ji, ref Dictionary<string, Expression> idxtable)
        {
            for (int i = ji.IndexOfChar('\''); i >= 0; i = ji.IndexOfChar('\''))
            {
                bool closed = false;
                for (int j = i + 1; j < ji.Length(); j++)
                {
                    if (ji[j] == '\'')
                    {
                        closed = true;
                        int pStart = ji.GetOriginalIndex(i);
                        int pLength = ji.GetOriginalIndex(j) + 1 - pStart;
                        string content = ji.GetText(i + 1, j - (i + 1));
                        string tmpkey = String.Format("!INPUTIDX{0}!", idxtable.Count);
                        // The length j - (i - 1) covers both quotes: for 'ab' at position 0, j is
                        // 3 and four characters are replaced.
                        ji.ReplaceRange(i, j - (i - 1), tmpkey);
                        idxtable.Add(tmpkey, new ExpressionVar(e, pStart, pLength, content));
                        break;
                    }
                }
                if (!closed)
                {
                    throw new ExpressionContextException(e, "Missing closing of quotation mark", null, ji.GetOriginalIndex(i + 1));
                }
            }
        }
        private static void ParseStrings(ExpressionContext e, TrackedString ji, ref Dictionary<string, Expression> idxtable)
        {
            int i;
            for (i = ji.IndexOfChar('"'); i >= 0; i = ji.IndexOfChar('"'))
            {
                bool avstring = false;
                if ((i > 0) && (ji[i - 1] == '\\'))
                {
                    throw new ExpressionContextException(e, "Unexpected escape char", null, ji.GetOriginalIndex(i - 1));
                }
                else if ((i > 0) && (ji[i - 1] == '@'))
                {
                    // The '@' belongs to the literal and is replaced along with it, so it never
                    // reaches the '@' length operator in ParseOperand.
                    avstring = true;
                }
                bool closed = false;
                for (int j = i + 1; j < ji.Length(); j++)
                {
                    // A quote after a backslash does not close the string, so the text a\"b ends
                    // up holding a"b once the Replace below runs.
                    if ((ji[j] == '"') && (ji[j - 1] != '\\'))
                    {
                        closed = true;
                        int pStart = ji.GetOriginalIndex(i);
                        int pLength = ji.GetOriginalIndex(j) + 1 - pStart;
                        string content = ji.GetText(i + 1, j - (i + 1)).Replace("\\\"", "\"");
                        string tmpkey = String.Format("!INPUTIDX{0}!", idxtable.Count);
                        if (avstring)
                        {
                            // Decoding never lengthens the text, so content.Length is enough room;
                            // lidx counts how much is used.
                            char[] l = new char[content.Length];
                            int lidx = 0;
                            int k = 0;
                            while (k < content.Length)
                            {
                                // A backslash that is the last character has nothing to escape and
                                // is copied as is.
                                if ((content[k] == '\\') && (k + 1 < content.Length))
                                {
                                    k++;
                                    switch (content[k])
                                    {
                                        case '0':
                                            l[lidx++] = '\0';
                                            break;
                                        case 'n':
                                            l[lidx++] = '\n';
                                            break;
                                        case 'r':
                                            l[lidx++] = '\r';
                                            break;
                                        case 't':
                                            l[lidx++] = '\t';
                                            break;
                                        case '\\':
                                            l[lidx++] = '\\';
                                            break;
                                        // Needs two more characters after the 'x'. "\x41" gives
                                        // the character with code 0x41, and k then skips both
                                        // digits.
                                        case 'x':
                                            if (k + 2 < content.Length)
                                            {
                                                if (int.TryParse(content.Substring(k + 1, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int zahl))
                                                {
                                                    l[lidx++] = (char)zahl;
                                                    k += 2;
                                                }
                                                else
                                                {
                                                    throw new ExpressionContextException(e, string.Format("Unsupported char code define \"{0}\"", content.Substring(k + 1, 2)), null, ji.GetOriginalIndex(i + 1 + k - 1));
                                                }
                                            }
                                            else
                                            {
                                                throw new ExpressionContextException(e, String.Format("Unsupported escape sequence '\\{0}'", content[k]), null, ji.GetOriginalIndex(i + 1 + k - 1));
                                            }

                                            break;
                                        case 'u':
                                            if (k + 4 < content.Length)
                                            {
                                                if (int.TryParse(content.Substring(k + 1, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int wzahl))
                                                {
                                                    l[lidx++] = (char)wzahl;
                                                    k += 4;
                                                }
                                                else
                                                {
                                                    throw new ExpressionContextException(e, string.Format("Unsupported char code define \"{0}\"", content.Substring(k + 1, 4)), null, ji.GetOriginalIndex(i + 1 + k - 1));
                                                }
                                            }
                                            else
                                            {
                                                throw new ExpressionContextException(e, String.Format("Unsupported escape sequence '\\{0}'", content[k]), null, ji.GetOriginalIndex(i + 1 + k - 1));
                                            }
                                            break;
                                        default:
                                            throw new ExpressionContextException(e, String.Format("Unsupported escape sequence '\\{0}'", content[k]), null, ji.GetOriginalIndex(i + 1 + k - 1));
                                    }
                                    k++;
                                }
                                else
                                {
                                    l[lidx++] = content[k++];
                                }
                            }
                            content = new String(l, 0, lidx);
                            // Starts one position earlier to take the '@' as well: the length j -
                            // (i - 2) covers i - 1 through j.
                            ji.ReplaceRange(i - 1, j - (i - 2), tmpkey);
                        }
                        else
                        {
                            ji.ReplaceRange(i, j - (i - 1), tmpkey);
                        }
                        // The node spans the quotes only, not the '@', because pStart was taken
                        // from i.
                        idxtable.Add(tmpkey, new ExpressionObject(e, pStart, pLength, content));
                        break;
                    }
                }
                if (!closed)
                {
                    throw new ExpressionContextException(e, "Missing closing of string", null, ji.GetOriginalIndex(i));
                }
            }
        }
    }
}
