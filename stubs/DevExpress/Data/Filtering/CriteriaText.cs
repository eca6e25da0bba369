// Stand-in for DevExpress (DevExpress.Data.Filtering): the text form of criteria - the writer behind
// CriteriaOperator.ToString and the parser behind CriteriaOperator.Parse.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using DevExpress.Data.Filtering.Exceptions;

namespace DevExpress.Data.Filtering
{
    internal sealed class CriteriaToStringVisitor : IClientCriteriaVisitor<string>
    {
        // Higher binds tighter.
        const int PrecOr = 1, PrecAnd = 2, PrecNot = 3, PrecCompare = 4, PrecBitwise = 5, PrecAdd = 6, PrecMul = 7, PrecUnary = 8, PrecPrimary = 9;

        int precedence;

        public static string Format(CriteriaOperator criteria) => new CriteriaToStringVisitor().Write(criteria, 0);

        string Write(CriteriaOperator op, int parentPrecedence)
        {
            if (ReferenceEquals(op, null))
                return string.Empty;
            precedence = PrecPrimary;
            var text = op.Accept(this);
            return precedence < parentPrecedence ? "(" + text + ")" : text;
        }

        string Finish(string text, int prec)
        {
            precedence = prec;
            return text;
        }

        static int Precedence(BinaryOperatorType type)
        {
            switch (type)
            {
                case BinaryOperatorType.BitwiseAnd:
                case BinaryOperatorType.BitwiseOr:
                case BinaryOperatorType.BitwiseXor: return PrecBitwise;
                case BinaryOperatorType.Plus:
                case BinaryOperatorType.Minus: return PrecAdd;
                case BinaryOperatorType.Multiply:
                case BinaryOperatorType.Divide:
                case BinaryOperatorType.Modulo: return PrecMul;
                default: return PrecCompare;
            }
        }

        internal static string OperatorText(BinaryOperatorType type)
        {
            switch (type)
            {
                case BinaryOperatorType.Equal: return "=";
                case BinaryOperatorType.NotEqual: return "<>";
                case BinaryOperatorType.Greater: return ">";
                case BinaryOperatorType.Less: return "<";
                case BinaryOperatorType.LessOrEqual: return "<=";
                case BinaryOperatorType.GreaterOrEqual: return ">=";
                case BinaryOperatorType.Like: return "Like";
                case BinaryOperatorType.BitwiseAnd: return "&";
                case BinaryOperatorType.BitwiseOr: return "|";
                case BinaryOperatorType.BitwiseXor: return "^";
                case BinaryOperatorType.Divide: return "/";
                case BinaryOperatorType.Modulo: return "%";
                case BinaryOperatorType.Multiply: return "*";
                case BinaryOperatorType.Plus: return "+";
                default: return "-";
            }
        }

        public string Visit(BinaryOperator theOperator)
        {
            int prec = Precedence(theOperator.OperatorType);
            var left = Write(theOperator.LeftOperand, prec);
            var right = Write(theOperator.RightOperand, prec + 1);
            return Finish(left + " " + OperatorText(theOperator.OperatorType) + " " + right, prec);
        }

        public string Visit(UnaryOperator theOperator)
        {
            switch (theOperator.OperatorType)
            {
                case UnaryOperatorType.IsNull: return Finish(Write(theOperator.Operand, PrecCompare + 1) + " Is Null", PrecCompare);
                case UnaryOperatorType.Not: return Finish("Not " + Write(theOperator.Operand, PrecNot), PrecNot);
                case UnaryOperatorType.Minus: return Finish("-" + Write(theOperator.Operand, PrecUnary), PrecUnary);
                case UnaryOperatorType.Plus: return Finish("+" + Write(theOperator.Operand, PrecUnary), PrecUnary);
                default: return Finish("~" + Write(theOperator.Operand, PrecUnary), PrecUnary);
            }
        }

