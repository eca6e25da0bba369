// Stand-in for the ERP server (not the real server): reads the OData V4 query options the client
// sends for grid rows ($filter, $orderby, $skip, $top) and applies them to a table's records.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace ErpServer
{
    /// <summary>One record as the queries see it: its id and its field values.</summary>
    public class Row
    {
        public int Id;
        public Dictionary<string, object> Values;

        public object Get(string name)
        {
            if (name == "__Id")
                return Id;
            if (name == "__PermissionDenied")
                return false;
            return Values.TryGetValue(name, out var v) ? v : null;
        }
    }

    public static class ODataQuery
    {
        public static IEnumerable<Row> Apply(IEnumerable<Row> rows, IDictionary<string, string> options)
        {
            if (options.TryGetValue("$filter", out var filter) && !string.IsNullOrWhiteSpace(filter))
            {
                var predicate = new Parser(filter).ParseAll();
                rows = rows.Where(r => predicate(r) is bool b && b);
            }
            if (options.TryGetValue("$orderby", out var orderBy) && !string.IsNullOrWhiteSpace(orderBy))
            {
                IOrderedEnumerable<Row> ordered = null;
                foreach (var part in orderBy.Split(','))
                {
                    var text = part.Trim();
                    bool desc = text.EndsWith(" desc", StringComparison.OrdinalIgnoreCase);
                    if (desc || text.EndsWith(" asc", StringComparison.OrdinalIgnoreCase))
                        text = text.Substring(0, text.LastIndexOf(' '));
                    var key = new Parser(text).ParseAll();
                    var comparer = Comparer<object>.Create(Compare);
                    ordered = ordered == null
                        ? (desc ? rows.OrderByDescending(key, comparer) : rows.OrderBy(key, comparer))
                        : (desc ? ordered.ThenByDescending(key, comparer) : ordered.ThenBy(key, comparer));
                }
                rows = ordered;
            }
            if (options.TryGetValue("$skip", out var skip))
                rows = rows.Skip(int.Parse(skip, CultureInfo.InvariantCulture));
            if (options.TryGetValue("$top", out var top))
                rows = rows.Take(int.Parse(top, CultureInfo.InvariantCulture));
            return rows;
        }

        /// <summary>Orders null first, numbers as numbers, dates as dates and text by ordinal.</summary>
        internal static int Compare(object a, object b)
        {
            if (a == null || b == null)
                return a == null ? (b == null ? 0 : -1) : 1;
            if (IsNumber(a) && IsNumber(b))
                return Convert.ToDecimal(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDecimal(b, CultureInfo.InvariantCulture));
            if (a is DateTime da && b is DateTime db)
                return da.ToUniversalTime().CompareTo(db.ToUniversalTime());
            if (a is bool ba && b is bool bb)
                return ba.CompareTo(bb);
            return string.CompareOrdinal(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture));
        }

        private static bool IsNumber(object o) => o is int || o is long || o is decimal || o is double || o is float || o is short;

        /// <summary>Recursive-descent reader of an OData expression into a function of a row.</summary>
        private class Parser
        {
            private readonly List<string> m_tokens;
            private int m_pos;

            public Parser(string text)
            {
                m_tokens = Tokenize(text);
            }

            public Func<Row, object> ParseAll()
            {
                var parsed = ParseOr();
                if (m_pos != m_tokens.Count)
                    throw new FormatException("Unexpected '" + m_tokens[m_pos] + "' in the query.");
                return parsed;
            }

            private string Peek => m_pos < m_tokens.Count ? m_tokens[m_pos] : null;

            private bool Accept(string token)
            {
                if (!string.Equals(Peek, token, StringComparison.Ordinal))
                    return false;
                m_pos++;
                return true;
            }

            private void Expect(string token)
            {
                if (!Accept(token))
                    throw new FormatException("'" + token + "' expected in the query.");
            }

            private Func<Row, object> ParseOr()
            {
                var left = ParseAnd();
                while (Accept("or"))
                {
                    var l = left; var r = ParseAnd();
                    left = row => l(row) is bool a && a || r(row) is bool b && b;
                }
                return left;
            }

            private Func<Row, object> ParseAnd()
            {
                var left = ParseNot();
                while (Accept("and"))
                {
                    var l = left; var r = ParseNot();
                    left = row => l(row) is bool a && a && r(row) is bool b && b;
                }
                return left;
            }

            private Func<Row, object> ParseNot()
            {
                if (Accept("not"))
                {
                    var inner = ParseNot();
                    return row => !(inner(row) is bool b && b);
                }
                return ParseComparison();
            }

            private Func<Row, object> ParseComparison()
            {
                var left = ParseArithmetic();
                var op = Peek;
                if (op != "eq" && op != "ne" && op != "gt" && op != "ge" && op != "lt" && op != "le")
                    return left;
                m_pos++;
                var right = ParseArithmetic();
                switch (op)
                {
                    case "eq": return row => Compare(left(row), right(row)) == 0 && (left(row) == null) == (right(row) == null);
                    case "ne": return row => !(Compare(left(row), right(row)) == 0 && (left(row) == null) == (right(row) == null));
                    case "gt": return row => left(row) != null && right(row) != null && Compare(left(row), right(row)) > 0;
                    case "ge": return row => left(row) != null && right(row) != null && Compare(left(row), right(row)) >= 0;
                    case "lt": return row => left(row) != null && right(row) != null && Compare(left(row), right(row)) < 0;
                    default: return row => left(row) != null && right(row) != null && Compare(left(row), right(row)) <= 0;
                }
            }

            private Func<Row, object> ParseArithmetic()
            {
                var left = ParsePrimary();
                while (Peek == "add" || Peek == "sub" || Peek == "mul" || Peek == "div" || Peek == "mod")
                {
                    var op = m_tokens[m_pos++];
                    var l = left; var r = ParsePrimary();
                    left = row =>
                    {
                        var a = l(row); var b = r(row);
                        if (a == null || b == null)
                            return null;
                        var x = Convert.ToDecimal(a, CultureInfo.InvariantCulture);
                        var y = Convert.ToDecimal(b, CultureInfo.InvariantCulture);
                        switch (op)
                        {
                            case "add": return x + y;
                            case "sub": return x - y;
                            case "mul": return x * y;
                            case "div": return x / y;
                            default: return x % y;
                        }
                    };
                }
                return left;
            }

            private Func<Row, object> ParsePrimary()
            {
                var token = Peek ?? throw new FormatException("The query ends too early.");
                m_pos++;
                if (token == "(")
                {
                    var inner = ParseOr();
                    Expect(")");
                    return inner;
                }
                if (token.StartsWith("'"))
                {
                    var text = token.Substring(1, token.Length - 2).Replace("''", "'");
                    return row => text;
                }
                if (token == "null") return row => null;
                if (token == "true") return row => true;
                if (token == "false") return row => false;
                if (char.IsDigit(token[0]) || token[0] == '-')
                {
                    object value;
                    if (token.Length > 10 && token[4] == '-' && token.Contains("T"))
                        value = DateTimeOffset.Parse(token, CultureInfo.InvariantCulture).UtcDateTime;
                    else if (Guid.TryParse(token, out var guid))
                        value = guid.ToString();
                    else
                        value = decimal.Parse(token, NumberStyles.Float, CultureInfo.InvariantCulture);
                    return row => value;
                }
                if (Accept("("))
                    return ParseFunction(token);
                // A property, or a path of them; only the first step names a field here.
                var name = token;
                while (Accept("/"))
                    m_pos++;
                return row => row.Get(name);
            }

            private Func<Row, object> ParseFunction(string name)
            {
                var args = new List<Func<Row, object>>();
                if (!Accept(")"))
                {
                    do args.Add(ParseOr()); while (Accept(","));
                    Expect(")");
                }
                Func<Row, string> S(int i) => row => args[i](row) as string;
                switch (name)
                {
                    case "contains": return row => S(0)(row)?.Contains(S(1)(row) ?? "") ?? false;
                    case "startswith": return row => S(0)(row)?.StartsWith(S(1)(row) ?? "", StringComparison.Ordinal) ?? false;
                    case "endswith": return row => S(0)(row)?.EndsWith(S(1)(row) ?? "", StringComparison.Ordinal) ?? false;
                    case "tolower": return row => S(0)(row)?.ToLowerInvariant();
                    case "toupper": return row => S(0)(row)?.ToUpperInvariant();
                    case "trim": return row => S(0)(row)?.Trim();
                    case "length": return row => S(0)(row)?.Length;
                    case "indexof": return row => S(0)(row)?.IndexOf(S(1)(row) ?? "", StringComparison.Ordinal);
                    case "concat": return row => S(0)(row) + S(1)(row);
                    case "substring":
                        return row =>
                        {
                            var text = S(0)(row);
                            var start = Convert.ToInt32(args[1](row), CultureInfo.InvariantCulture);
                            return text == null ? null : args.Count > 2 ? text.Substring(start, Convert.ToInt32(args[2](row), CultureInfo.InvariantCulture)) : text.Substring(start);
                        };
                    case "year": return row => (args[0](row) as DateTime?)?.Year;
                    case "month": return row => (args[0](row) as DateTime?)?.Month;
                    case "day": return row => (args[0](row) as DateTime?)?.Day;
                    case "date": return row => (args[0](row) as DateTime?)?.Date;
                }
                throw new FormatException("The function '" + name + "' is not known.");
            }

            private static List<string> Tokenize(string text)
            {
                var tokens = new List<string>();
                int i = 0;
                while (i < text.Length)
                {
                    char c = text[i];
                    if (char.IsWhiteSpace(c)) { i++; continue; }
                    if (c == '(' || c == ')' || c == ',' || c == '/') { tokens.Add(c.ToString()); i++; continue; }
                    if (c == '\'')
                    {
                        var sb = new StringBuilder("'");
                        i++;
                        while (i < text.Length)
                        {
                            if (text[i] == '\'' && i + 1 < text.Length && text[i + 1] == '\'') { sb.Append("''"); i += 2; continue; }
                            if (text[i] == '\'') break;
                            sb.Append(text[i++]);
                        }
                        i++;
                        tokens.Add(sb.Append('\'').ToString());
                        continue;
                    }
                    int start = i;
                    if (c == '-' || char.IsDigit(c))
                    {
                        i++;
                        while (i < text.Length && (char.IsLetterOrDigit(text[i]) || ":.-+".IndexOf(text[i]) >= 0)) i++;
                    }
                    else
                    {
                        while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '$' || text[i] == '.')) i++;
                        if (i == start) throw new FormatException("Unexpected '" + c + "' in the query.");
                    }
                    tokens.Add(text.Substring(start, i - start));
                }
                return tokens;
            }
        }
    }
}
