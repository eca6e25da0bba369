/*
 * Turns a user's search text into a tree of expression nodes (Var word lists, Metadata
 * comparisons, Not, And, Or) and can print that tree back as query text. Parsing works by repeated
 * substitution: quoted phrases, then key:value comparisons, then parenthesized groups are cut out
 * of the input string and replaced by placeholders of the form §EXPRn. The nodes behind those
 * placeholders live in a parts dictionary that every recursive call shares. What remains is split
 * at the first '|', else at the first '&' or space, and each side is parsed recursively or looked
 * up in parts. The public Parse then rewrites negations by De Morgan's rules and rejects a result
 * that is negated as a whole, while rule violations throw SearchException with a negative code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace MelnoTec.DMS
{
    #region Expressions

    /// <summary>Base class for all search parts.</summary>
    internal abstract class SearchExpression
    {
        /// <summary>Defines the metadata comparison operator.</summary>
        public enum Operator
        {
            /// <summary>Equals</summary>
            EQU,
            /// <summary>Less than</summary>
            LSS,
            /// <summary>Less than or equal to</summary>
            LEQ,
            /// <summary>Greater than</summary>
            GTR,
            /// <summary>Greater than or equal to</summary>
            GEQ,
            /// <summary>Not Equals</summary>
            NOT
        };

        /// <summary>A metadata comparison.</summary>
        public class Metadata : SearchExpression
        {
            /// <summary>The metadata key.</summary>
            private string m_key;

            /// <summary>Gets/Sets the metadata key.</summary>
            public string Key
            {
                get { return m_key; }
                set { m_key = value; }
            }

            /// <summary>
            /// Display name of the metadata field as resolved through the names table;
            /// ToString(true) prints it in place of Key.
            /// </summary>
            private string m_keyName;

            public string KeyName
            {
                get { return m_keyName; }
                set { m_keyName = value; }
            }

            /// <summary>The comparison operator.</summary>
            private Operator m_op;

            /// <summary>Gets/Sets the comparison operator.</summary>
            public Operator Op
            {
                get { return m_op; }
                set { m_op = value; }
            }

            /// <summary>The value to compare to.</summary>
            private SearchExpression m_value;

            /// <summary>Gets/Sets the value.</summary>
            public SearchExpression Value
            {
                get { return m_value; }
                set { m_value = value; }
            }

            /// <summary>Constructor.</summary>
            public Metadata()
            {
                // A fresh comparison has no key or value and tests for equality; Process fills all
                // fields directly.
                m_key = null;
                m_op = Operator.EQU;
                m_value = null;
            }

            /// <summary>
            /// Resolves a typed field reference into its key and display name using names, which
            /// maps keys to display names. With no table, both outputs stay equal to input. A
            /// GUID-shaped input must itself be a key of the table and takes its display name from
            /// it. Any other input is treated as a display name and matched against the table's
            /// values. An unresolvable reference throws -213 with the input.
            /// </summary>
            public static void GetGUIDAndName(string input,
                Dictionary<string, string> names,
                out string key, out string name)
            {
                name = input;
                key = input;

                if (names != null)
                {
                    bool isGUID;
                    try
                    {
                        Guid guid;
                        isGUID = Guid.TryParse(input, out guid);
                    }
                    catch (Exception)
                    {
                        isGUID = false;
                    }

                    if (isGUID)
                    {
                        key = input;
                        try
                        {
                            // Lookup by key: a GUID missing from the table makes the indexer
                            // throw, and that is turned into -213.
                            name = names[key];
                        }
                        catch (Exception)
                        {
                            throw new SearchException(-213, input);
                        }
                    }
                    else
                    {
                        name = input;
                        key = input;

                        bool found = false;
                        // Case-insensitive scan of display names, where the first matching entry
                        // supplies the key. For example, input "Title" matches a value "title" and
                        // yields that entry's key, while name keeps the typed text.
                        foreach (var part in names)
                        {
                            if (part.Value.ToLower() == name.ToLower())
                            {
                                key = part.Key;
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                        {
                            throw new SearchException(-213, input);
                        }
                    }
                }
            }

            /// <summary>Processes the given input and extracts all metadata related searches.</summary>
            /// <param name="input">The user expression.</param>
            /// <param name="parts">The list of all other search expressions (for replacements).</param>
            /// <param name="names">Metadata names.</param>
            /// <returns>True on success (metadata was found), false on failure.</returns>
            public static bool Process(ref string input, ref Dictionary<string, SearchExpression> parts, Dictionary<string, string> names)
            {
                // Handles only the first ':' in input per call. Parse calls it in a loop until it
                // returns false, and each successful call removes that colon by replacing the
                // whole key:value token with a placeholder.
                int i = input.IndexOf(':');
                if (i >= 0)
                {
                    // The token runs from just after the last separator before the colon to the
                    // next separator after it. For input "x -title:<=5 y", the colon is at 8 and
                    // the last space before it is at 1, so start is 2.
                    int start = input.LastIndexOfAny(notInMetadata, i) + 1;
                    // A leading '-' is left outside the token: in the example start becomes 3 and
                    // the result reads "x -§EXPRn y", so Parse's own '-' handling negates the
                    // placeholder.
                    if (input[start] == '-') start++;
                    // With no separator after the colon, the token reaches the end of input; in
                    // the example end is the space at 12 and tmp is "title:<=5".
                    int end = input.IndexOfAny(notInMetadata, i);
                    if (end == -1) end = input.Length;
                    string tmp = input.Substring(start, end - start);
                    // i becomes the colon's offset within tmp, 5 in the example, so the key is
                    // tmp[0..5), which is "title".
                    i = i - start; // metadata operators index in tmp not in input!
                    // A colon at the start of the token has no key and throws -221.
                    if (i == 0)
                    {
                        throw new SearchException(-221);
                    }
                    string key = tmp.Substring(0, i).Trim();
                    // A key that is a placeholder must come from a quoted phrase (a Var), as in
                    // "annual report":x, and is replaced by the phrase's raw text; any other
                    // placeholder kind throws -201.
                    if (parts.ContainsKey(key))
                    {
                        // is the key is a variable?
                        if (parts[key] is Var)
                        {
                            key = (parts[key] as Var).Text;
                        }
                        else
                        {
                            throw new SearchException(-201);
                        }
                    }

                    // Converts the typed key into its stored key and keeps the typed or table name
                    // for display.
                    string displayName; GetGUIDAndName(key, names, out key, out displayName);

                    // Everything after the colon without trailing blanks; an empty value throws
                    // -222.
                    string val = tmp.Substring(i + 1).TrimEnd();

                    if (string.IsNullOrEmpty(val)) throw new SearchException(-222);

                    // An optional prefix picks the operator: '<', '>', '<=', '>=', or '-' for
                    // not-equal, with '=' as the default. In the example, "<=5" yields "<=" and
                    // val "5".
                    string opstring = "=";

                    // is this an operator stirng?
                    if (val.StartsWith("<") || val.StartsWith(">"))
                    {
                        opstring = val[0].ToString();
                        val = val.Substring(1);
                        if (val.StartsWith("="))
                        {
                            opstring += "=";
                            val = val.Substring(1);
                        }
                    }
                    else if (val.StartsWith("-"))
                    {
                        opstring = "-";
                        val = val.Substring(1);
                    }

                    // is the value a variable?
                    SearchExpression value;
                    // A value that is a placeholder must be a quoted phrase; otherwise the call
                    // throws -222.
                    if (parts.ContainsKey(val))
                    {
                        SearchExpression expr = parts[val];
                        if (!(expr is Var))
                        {
                            throw new SearchException(-222);
                        }

                        value = expr;
                    }
                    else
                    {
                        // A plain value may not hold another colon (-203). It becomes a Var in
                        // free word-search mode, so a trailing '$' asks for a whole word and any
                        // other word gets '*' appended.
                        if (val.IndexOf(':') < 0)
                        {
                            // case insensitive value search by default
                            value = Var.Process(val, ref parts, null);
                        }
                        else
                        {
                            throw new SearchException(-203);
                        }
                    }

                    if (value == null || string.IsNullOrEmpty(key)) return false;

                    SearchExpression s = new Metadata();
                    (s as Metadata).m_key = key;
                    (s as Metadata).m_keyName = displayName;
                    (s as Metadata).m_value = value;
                    (s as Metadata).m_op = OperatorFromString(opstring);
                    SearchExpression n;
                    // Not-equal is stored as an equality wrapped in Not, so that FixNegations
                    // treats it like any other negation.
                    if ((s as Metadata).m_op == Operator.NOT)
                    {
                        (s as Metadata).m_op = Operator.EQU;
                        n = new Not(s);
                    }
                    else
                        n = s;

                    // store expression
                    string name = string.Format("§EXPR{0}", parts.Count);
                    // The placeholder is numbered by parts.Count before insertion, which keeps
                    // names distinct as parts only grows; it replaces exactly the token span
                    // beginning at start.
                    input = input.Remove(start, tmp.Length);

                    input = input.Insert(start, name);

                    parts.Add(name, n);

                    return true;
                }
                return false;
            }

            /// <summary>Performs the to string conversion.</summary>
            /// <returns>The resulting string.</returns>
            public override string ToString(bool visible)
            {
                // Prints key, ':', operator and value; the key is quoted when it contains a space,
                // and equality prints no operator sign. For example, Key "title", op GEQ and a
                // value Var with key "5*" give title:>="5". visible selects the display name over
                // the stored key.
                if (visible)
                    return string.Format("{3}{0}{3}:{1}{2}",
                        KeyName, OperatorToDisplayString(m_op), m_value.ToString(), KeyName.Contains(" ") ? "\"" : "");

                return string.Format("{3}{0}{3}:{1}{2}",
                    Key, OperatorToDisplayString(m_op), m_value.ToString(), Key.Contains(" ") ? "\"" : ""); ;
            }

            /// <summary>See <see cref="SearchExpression.MakeCopy()"/></summary>
            public override SearchExpression MakeCopy()
            {
                // The value subtree is copied through its own MakeCopy, and Tag is not carried
                // over.
                return new Metadata() { m_key = m_key, m_keyName = m_keyName, m_op = m_op, m_value = m_value?.MakeCopy() };
            }

            /// <summary>Characters that are not allowed inside metadata expressions.</summary>
            private static char[] notInMetadata = new char[] { ' ', '&', '|', '*', '(', ')' };
        };

        /// <summary>
        /// Characters that may sit directly before or after a quoted phrase. QuotionMarkParser
        /// rejects any other neighbour, e.g. ab"c" fails with -208 on 'b'.
        /// </summary>
        private static List<char> AllowedCharactesArroundQuotionMark = new List<char>() { ' ', ':', '&', '|', '(', ')', '-', '<', '>', '=', '$' };

        /// <summary>
        /// Signature shared by QuotionMarkParser and GroupParser for FindReplaceGroups. before and
        /// after are the characters around the delimiters (null at the string edges), and input is
        /// the text between them. name receives the placeholder key, replacementText the text
        /// inserted in its place, and length the number of characters removed from the opening
        /// delimiter on.
        /// </summary>
        private delegate SearchExpression GroupParseHelper(char? before, char? after, string input,
            ref Dictionary<string, SearchExpression> parts,
            Dictionary<string, string> names, out string name, out string replacementText, out int length);

        /// <summary>
        /// Turns a quoted phrase into a Var. A '$' right after the closing quote requests
        /// whole-word search and is swallowed by adding 1 to length, so "a b"$ removes 3 + 2 + 1 =
        /// 6 characters. A ':' after the quote marks the phrase as a field name, which skips the
        /// forbidden-character check in ProcessWord.
        /// </summary>
        public static SearchExpression QuotionMarkParser(char? before, char? after, string input,
            ref Dictionary<string, SearchExpression> parts,
            Dictionary<string, string> names, out string name, out string replacementText, out int length)
        {
            length = input.Length + 2; // +quotionmarks
            if (before.HasValue && !AllowedCharactesArroundQuotionMark.Contains(before.Value))
                throw new SearchException(-208, before.Value.ToString());
            if (after.HasValue && !AllowedCharactesArroundQuotionMark.Contains(after.Value))
                throw new SearchException(-209, after.Value.ToString());
            bool wordSearch = after.HasValue && after.Value == '$';
            // A non-null word-search flag means '*' or '$' inside the quotes throws -207, and
            // unless whole-word search was asked for, every word gets '*' appended.
            var expr = SearchExpression.Var.Process(input, ref parts, wordSearch, true, (after == ':'));
            name = string.Format("§EXPR{0}", parts.Count);
            // The bare placeholder gets no surrounding spaces, so a following ':' stays attached
            // and Metadata.Process can read it as a key.
            replacementText = name;
            if (wordSearch)
                length = length + 1;
            return expr;
        }

        /// <summary>
        /// Parses the text between parentheses recursively into one node.
        /// </summary>
        public static SearchExpression GroupParser(char? before, char? after, string input,
            ref Dictionary<string, SearchExpression> parts,
            Dictionary<string, string> names, out string name, out string replacementText, out int length)
        {
            length = input.Length + 2; // +parathesis
            SearchExpression expr = Parse(input, ref parts, names);
            // The name is taken after the recursive Parse, which may already have added its own
            // placeholders to parts, so it doesn't collide with them.
            string lastpartName = string.Format("§EXPR{0}", parts.Count);
            name = lastpartName;
            replacementText = "";
            // The placeholder is padded with spaces so that it splits as a separate term: a(b|c)
            // becomes "a §EXPRn ". After '-', no leading space is added, so the negation stays
            // attached as "-§EXPRn ".
            if (before != '-')
                replacementText = " ";
            replacementText += name + " ";
            return expr;
        }

        /// <summary>
        /// Repeatedly finds the first start delimiter, locates its matching end, hands the enclosed
        /// text to parser and splices the returned replacement text into input. The loop ends when
        /// no start delimiter remains. Because input is rewritten before each search, groups are
        /// handled left to right, and groups nested inside one are handled by the parser's own
        /// recursive Parse.
        /// </summary>
        private static void FindReplaceGroups(ref string input, char start, char end,
            ref Dictionary<string, SearchExpression> parts,
            GroupParseHelper parser,
            Dictionary<string, string> names,
            int errorOpenMissing, int errorCloseMissing)
        {
            int startIndex;
            bool foundInput;
            do
            {
                // check for parenthesis in input
                startIndex = input.IndexOf(start);
                if (startIndex < 0) // no parenthesis found -> done
                {
                    // An end delimiter with no start delimiter left throws errorOpenMissing.
                    if (input.IndexOf(end) >= 0)
                        throw new SearchException(errorOpenMissing, start.ToString());// no start but closing was found -> error
                    break;
                }

                // find parenthesis contents...
                foundInput = false;
                // Depth counter for nested groups: each further start raises it and each end first
                // lowers it. So in "(a(b)c)" the first ')' closes the inner group and the second
                // one is the match.
                int subexprLevel = 0;
                for (int i = startIndex + 1; i < input.Length; ++i)
                {
                    // For quotes, start and end are the same character, so this test wins and the
                    // first following quote closes the phrase.
                    if (input[i] == end)
                    {
                        // either sub expr is done or this currently handled one...
                        if (subexprLevel > 0)
                        {
                            --subexprLevel;
                            continue;
                        }

                        foundInput = true;

                        string key = input.Substring(startIndex + 1, i - (startIndex + 1));
                        char? before = null;
                        char? after = null;
                        // The neighbouring characters stay null at the string edges.
                        if (startIndex > 0) before = input[startIndex - 1];
                        if (i < input.Length - 1) after = input[i + 1];
                        int length;
                        string sepName, replacementText;
                        SearchExpression expr = parser(before, after, key, ref parts, names, out sepName, out replacementText, out length);
                        if (expr != null)
                        {
                            // replacement
                            input = input.Remove(startIndex, length);
                            // length may exceed the delimited span, as for a quoted phrase
                            // followed by '$'.
                            input = input.Insert(startIndex, replacementText);
                            parts.Add(sepName, expr);
                        }
                        else
                        {
                            // A null node, e.g. from empty parentheses "()", means the group is
                            // just deleted.
                            input = input.Remove(startIndex, length);
                        }
                        break;
                    }
                    else if (input[i] == start)
                    {
                        ++subexprLevel;
                    }
                }

                // if end not found create an error...
                if (foundInput == false)
                {
                    // An opening delimiter with no matching end throws errorCloseMissing.
                    throw new SearchException(errorCloseMissing, end.ToString());
                }
            }
            while (foundInput);
        }

        /// <summary>
        /// Operator in query syntax, with '=' for equality; an unlisted value gives an empty
        /// string.
        /// </summary>
        public static string OperatorToString(Operator op)
        {
            switch (op)
            {
                case Operator.LSS: return "<";
                case Operator.LEQ: return "<=";
                case Operator.GTR: return ">";
                case Operator.GEQ: return ">=";
                case Operator.NOT: return "-";
                case Operator.EQU: return "=";
                default: return "";
            }
        }

        /// <summary>
        /// Same as OperatorToString, except that equality prints nothing, since key:value already
        /// means equal.
        /// </summary>
        public static string OperatorToDisplayString(Operator op)
        {
            switch (op)
            {
                case Operator.LSS: return "<";
                case Operator.LEQ: return "<=";
                case Operator.GTR: return ">";
                case Operator.GEQ: return ">=";
                case Operator.NOT: return "-";
                case Operator.EQU:
                default:
                    return "";
            }
        }

        /// <summary>
        /// Reverse of OperatorToString; any string not listed, including "=", yields EQU.
        /// </summary>
        private static Operator OperatorFromString(string opString)
        {
            switch (opString)
            {
                case "<": return Operator.LSS;
                case "<=": return Operator.LEQ;
                case ">": return Operator.GTR;
                case ">=": return Operator.GEQ;
                case "-": return Operator.NOT;
                case "=":
                default:
                    return Operator.EQU;
            }
        }

        /// <summary>
        /// Maps each operator to its logical complement, e.g. '&lt;' to '&gt;=' and equal to
        /// not-equal.
        /// </summary>
        private static Operator GetInvertedOperator(Operator op)
        {
            switch (op)
            {
                case Operator.LSS: return Operator.GEQ;
                case Operator.LEQ: return Operator.GTR;
                case Operator.GTR: return Operator.LEQ;
                case Operator.GEQ: return Operator.LSS;
                case Operator.NOT: return Operator.EQU;
                case Operator.EQU: return Operator.NOT;
                default: return Operator.NOT;
            }
        }

        /// <summary>
        /// default tag for search expression, used by gui
        /// </summary>
        public Object Tag = null;

        #region Interface

        /// <summary>Copies the expression.</summary>
        /// <returns>A clone of this expression.</returns>
        public abstract SearchExpression MakeCopy();

        /// <summary>Converts it to a string.</summary>
        /// <returns>The string representation.</returns>        
        public abstract string ToString(bool visible);

        /// <summary>
        /// Plain ToString prints stored keys, not display names.
        /// </summary>
        public override string ToString()
        {
            return ToString(false);
        }

        /// <summary>Parses a search text into its components.</summary>
        /// <param name="input">The text that is searched.</param>
        /// <returns>Search expression object containing the translated search.</returns>
        public static SearchExpression Parse(string input, Dictionary<string, string> names = null)
        {
            // parts holds every placeholder node created during this parse. It is passed by
            // reference through all recursive calls, so placeholder numbers stay distinct.
            Dictionary<string, SearchExpression> parts = new Dictionary<string, SearchExpression>();
            // Line breaks and tabs are deleted rather than turned into spaces, so they never act
            // as AND separators.
            input = input.Replace("\r", "");
            input = input.Replace("\n", "");
            input = input.Replace("\t", "");
            SearchExpression expr = SearchExpression.Parse(input, ref parts, names); // recursive Method
            if (expr == null)
            {
                return null;
            }

            // A query that is only a negation, such as "-a", is rejected with -217.
            if (expr is Not)
            {
                throw new SearchException(-217);
            }

            // Rewriting can also produce a top-level Not, e.g. "-a -b" becomes Not(Or(a, b)),
            // which is rejected too.
            expr = FixNegations(expr);

            if (expr is Not)
            {
                throw new SearchException(-217);
            }
            return expr;
        }

        /// <summary>Walns the search tree and replaces all not (-) operators.</summary>
        /// <param name="expr">The expression to walk.</param>
        /// <returns>The walked expression.</returns>
        private static SearchExpression FixNegations(SearchExpression expr)
        {
            // Returns a rewritten tree in which negation is pushed upward. Double negations
            // cancel, an And of only negated children becomes a negated Or, and an Or with a
            // negated child becomes a negated And of complements. Nested lists of the same kind
            // are flattened on the way, and And and Or nodes are changed in place.
            if (expr is Var)
            {
                return expr;
            }
            else if (expr is Not)
            {
                // The inner tree is fixed first; if it comes back negated, the two negations
                // cancel, so -(-a) becomes a.
                SearchExpression ne = FixNegations((expr as Not).Inner);
                if (ne is Not)
                {
                    return (ne as Not).Inner;
                }
                else
                {
                    return new Not(ne);
                }
            }
            else if (expr is And)
            {
                bool alln = true;
                And ae = (expr as And);
                for (int i = 0; i < ae.Inner.Count; ++i)
                {
                    ae.Inner[i] = FixNegations(ae.Inner[i]);
                    // A nested And is merged: an empty one is dropped and i stepped back.
                    // Otherwise its first child takes slot i and the rest are appended to the end,
                    // where the loop reaches them later.
                    if (ae.Inner[i] is And)
                    {
                        And ane = (ae.Inner[i] as And);
                        if (ane.Inner.Count == 0)
                        {
                            ae.Inner.RemoveAt(i);
                            --i;
                            continue;
                        }
                        else
                        {
                            ae.Inner[i] = ane.Inner[0];
                            for (int j = 1; j < ane.Inner.Count; ++j)
                            {
                                ae.Inner.Add(ane.Inner[j]);
                            }
                        }
                    }
                    if (!(ae.Inner[i] is Not))
                    {
                        alln = false;
                    }
                }
                // Every child is negated, so -a & -b becomes -(a | b).
                if (alln)
                {
                    Or e = new Or();
                    for (int i = 0; i < ae.Inner.Count; ++i)
                    {
                        e.Inner.Add((ae.Inner[i] as Not).Inner);
                    }
                    return new Not(e);
                }
                return expr;
            }
            else if (expr is Or)
            {
                bool anyn = false;
                Or ae = (expr as Or);
                for (int i = 0; i < ae.Inner.Count; ++i)
                {
                    ae.Inner[i] = FixNegations(ae.Inner[i]);
                    // Nested Or lists are merged the same way as nested And lists above.
                    if (ae.Inner[i] is Or)
                    {
                        Or ane = (ae.Inner[i] as Or);
                        if (ane.Inner.Count == 0)
                        {
                            ae.Inner.RemoveAt(i);
                            --i;
                            continue;
                        }
                        else
                        {
                            ae.Inner[i] = ane.Inner[0];
                            for (int j = 1; j < ane.Inner.Count; ++j)
                            {
                                ae.Inner.Add(ane.Inner[j]);
                            }
                        }
                    }
                    if (ae.Inner[i] is Not)
                    {
                        anyn = true;
                    }
                }
                // At least one child is negated, so a | -b becomes -(-a & b): each child is
                // negated, and children that already were lose their Not.
                if (anyn)
                {
                    And e = new And();
                    for (int i = 0; i < ae.Inner.Count; ++i)
                    {
                        if (ae.Inner[i] is Not)
                        {
                            e.Inner.Add((ae.Inner[i] as Not).Inner);
                        }
                        else
                        {
                            e.Inner.Add(new Not(ae.Inner[i]));
                        }
                    }
                    return new Not(e);
                }
                return expr;
            }
            else
            {
                // Metadata and any other node kind are returned unchanged.
                return expr;
            }
        }

        #endregion

        /// <summary>
        /// Recursive worker that cuts quoted phrases, metadata comparisons and parenthesized groups
        /// out of input in that order, then splits on OR before AND, so '|' binds loosest. Quotes
        /// go first so that their contents, including ':' and spaces, are hidden from the later
        /// passes. Metadata also runs before parentheses, so a ':' inside a group is already
        /// replaced at this level.
        /// </summary>
        private static SearchExpression Parse(string input, ref Dictionary<string, SearchExpression> parts, Dictionary<string, string> names)
        {
            // Empty or blank input yields null, which And and Or treat as an absent side.
            input = input.Trim();
            if (string.IsNullOrEmpty(input))
            {
                return null;
            }

            // directly handle "

            FindReplaceGroups(ref input, '"', '"', ref parts, QuotionMarkParser, names, -220, -220);

            // Each call replaces one key:value token; the loop runs until none is left.
            bool hadMetadata;
            do
            {
                hadMetadata = Metadata.Process(ref input, ref parts, names);
            } while (hadMetadata);


            // search for parenthesis...
            FindReplaceGroups(ref input, '(', ')', ref parts, GroupParser, names, -210, -211 );
            

            // Or.Process splits at the first '|' and, if it finds one, consumes the whole input.
            // Otherwise it returns null and leaves input unchanged for And.Process.
            SearchExpression e = Or.Process(ref input, ref parts, names);
            if (e != null)
                return e;

            e = And.Process(ref input, ref parts, names);
            if (e != null)
                return e;

            if (string.IsNullOrEmpty(input)) // if not set, no need to continue
                return null;

            // process negations
            if (input.StartsWith("-"))
            {
                // A leading '-' negates the rest, e.g. "-§EXPR0" becomes Not of that placeholder's
                // node.
                return new Not(Parse(input.Substring(1), ref parts, names));
            }

            // if it's still a part, return that ...
            if (parts.ContainsKey(input))
            {
                // A lone placeholder, such as a query made of one quoted phrase, maps straight to
                // its node.
                return parts[input];
            }

            // all parts have been processed, what remains must be a variable
            return Var.Process(input, ref parts, null, false);
        }

        /// <summary>
        /// Negation of one inner node, printed as '-' followed by that node.
        /// </summary>
        public class Not : SearchExpression
        {
            public SearchExpression Inner;

            public Not(SearchExpression expr)
            {
                Inner = expr;
            }

            public override SearchExpression MakeCopy()
            {
                // Deep copy through the inner node's MakeCopy.
                return new Not(Inner.MakeCopy());
            }

            public override string ToString(bool visible)
            {
                if (Inner == null)
                    return "";
                return "-" + Inner.ToString(visible);
            }
        }

        /// <summary>
        /// Conjunction of any number of children, kept flat: Process merges child And lists instead
        /// of nesting them.
        /// </summary>
        public class And : SearchExpression
        {
            private List<SearchExpression> m_expr;
            public And()
            {
                m_expr = new List<SearchExpression>();
            }

            /// <summary>
            /// Splits at the first '&amp;', or at the first space if there is no '&amp;', and
            /// parses both sides recursively or takes them from parts when they are placeholders.
            /// For example, "a b &amp; c" splits into "a b" and "c", the left side becomes And(a,
            /// b), and merging gives And(a, b, c). A side that parses to null is dropped, and both
            /// null throws -55. Returns null without touching input when there is no separator.
            /// </summary>
            public static SearchExpression Process(ref string input, ref Dictionary<string, SearchExpression> parts, Dictionary<string, string> names)
            {
                int i = input.IndexOf('&');
                if (i < 0)
                {
                    i = input.IndexOf(' ');
                }
                if (i >= 0)
                {
                    string left = input.Substring(0, i).Trim();
                    string right = input.Substring(i + 1).Trim();
                    // Clearing input marks it consumed, so the caller returns this node instead of
                    // parsing the text again.
                    input = ""; // consumed

                    // LEFT PART

                    SearchExpression leftExpr;
                    if (parts.ContainsKey(left))
                    {
                        leftExpr = parts[left];
                    }
                    else
                    {
                        leftExpr = SearchExpression.Parse(left, ref parts, names);
                    }

                    // RIGHT PART

                    SearchExpression rightExpr;
                    if (parts.ContainsKey(right))
                    {
                        rightExpr = parts[right];
                    }
                    else
                    {
                        rightExpr = SearchExpression.Parse(right, ref parts, names);
                    }

                    // EXPRESSION
                    if (leftExpr == null && rightExpr == null)
                    {
                        throw new SearchException(-55, "Empty AND Clause.");
                    }
                    if (leftExpr == null)
                    {
                        return rightExpr;
                    }
                    if (rightExpr == null)
                    {
                        return leftExpr;
                    }

                    And e = new And();
                    if (leftExpr is And)
                    {
                        e.m_expr.AddRange((leftExpr as And).m_expr);
                    }
                    else
                    {
                        e.m_expr.Add(leftExpr);
                    }
                    if (rightExpr is And)
                    {
                        e.m_expr.AddRange((rightExpr as And).m_expr);
                    }
                    else
                    {
                        e.m_expr.Add(rightExpr);
                    }
                    return e;
                }
                return null;
            }

            /// <summary>
            /// Returns the live child list; FixNegations edits it in place.
            /// </summary>
            public List<SearchExpression> Inner
            {
                get
                {
                    return m_expr;
                }
            }

            /// <summary>
            /// Deep copy of every child.
            /// </summary>
            public override SearchExpression MakeCopy()
            {
                And copy = new And();
                foreach (SearchExpression expr in Inner)
                {
                    copy.Inner.Add(expr.MakeCopy());
                }
                return copy;
            }

            /// <summary>
            /// One child prints without parentheses, several print as "(a &amp; b)", and an empty
            /// list prints as "".
            /// </summary>
            public override string ToString(bool visible)
            {
                if (Inner.Count < 1) return "";
                if (Inner.Count == 1) return Inner[0].ToString(visible);

                StringBuilder andexpression = new StringBuilder("(");
                for (int i = 0; i < Inner.Count; ++i)
                {
                    if (i > 0)
                    {
                        andexpression.Append(" & ");
                    }
                    andexpression.Append(Inner[i].ToString(visible));
                }
                andexpression.Append(")");
                return andexpression.ToString();
            }
        }

        /// <summary>
        /// Disjunction, built and flattened like And but split only at '|'. Since it is tried
        /// before And.Process, it binds loosest, so "a b | c" parses to Or(And(a, b), c).
        /// </summary>
        public class Or : SearchExpression
        {
            private List<SearchExpression> m_expr;
            public Or()
            {
                m_expr = new List<SearchExpression>();
            }

            /// <summary>
            /// A chain like "a | b | c" splits at the first bar, parses "b | c" into Or(b, c)
            /// recursively and merges it into Or(a, b, c). A null side returns the other side
            /// alone, and both null throws -56.
            /// </summary>
            public static SearchExpression Process(ref string input, ref Dictionary<string, SearchExpression> parts, Dictionary<string, string> names)
            {
                int i = input.IndexOf('|');
                if (i >= 0)
                {
                    string left = input.Substring(0, i).Trim();
                    string right = input.Substring(i + 1).Trim();
                    input = ""; // consumed

                    // LEFT PART

                    SearchExpression leftExpr;
                    if (parts.ContainsKey(left))
                    {
                        leftExpr = parts[left];
                    }
                    else
                    {
                        leftExpr = SearchExpression.Parse(left, ref parts, names);
                    }

                    // RIGHT PART

                    SearchExpression rightExpr;
                    if (parts.ContainsKey(right))
                    {
                        rightExpr = parts[right];
                    }
                    else
                    {
                        rightExpr = SearchExpression.Parse(right, ref parts, names);
                    }

                    // EXPRESSION
                    if (leftExpr == null && rightExpr == null)
                    {
                        throw new SearchException(-56, "Empty OR Clause.");
                    }
                    if (leftExpr == null)
                    {
                        return rightExpr;
                    }
                    if (rightExpr == null)
                    {
                        return leftExpr;
                    }

                    Or e = new Or();
                    if (leftExpr is Or)
                    {
                        e.m_expr.AddRange((leftExpr as Or).m_expr);
                    }
                    else
                    {
                        e.m_expr.Add(leftExpr);
                    }
                    if (rightExpr is Or)
                    {
                        e.m_expr.AddRange((rightExpr as Or).m_expr);
                    }
                    else
                    {
                        e.m_expr.Add(rightExpr);
                    }
                    return e;
                }
                return null;
            }

            /// <summary>
            /// Returns the live child list; FixNegations edits it in place.
            /// </summary>
            public List<SearchExpression> Inner
            {
                get
                {
                    return m_expr;
                }
            }

            /// <summary>
            /// Deep copy of every child.
            /// </summary>
            public override SearchExpression MakeCopy()
            {
                Or copy = new Or();
                foreach (SearchExpression expr in Inner)
                {
                    copy.Inner.Add(expr.MakeCopy());
                }
                return copy;
            }

            /// <summary>
            /// Prints as "(a | b)", while one child prints bare and an empty list prints as "".
            /// </summary>
            public override string ToString(bool visible)
            {
                if (Inner.Count < 1) return "";
                if (Inner.Count == 1) return Inner[0].ToString(visible);

                StringBuilder orexpression = new StringBuilder("(");
                for (int i = 0; i < Inner.Count; ++i)
                {
                    if (i > 0)
                    {
                        orexpression.Append(" | ");
                    }
                    orexpression.Append(Inner[i].ToString(visible));
                }
                orexpression.Append(")");
                return orexpression.ToString();
            }
        }

        /// <summary>
        /// A run of search words from free text or a quoted phrase.
        /// </summary>
        public class Var : SearchExpression
        {
            /// <summary>
            /// Processed words, each ending in '*' unless it is searched as a whole word.
            /// </summary>
            private List<string> m_keys = new List<string>();

            /// <summary>
            /// Raw input text; Metadata.Process uses it as the field key when a quoted phrase
            /// precedes ':'.
            /// </summary>
            private string m_text = "";

            /// <summary>Characters that cause errors inside of user input.</summary>
            private static char[] InvalidCharacters = new char[] { '(', ')', '&', '|', '*', '?' };


            /// <summary>Constructor.</summary>
            public Var()
            {
            }

            /// <summary>
            /// Set from each processed word in turn, so it ends up with the last word's flag.
            /// </summary>
            public bool WordSearch
            {
                get;
                private set;
            }

            /// <summary>
            /// Builds a Var from input split at spaces. wordSearchTotal null lets each word choose
            /// its own mode, while true or false forces that mode on every word.
            /// </summary>
            public static SearchExpression Process(string input, ref Dictionary<string, SearchExpression> parts, bool? wordSearchTotal, bool withinQuotionMarks = false, bool isFieldName = false)
            {
                Var varExpr = new Var();
                varExpr.m_text = input;
                // Unquoted text may hold only letters (including German umlauts and ß), digits,
                // whitespace, '.' and '_', with an optional single trailing '$'; anything else
                // throws -223.
                if (!withinQuotionMarks)
                    if (!(new Regex("^[a-zA-ZäöüßÄÖÜ0-9\\s._]*\\$?$")).IsMatch(input))
                        throw new SearchException(-223);
                // Empty entries are removed, so repeated spaces make no empty words, and blank
                // input gives a Var with no keys.
                string[] keys = input.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < keys.Length; ++i)
                {
                    bool wordSearchWord;
                    varExpr.m_keys.Add(ProcessWord(keys[i], parts, wordSearchTotal, isFieldName, out wordSearchWord));
                    varExpr.WordSearch = wordSearchWord;
                }
                return varExpr;
            }

            /// <summary>
            /// Throws -205 naming the forbidden character.
            /// </summary>
            private static void CheckIfContainsInvalidCharacter(string text, char c)
            {
                if (text.IndexOf(c) >= 0)
                {
                    throw new SearchException(-205, c.ToString());
                }
            }

            /// <summary>Prepares the word for use in the search (ie parses wildcards and handles substitutions).</summary>
            /// <param name="w">The user provided word.</param>
            /// <param name="parts">The list of all other search expressions (for substitution).</param>
            /// <param name="wordSearch">Word search bool (or null).</param>
            /// <param name="isFieldName">Whether the word is a metadata field name.</param>
            /// <param name="wordSearchWord">Receives whether the word is searched as a whole word.</param>
            /// <returns>The modified word.</returns>
            private static string ProcessWord(string w,
                Dictionary<string, SearchExpression> parts,
                bool? wordSearch, bool isFieldName, out bool wordSearchWord)
            {
                // Checks the word against every placeholder. A word made of a placeholder plus one
                // trailing character is expanded to that node's text plus the character, while a
                // placeholder anywhere else in the word throws -204.
                wordSearchWord = false;
                foreach (KeyValuePair<string, SearchExpression> p in parts)
                {
                    if (w.IndexOf(p.Key) == 0 && p.Key.Length == w.Length - 1)
                    {
                        w = p.Value?.ToString() + w.Substring(p.Key.Length);
                    }
                    else if (w.IndexOf(p.Key) >= 0)
                    {
                        throw new SearchException(-204);
                    }
                }

                // Field names from quoted phrases skip the forbidden-character check.
                if (!isFieldName)
                {
                    foreach (char c in InvalidCharacters)
                    {
                        CheckIfContainsInvalidCharacter(w, c);
                    }
                }

                // A leading or trailing apostrophe throws -224.
                if (w.StartsWith("'") || w.EndsWith("'"))
                {
                    throw new SearchException(-224);
                }

                // Free mode: "report$" becomes "report" searched as a whole word, "report" becomes
                // "report*", and a word already ending in '*' is kept as it is.
                if (!wordSearch.HasValue)
                {
                    if (w.EndsWith("$"))
                    {
                        w = w.Substring(0, w.Length - 1);
                        wordSearchWord = true;
                    }
                    else if (!w.EndsWith("*"))
                    {
                        w += '*';
                        wordSearchWord = false;
                    }
                }
                else
                {
                    // Forced mode, used for quoted phrases, rejects an explicit '*' or '$' with
                    // -207 and appends '*' unless whole-word search was requested.
                    wordSearchWord = wordSearch.Value;
                    if (w.IndexOf('*') >= 0 || w.IndexOf("$") >= 0)
                    {
                        throw new SearchException(-207);
                    }
                    if (!wordSearch.Value) w += '*';
                }

                return w;
            }

            /// <summary>
            /// Copies the key list so that the copy can be changed independently; Tag is not
            /// carried over.
            /// </summary>
            public override SearchExpression MakeCopy()
            {
                return new Var() { m_keys = new List<string>(m_keys), m_text = m_text, WordSearch = WordSearch };
            }

            /// <summary>
            /// Rebuilds a quoted phrase from the keys, dropping one trailing '*' per key and
            /// skipping empty keys. For example, keys "annual*" and "report*" give "annual report",
            /// and WordSearch appends '$'. An empty key list prints as an empty string.
            /// </summary>
            public override string ToString(bool visible)
            {
                string text = "";
                if (Keys == null || Keys.Count == 0) return text;

                int realChars = 0;

                text = "\"";
                foreach (string key in Keys)
                {
                    if (!string.IsNullOrEmpty(key))
                    {
                        if (realChars != 0) text += " ";
                        if (key.EndsWith("*"))
                        {
                            text += key.Substring(0, key.Length - 1);
                        }
                        else
                        {
                            text += key;
                        }

                        ++realChars;
                    }
                }
                text += "\"";

                if (WordSearch)
                    text += "$";

                return text;
            }

            /// <summary>
            /// The live list rather than a copy, so changes through it alter this node.
            /// </summary>
            public List<string> Keys
            {
                get
                {
                    return m_keys;
                }
            }

            public string Text
            {
                get
                {
                    return m_text;
                }
            }
        }
    }

    #endregion
}