        public string Visit(GroupOperator theOperator)
        {
            var operands = theOperator.Operands.Where(o => !ReferenceEquals(o, null)).ToList();
            if (operands.Count == 0)
                return Finish(string.Empty, PrecPrimary);
            int prec = theOperator.OperatorType == GroupOperatorType.And ? PrecAnd : PrecOr;
            if (operands.Count == 1)
                return Finish(Write(operands[0], prec), prec);
            var glue = theOperator.OperatorType == GroupOperatorType.And ? " And " : " Or ";
            return Finish(string.Join(glue, operands.Select(o => Write(o, prec + 1))), prec);
        }

        public string Visit(InOperator theOperator)
            => Finish(Write(theOperator.LeftOperand, PrecCompare + 1) + " In (" + string.Join(", ", theOperator.Operands.Select(o => Write(o, 0))) + ")", PrecCompare);

        public string Visit(BetweenOperator theOperator)
            => Finish(Write(theOperator.TestExpression, PrecCompare + 1) + " Between(" + Write(theOperator.BeginExpression, 0) + ", " + Write(theOperator.EndExpression, 0) + ")", PrecCompare);

        public string Visit(OperandValue theOperand)
        {
            if (theOperand is OperandParameter parameter)
                return Finish("?" + parameter.ParameterName, PrecPrimary);
            return Finish(FormatValue(theOperand.Value), PrecPrimary);
        }

        public string Visit(FunctionOperator theOperator)
        {
            var operands = theOperator.Operands.ToList();
            string name;
            if ((theOperator.OperatorType == FunctionOperatorType.Custom || theOperator.OperatorType == FunctionOperatorType.CustomNonDeterministic)
                && operands.Count > 0 && operands[0] is OperandValue nameValue && nameValue.Value is string customName)
            {
                name = customName;
                operands.RemoveAt(0);
            }
            else
                name = theOperator.OperatorType.ToString();
            return Finish(name + "(" + string.Join(", ", operands.Select(o => Write(o, 0))) + ")", PrecPrimary);
        }

        public string Visit(OperandProperty theOperand) => Finish("[" + (theOperand.PropertyName ?? string.Empty).Replace("]", "\\]") + "]", PrecPrimary);

        public string Visit(AggregateOperand theOperand)
        {
            var sb = new StringBuilder();
            if (!theOperand.IsTopLevel)
                sb.Append(Write(theOperand.CollectionProperty, PrecPrimary));
            if (!ReferenceEquals(theOperand.Condition, null))
                sb.Append("[").Append(Write(theOperand.Condition, 0)).Append("]");
            else if (!theOperand.IsTopLevel && theOperand.AggregateType == Aggregate.Exists)
                sb.Append("[]");
            if (theOperand.AggregateType != Aggregate.Exists || theOperand.IsTopLevel)
            {
                if (sb.Length > 0)
                    sb.Append(".");
                if (theOperand.AggregateType == Aggregate.Custom)
                    sb.Append(theOperand.CustomAggregateName).Append("(").Append(string.Join(", ", theOperand.CustomAggregateOperands.Select(o => Write(o, 0)))).Append(")");
                else
                    sb.Append(theOperand.AggregateType).Append("(").Append(Write(theOperand.AggregatedExpression, 0)).Append(")");
            }
            return Finish(sb.ToString(), PrecPrimary);
        }

        internal static string FormatValue(object value)
        {
            switch (value)
            {
                case null: return "?";
                case string s: return "'" + s.Replace("'", "''") + "'";
                case char c: return "'" + (c == '\'' ? "''" : c.ToString()) + "'c";
                case bool b: return b ? "True" : "False";
                case DateTime d:
                    if (d.TimeOfDay == TimeSpan.Zero)
                        return "#" + d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "#";
                    return "#" + d.ToString(d.Millisecond == 0 ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture) + "#";
                case TimeSpan t: return "#" + t.ToString("c", CultureInfo.InvariantCulture) + "#";
                case Guid g: return "{" + g + "}";
                case decimal m: return m.ToString(CultureInfo.InvariantCulture) + "m";
                case double db: return db.ToString("R", CultureInfo.InvariantCulture) + (Math.Floor(db) == db && !double.IsInfinity(db) ? ".0" : string.Empty);
                case float f: return f.ToString("R", CultureInfo.InvariantCulture) + "f";
                case long l: return l.ToString(CultureInfo.InvariantCulture) + "L";
                case ulong ul: return ul.ToString(CultureInfo.InvariantCulture) + "uL";
                case uint ui: return ui.ToString(CultureInfo.InvariantCulture) + "u";
                case short sh: return sh.ToString(CultureInfo.InvariantCulture) + "s";
                case ushort us: return us.ToString(CultureInfo.InvariantCulture) + "us";
                case byte by: return by.ToString(CultureInfo.InvariantCulture) + "b";
                case sbyte sb: return sb.ToString(CultureInfo.InvariantCulture) + "sb";
                case Enum e: return "#" + e.GetType().FullName + "." + e + "#";
                case IFormattable fm: return fm.ToString(null, CultureInfo.InvariantCulture);
                default: return "'" + value.ToString().Replace("'", "''") + "'";
            }
        }
    }

    internal sealed class CriteriaParser
    {
        enum Kind { End, Identifier, Property, Value, Parameter, Symbol }

        struct Token
        {
            public Kind Kind;
            public string Text;
            public object Value;
            public int Position;
        }

        readonly string text;
        readonly object[] parameters;
        readonly List<Token> tokens = new List<Token>();
        int index;
        int parameterIndex;

        public CriteriaParser(string text, object[] parameters)
        {
            this.text = text;
            this.parameters = parameters ?? new object[0];
            Tokenize();
        }

        public CriteriaOperator ParseSingle()
        {
            var result = ParseOr();
            if (Current.Kind != Kind.End)
                throw Error("Unexpected '" + Current.Text + "'");
            return result;
        }

        public CriteriaOperator[] ParseList()
        {
            var list = new List<CriteriaOperator>();
            while (Current.Kind != Kind.End)
            {
                list.Add(ParseOr());
                if (!AcceptSymbol(";") && !AcceptSymbol(","))
                    break;
            }
            if (Current.Kind != Kind.End)
                throw Error("Unexpected '" + Current.Text + "'");
            return list.ToArray();
        }

        Token Current => tokens[index];

        CriteriaParserException Error(string message)
        {
            int pos = Current.Position;
            int line = 1 + text.Take(pos).Count(c => c == '\n');
            return new CriteriaParserException(message + " at position " + pos + " in '" + text + "'", line, pos);
        }

        bool IsKeyword(string keyword) => Current.Kind == Kind.Identifier && string.Equals(Current.Text, keyword, StringComparison.OrdinalIgnoreCase);

        bool AcceptKeyword(string keyword)
        {
            if (!IsKeyword(keyword))
                return false;
            index++;
            return true;
        }

        bool AcceptSymbol(string symbol)
        {
            if (Current.Kind != Kind.Symbol || Current.Text != symbol)
                return false;
            index++;
            return true;
        }

        void ExpectSymbol(string symbol)
        {
            if (!AcceptSymbol(symbol))
                throw Error("'" + symbol + "' expected");
        }

        CriteriaOperator ParseOr()
        {
            var left = ParseAnd();
            while (AcceptKeyword("Or") || AcceptSymbol("||"))
                left = GroupOperator.Combine(GroupOperatorType.Or, left, ParseAnd());
            return left;
        }

        CriteriaOperator ParseAnd()
        {
            var left = ParseNot();
            while (AcceptKeyword("And") || AcceptSymbol("&&"))
                left = GroupOperator.Combine(GroupOperatorType.And, left, ParseNot());
            return left;
        }

        CriteriaOperator ParseNot()
        {
            if (AcceptKeyword("Not") || AcceptSymbol("!"))
                return new UnaryOperator(UnaryOperatorType.Not, ParseNot());
            return ParseComparison();
        }

        CriteriaOperator ParseComparison()
        {
            var left = ParseBitwise();
            while (true)
            {
                if (Current.Kind == Kind.Symbol)
                {
                    BinaryOperatorType? type = null;
                    switch (Current.Text)
                    {
                        case "=": case "==": type = BinaryOperatorType.Equal; break;
                        case "<>": case "!=": type = BinaryOperatorType.NotEqual; break;
                        case ">": type = BinaryOperatorType.Greater; break;
                        case "<": type = BinaryOperatorType.Less; break;
                        case ">=": type = BinaryOperatorType.GreaterOrEqual; break;
                        case "<=": type = BinaryOperatorType.LessOrEqual; break;
                    }
                    if (type == null)
                        return left;
                    index++;
                    left = new BinaryOperator(left, ParseBitwise(), type.Value);
                    continue;
                }
                if (AcceptKeyword("Like"))
                {
                    left = new BinaryOperator(left, ParseBitwise(), BinaryOperatorType.Like);
                    continue;
                }
                if (IsKeyword("Is"))
                {
                    index++;
                    bool not = AcceptKeyword("Not");
                    if (!AcceptKeyword("Null"))
                        throw Error("'Null' expected");
                    left = new UnaryOperator(UnaryOperatorType.IsNull, left);
                    if (not)
                        left = new UnaryOperator(UnaryOperatorType.Not, left);
                    continue;
                }
                if (IsKeyword("Not") && index + 1 < tokens.Count && tokens[index + 1].Kind == Kind.Identifier
                    && (string.Equals(tokens[index + 1].Text, "In", StringComparison.OrdinalIgnoreCase) || string.Equals(tokens[index + 1].Text, "Between", StringComparison.OrdinalIgnoreCase)))
                {
                    index++;
                    left = new UnaryOperator(UnaryOperatorType.Not, ParseInOrBetween(left));
                    continue;
                }
                if (IsKeyword("In") || IsKeyword("Between"))
                {
                    left = ParseInOrBetween(left);
                    continue;
                }
                return left;
            }
        }

        CriteriaOperator ParseInOrBetween(CriteriaOperator left)
        {
            if (AcceptKeyword("In"))
            {
                ExpectSymbol("(");
                var operands = new List<CriteriaOperator>();
                if (!AcceptSymbol(")"))
                {
                    do operands.Add(ParseOr()); while (AcceptSymbol(","));
                    ExpectSymbol(")");
                }
                return new InOperator(left, operands);
            }
            AcceptKeyword("Between");
            ExpectSymbol("(");
            var begin = ParseOr();
            ExpectSymbol(",");
            var end = ParseOr();
            ExpectSymbol(")");
            return new BetweenOperator(left, begin, end);
        }

        CriteriaOperator ParseBitwise()
        {
            var left = ParseAdditive();
            while (true)
            {
                if (AcceptSymbol("&")) left = new BinaryOperator(left, ParseAdditive(), BinaryOperatorType.BitwiseAnd);
                else if (AcceptSymbol("|")) left = new BinaryOperator(left, ParseAdditive(), BinaryOperatorType.BitwiseOr);
                else if (AcceptSymbol("^")) left = new BinaryOperator(left, ParseAdditive(), BinaryOperatorType.BitwiseXor);
                else return left;
            }
        }

        CriteriaOperator ParseAdditive()
        {
            var left = ParseMultiplicative();
            while (true)
            {
                if (AcceptSymbol("+")) left = new BinaryOperator(left, ParseMultiplicative(), BinaryOperatorType.Plus);
                else if (AcceptSymbol("-")) left = new BinaryOperator(left, ParseMultiplicative(), BinaryOperatorType.Minus);
                else return left;
            }
        }

        CriteriaOperator ParseMultiplicative()
        {
            var left = ParseUnary();
            while (true)
            {
                if (AcceptSymbol("*")) left = new BinaryOperator(left, ParseUnary(), BinaryOperatorType.Multiply);
                else if (AcceptSymbol("/")) left = new BinaryOperator(left, ParseUnary(), BinaryOperatorType.Divide);
                else if (AcceptSymbol("%")) left = new BinaryOperator(left, ParseUnary(), BinaryOperatorType.Modulo);
                else return left;
            }
        }

        CriteriaOperator ParseUnary()
        {
            if (AcceptSymbol("-"))
            {
                var operand = ParseUnary();
                if (operand is OperandValue value && !(operand is OperandParameter) && value.Value != null && IsNumber(value.Value))
                    return new OperandValue(Negate(value.Value));
                return new UnaryOperator(UnaryOperatorType.Minus, operand);
            }
            if (AcceptSymbol("+"))
                return new UnaryOperator(UnaryOperatorType.Plus, ParseUnary());
            if (AcceptSymbol("~"))
                return new UnaryOperator(UnaryOperatorType.BitwiseNot, ParseUnary());
            return ParsePrimary();
        }

        static bool IsNumber(object value) => value is int || value is long || value is double || value is decimal || value is float || value is short;

        static object Negate(object value)
        {
            switch (value)
            {
                case int i: return -i;
                case long l: return -l;
                case double d: return -d;
                case decimal m: return -m;
                case float f: return -f;
                default: return (short)-(short)value;
            }
        }

        CriteriaOperator ParsePrimary()
        {
            var token = Current;
            switch (token.Kind)
            {
                case Kind.Value:
                    index++;
                    return new OperandValue(token.Value);
                case Kind.Parameter:
                    index++;
                    if (string.IsNullOrEmpty(token.Text))
                    {
                        if (parameterIndex < parameters.Length)
                            return CriteriaOperator.FromValue(parameters[parameterIndex++]);
                        return new OperandValue(null);
                    }
                    return new OperandParameter(token.Text);
                case Kind.Property:
                    index++;
                    return ParsePropertyTail(new OperandProperty(token.Text));
                case Kind.Symbol when token.Text == "(":
                    index++;
                    var inner = ParseOr();
                    ExpectSymbol(")");
                    return inner;
                case Kind.Identifier:
                    index++;
                    if (string.Equals(token.Text, "True", StringComparison.OrdinalIgnoreCase))
                        return new OperandValue(true);
                    if (string.Equals(token.Text, "False", StringComparison.OrdinalIgnoreCase))
                        return new OperandValue(false);
                    if (string.Equals(token.Text, "Null", StringComparison.OrdinalIgnoreCase))
                        return new OperandValue(null);
                    if (AcceptSymbol("("))
                    {
                        var operands = new List<CriteriaOperator>();
                        if (!AcceptSymbol(")"))
                        {
                            do operands.Add(ParseOr()); while (AcceptSymbol(","));
                            ExpectSymbol(")");
                        }
                        return MakeFunction(token.Text, operands);
                    }
                    // A bare name is a property.
                    return ParsePropertyTail(new OperandProperty(token.Text));
            }
            throw Error(token.Kind == Kind.End ? "Unexpected end of criteria" : "Unexpected '" + token.Text + "'");
        }

        CriteriaOperator ParsePropertyTail(OperandProperty property)
        {
            if (Current.Kind == Kind.Symbol && Current.Text == "[")
            {
                index++;
                CriteriaOperator condition = null;
                if (!AcceptSymbol("]"))
                {
                    condition = ParseOr();
                    ExpectSymbol("]");
                }
                if (AcceptSymbol("."))
                    return ParseAggregate(property, condition);
                return new AggregateOperand(property, null, Aggregate.Exists, condition);
            }
            if (Current.Kind == Kind.Symbol && Current.Text == "." && index + 1 < tokens.Count && tokens[index + 1].Kind == Kind.Identifier
                && Enum.TryParse<Aggregate>(tokens[index + 1].Text, true, out _))
            {
                index++;
                return ParseAggregate(property, null);
            }
            return property;
        }

        CriteriaOperator ParseAggregate(OperandProperty collection, CriteriaOperator condition)
        {
            if (Current.Kind != Kind.Identifier)
                throw Error("Aggregate expected");
            var name = Current.Text;
            index++;
            var operands = new List<CriteriaOperator>();
            if (AcceptSymbol("(") && !AcceptSymbol(")"))
            {
                do operands.Add(ParseOr()); while (AcceptSymbol(","));
                ExpectSymbol(")");
            }
            if (Enum.TryParse<Aggregate>(name, true, out var aggregate) && aggregate != Aggregate.Custom)
                return new AggregateOperand(collection, operands.FirstOrDefault(), aggregate, condition);
            return new AggregateOperand(collection, name, condition, operands);
        }

        static CriteriaOperator MakeFunction(string name, List<CriteriaOperator> operands)
        {
            if (Enum.TryParse<FunctionOperatorType>(name, true, out var type) && type != FunctionOperatorType.Custom && type != FunctionOperatorType.CustomNonDeterministic && type != FunctionOperatorType.None
                && CriteriaOperator.GetCustomFunction(name) == null)
                return new FunctionOperator(type, operands);
            return new FunctionOperator(name, operands);
        }

        void Tokenize()
        {
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }
                int start = i;
                if (c == '[' && IsPropertyStart(i))
                {
                    var sb = new StringBuilder();
                    i++;
                    while (i < text.Length && text[i] != ']')
                    {
                        if (text[i] == '\\' && i + 1 < text.Length)
                            i++;
                        sb.Append(text[i++]);
                    }
                    if (i >= text.Length)
                        throw new CriteriaParserException("Unterminated property name in '" + text + "'");
                    i++;
                    Add(Kind.Property, sb.ToString(), null, start);
                    continue;
                }
                if (c == '\'')
                {
                    var sb = new StringBuilder();
                    i++;
                    while (true)
                    {
                        if (i >= text.Length)
                            throw new CriteriaParserException("Unterminated string in '" + text + "'");
                        if (text[i] == '\'')
                        {
                            if (i + 1 < text.Length && text[i + 1] == '\'')
                            {
                                sb.Append('\'');
                                i += 2;
                                continue;
                            }
                            i++;
                            break;
                        }
                        sb.Append(text[i++]);
                    }
                    if (i < text.Length && text[i] == 'c' && sb.Length == 1 && (i + 1 >= text.Length || !char.IsLetterOrDigit(text[i + 1])))
                    {
                        i++;
                        Add(Kind.Value, sb.ToString(), sb[0], start);
                    }
                    else
                        Add(Kind.Value, sb.ToString(), sb.ToString(), start);
                    continue;
                }
                if (c == '#')
                {
                    int end = text.IndexOf('#', i + 1);
                    if (end < 0)
                        throw new CriteriaParserException("Unterminated date in '" + text + "'");
                    var body = text.Substring(i + 1, end - i - 1);
                    i = end + 1;
                    Add(Kind.Value, body, ParseHashValue(body), start);
                    continue;
                }
                if (c == '{')
                {
                    int end = text.IndexOf('}', i + 1);
                    if (end > 0 && Guid.TryParse(text.Substring(i + 1, end - i - 1), out var guid))
                    {
                        i = end + 1;
                        Add(Kind.Value, guid.ToString(), guid, start);
                        continue;
                    }
                }
                if (c == '?')
                {
                    i++;
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_'))
                        i++;
                    Add(Kind.Parameter, text.Substring(start + 1, i - start - 1), null, start);
                    continue;
                }
                if (char.IsDigit(c) || (c == '.' && i + 1 < text.Length && char.IsDigit(text[i + 1])))
                {
                    i = ReadNumber(i, out var number);
                    Add(Kind.Value, text.Substring(start, i - start), number, start);
                    continue;
                }
                if (char.IsLetter(c) || c == '_' || c == '^')
                {
                    i++;
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_'))
                        i++;
                    Add(Kind.Identifier, text.Substring(start, i - start), null, start);
                    continue;
                }
                string two = i + 1 < text.Length ? text.Substring(i, 2) : null;
                if (two == "<>" || two == "!=" || two == ">=" || two == "<=" || two == "==" || two == "&&" || two == "||")
                {
                    Add(Kind.Symbol, two, null, start);
                    i += 2;
                    continue;
                }
                if ("=<>!+-*/%&|^~(),[].;".IndexOf(c) >= 0)
                {
                    Add(Kind.Symbol, c.ToString(), null, start);
                    i++;
                    continue;
                }
                throw new CriteriaParserException("Unexpected character '" + c + "' in '" + text + "'");
            }
            Add(Kind.End, string.Empty, null, text.Length);
        }

        // '[' opens a property name unless it follows a property (then it opens a collection condition).
        bool IsPropertyStart(int position)
        {
            if (tokens.Count == 0)
                return true;
            var last = tokens[tokens.Count - 1];
            return !(last.Kind == Kind.Property || (last.Kind == Kind.Identifier && !IsOperatorWord(last.Text)) || (last.Kind == Kind.Symbol && last.Text == ")"));
        }

        static bool IsOperatorWord(string word)
        {
            switch (word.ToLowerInvariant())
            {
                case "and": case "or": case "not": case "is": case "in": case "between": case "like": return true;
                default: return false;
            }
        }

        int ReadNumber(int i, out object number)
        {
            int start = i;
            bool isReal = false;
            while (i < text.Length && char.IsDigit(text[i])) i++;
            if (i < text.Length && text[i] == '.' && i + 1 < text.Length && char.IsDigit(text[i + 1]))
            {
                isReal = true;
                i++;
                while (i < text.Length && char.IsDigit(text[i])) i++;
            }
            if (i < text.Length && (text[i] == 'e' || text[i] == 'E') && i + 1 < text.Length && (char.IsDigit(text[i + 1]) || text[i + 1] == '-' || text[i + 1] == '+'))
            {
                isReal = true;
                i += 2;
                while (i < text.Length && char.IsDigit(text[i])) i++;
            }
            var digits = text.Substring(start, i - start);
            int suffixStart = i;
            while (i < text.Length && char.IsLetter(text[i])) i++;
            var suffix = text.Substring(suffixStart, i - suffixStart).ToLowerInvariant();
            var inv = CultureInfo.InvariantCulture;
            switch (suffix)
            {
                case "m": number = decimal.Parse(digits, NumberStyles.Float, inv); break;
                case "f": number = float.Parse(digits, NumberStyles.Float, inv); break;
                case "d": number = double.Parse(digits, NumberStyles.Float, inv); break;
                case "l": number = long.Parse(digits, inv); break;
                case "ul": number = ulong.Parse(digits, inv); break;
                case "u": number = uint.Parse(digits, inv); break;
                case "s": number = short.Parse(digits, inv); break;
                case "us": number = ushort.Parse(digits, inv); break;
                case "b": number = byte.Parse(digits, inv); break;
                case "sb": number = sbyte.Parse(digits, inv); break;
                case "":
                    if (isReal)
                        number = double.Parse(digits, NumberStyles.Float, inv);
                    else if (int.TryParse(digits, NumberStyles.Integer, inv, out var n))
                        number = n;
                    else if (long.TryParse(digits, NumberStyles.Integer, inv, out var ln))
                        number = ln;
                    else
                        number = decimal.Parse(digits, inv);
                    break;
                default:
                    throw new CriteriaParserException("Unknown number suffix '" + suffix + "' in '" + text + "'");
            }
            return i;
        }

        static object ParseHashValue(string body)
        {
            var inv = CultureInfo.InvariantCulture;
            if (DateTime.TryParseExact(body, new[] { "yyyy-MM-dd", "yyyy-MM-dd HH:mm", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.FFFFFFF" }, inv, DateTimeStyles.None, out var date))
                return date;
            if (TimeSpan.TryParse(body, inv, out var time))
                return time;
            if (DateTime.TryParse(body, inv, DateTimeStyles.None, out date))
                return date;
            throw new CriteriaParserException("Invalid date or time '#" + body + "#'");
        }

        void Add(Kind kind, string tokenText, object value, int position)
        {
            tokens.Add(new Token { Kind = kind, Text = tokenText, Value = value, Position = position });
        }
    }
}

namespace DevExpress.Data.Filtering.Exceptions
{
    public class CriteriaParserException : Exception
    {
        public CriteriaParserException(string message) : base(message) { }
        public CriteriaParserException(string message, int line, int column) : base(message) { Line = line; Column = column; }

        public int Line { get; }
        public int Column { get; }
    }
}
