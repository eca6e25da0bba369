// Stand-in for Microsoft.OData.Client (not served by NuGet): turns the LINQ operators of a
// DataServiceQuery into an OData V4 request URI ($filter, $orderby, $skip, $top, /$count).
// Select is applied to the fetched rows on the client.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace Microsoft.OData.Client
{
    internal class ODataUriWriter
    {
        private readonly DataServiceContext m_context;
        private readonly string m_entitySetName;

        internal ODataUriWriter(DataServiceContext context, string entitySetName)
        {
            m_context = context;
            m_entitySetName = entitySetName;
        }

        /// <summary>What one query expression asks the service for.</summary>
        internal class Query
        {
            public Uri Uri;
            public bool IsCount;
            public Type ElementType;
            public Delegate Projection;
            public string ResultOperator;
        }

        internal Query Write(Expression expression)
        {
            var filters = new List<string>();
            var orderBy = new List<string>();
            int? skip = null, top = null;
            var query = new Query();

            // The operators are applied from the source outwards, so the chain is unrolled first.
            var calls = new List<MethodCallExpression>();
            var node = expression;
            while (node is MethodCallExpression mc && (mc.Method.DeclaringType == typeof(Queryable) || mc.Method.DeclaringType == typeof(Enumerable)))
            {
                calls.Insert(0, mc);
                node = mc.Arguments[0];
            }
            if (!(node is ConstantExpression root) || !(root.Value is DataServiceQuery source))
                throw new NotSupportedException("The query must start at a DataServiceQuery.");
            query.ElementType = source.ElementType;

            foreach (var call in calls)
            {
                if (query.Projection != null && call.Method.Name != "Select" && call.Arguments.Count > 1)
                    throw new NotSupportedException($"The operator '{call.Method.Name}' cannot follow Select in an OData query.");
                switch (call.Method.Name)
                {
                    case "Where":
                        filters.Add(WriteFilter(GetLambda(call.Arguments[1]).Body));
                        break;
                    case "OrderBy":
                    case "OrderByDescending":
                        orderBy.Clear();
                        goto case "ThenBy";
                    case "ThenBy":
                    case "ThenByDescending":
                        orderBy.Add(WriteFilter(GetLambda(call.Arguments[1]).Body) + (call.Method.Name.EndsWith("Descending") ? " desc" : ""));
                        break;
                    case "Skip":
                        skip = (skip ?? 0) + (int)Evaluate(call.Arguments[1]);
                        break;
                    case "Take":
                        var count = (int)Evaluate(call.Arguments[1]);
                        top = top.HasValue ? Math.Min(top.Value, count) : count;
                        break;
                    case "Select":
                        query.Projection = GetLambda(call.Arguments[1]).Compile();
                        break;
                    case "Cast":
                    case "OfType":
                        break;
                    case "Count":
                    case "LongCount":
                        if (call.Arguments.Count > 1)
                            filters.Add(WriteFilter(GetLambda(call.Arguments[1]).Body));
                        query.IsCount = true;
                        break;
                    case "Any":
                    case "First":
                    case "FirstOrDefault":
                    case "Single":
                    case "SingleOrDefault":
                        if (call.Arguments.Count > 1)
                            filters.Add(WriteFilter(GetLambda(call.Arguments[1]).Body));
                        top = call.Method.Name.StartsWith("Single") ? 2 : 1;
                        query.ResultOperator = call.Method.Name;
                        break;
                    default:
                        throw new NotSupportedException($"The operator '{call.Method.Name}' is not supported in an OData query.");
                }
            }

            var options = new List<string>();
            if (filters.Count > 0)
                options.Add("$filter=" + Uri.EscapeDataString(string.Join(" and ", filters.Select(f => filters.Count > 1 ? "(" + f + ")" : f))));
            if (!query.IsCount)
            {
                if (orderBy.Count > 0)
                    options.Add("$orderby=" + Uri.EscapeDataString(string.Join(",", orderBy)));
                if (skip.HasValue)
                    options.Add("$skip=" + skip.Value.ToString(CultureInfo.InvariantCulture));
                if (top.HasValue)
                    options.Add("$top=" + top.Value.ToString(CultureInfo.InvariantCulture));
            }

            var baseUri = m_context.BaseUri.ToString();
            if (!baseUri.EndsWith("/"))
                baseUri += "/";
            var uri = baseUri + m_entitySetName + (query.IsCount ? "/$count" : "");
            if (options.Count > 0)
                uri += "?" + string.Join("&", options);
            query.Uri = new Uri(uri);
            return query;
        }

        private static LambdaExpression GetLambda(Expression expression)
        {
            while (expression.NodeType == ExpressionType.Quote)
                expression = ((UnaryExpression)expression).Operand;
            return (LambdaExpression)expression;
        }

        private static object Evaluate(Expression expression)
        {
            if (expression is ConstantExpression constant)
                return constant.Value;
            return Expression.Lambda(expression).Compile().DynamicInvoke();
        }

        private static bool UsesParameter(Expression expression)
        {
            var finder = new ParameterFinder();
            finder.Visit(expression);
            return finder.Found;
        }

        private class ParameterFinder : ExpressionVisitor
        {
            public bool Found;

            protected override Expression VisitParameter(ParameterExpression node)
            {
                Found = true;
                return node;
            }
        }

        private static readonly Dictionary<ExpressionType, string> s_binaryOperators = new Dictionary<ExpressionType, string>
        {
            { ExpressionType.Equal, "eq" }, { ExpressionType.NotEqual, "ne" },
            { ExpressionType.GreaterThan, "gt" }, { ExpressionType.GreaterThanOrEqual, "ge" },
            { ExpressionType.LessThan, "lt" }, { ExpressionType.LessThanOrEqual, "le" },
            { ExpressionType.AndAlso, "and" }, { ExpressionType.OrElse, "or" },
            { ExpressionType.And, "and" }, { ExpressionType.Or, "or" },
            { ExpressionType.Add, "add" }, { ExpressionType.Subtract, "sub" },
            { ExpressionType.Multiply, "mul" }, { ExpressionType.Divide, "div" }, { ExpressionType.Modulo, "mod" },
        };

        private string WriteFilter(Expression expression)
        {
            if (!UsesParameter(expression))
                return WriteLiteral(Evaluate(expression));

            switch (expression)
            {
                case BinaryExpression b when s_binaryOperators.ContainsKey(b.NodeType):
                    // string.Compare(a, b) op 0 is written as a op b.
                    if (b.Left is MethodCallExpression cmp && cmp.Method.Name == "Compare" && cmp.Method.DeclaringType == typeof(string)
                        && b.Right is ConstantExpression zero && Equals(zero.Value, 0))
                        return "(" + WriteFilter(cmp.Arguments[0]) + " " + s_binaryOperators[b.NodeType] + " " + WriteFilter(cmp.Arguments[1]) + ")";
                    return "(" + WriteFilter(b.Left) + " " + s_binaryOperators[b.NodeType] + " " + WriteFilter(b.Right) + ")";
                case UnaryExpression u when u.NodeType == ExpressionType.Not:
                    return "not(" + WriteFilter(u.Operand) + ")";
                case UnaryExpression u when u.NodeType == ExpressionType.Convert || u.NodeType == ExpressionType.ConvertChecked || u.NodeType == ExpressionType.TypeAs:
                    return WriteFilter(u.Operand);
                case ParameterExpression _:
                    return "$it";
                case MemberExpression m:
                    return WriteMember(m);
                case MethodCallExpression mc:
                    return WriteMethod(mc);
            }
            throw new NotSupportedException($"The expression '{expression}' cannot be written as an OData filter.");
        }

        private string WriteMember(MemberExpression member)
        {
            // A member of the row, also when the row is first cast to its actual type.
            var target = member.Expression;
            while (target is UnaryExpression u && (u.NodeType == ExpressionType.Convert || u.NodeType == ExpressionType.TypeAs))
                target = u.Operand;
            if (target is ParameterExpression)
                return member.Member.Name;
            if (member.Member.DeclaringType == typeof(string) && member.Member.Name == nameof(string.Length))
                return "length(" + WriteFilter(member.Expression) + ")";
            if (member.Member.DeclaringType == typeof(DateTime) || member.Member.DeclaringType == typeof(DateTimeOffset))
            {
                switch (member.Member.Name)
                {
                    case "Year": case "Month": case "Day": case "Hour": case "Minute": case "Second":
                        return member.Member.Name.ToLowerInvariant() + "(" + WriteFilter(member.Expression) + ")";
                    case "Date":
                        return "date(" + WriteFilter(member.Expression) + ")";
                }
            }
            if (Nullable.GetUnderlyingType(member.Expression.Type) != null && member.Member.Name == "Value")
                return WriteFilter(member.Expression);
            if (Nullable.GetUnderlyingType(member.Expression.Type) != null && member.Member.Name == "HasValue")
                return "(" + WriteFilter(member.Expression) + " ne null)";
            // A property of a property is an OData path.
            return WriteFilter(member.Expression) + "/" + member.Member.Name;
        }

        private string WriteMethod(MethodCallExpression mc)
        {
            var method = mc.Method;
            if (method.DeclaringType == typeof(string))
            {
                switch (method.Name)
                {
                    case "Contains": return "contains(" + WriteFilter(mc.Object) + "," + WriteFilter(mc.Arguments[0]) + ")";
                    case "StartsWith": return "startswith(" + WriteFilter(mc.Object) + "," + WriteFilter(mc.Arguments[0]) + ")";
                    case "EndsWith": return "endswith(" + WriteFilter(mc.Object) + "," + WriteFilter(mc.Arguments[0]) + ")";
                    case "IndexOf": return "indexof(" + WriteFilter(mc.Object) + "," + WriteFilter(mc.Arguments[0]) + ")";
                    case "ToLower": case "ToLowerInvariant": return "tolower(" + WriteFilter(mc.Object) + ")";
                    case "ToUpper": case "ToUpperInvariant": return "toupper(" + WriteFilter(mc.Object) + ")";
                    case "Trim": return "trim(" + WriteFilter(mc.Object) + ")";
                    case "Substring":
                        return "substring(" + WriteFilter(mc.Object) + "," + string.Join(",", mc.Arguments.Select(WriteFilter)) + ")";
                    case "Concat" when mc.Arguments.Count == 2:
                        return "concat(" + WriteFilter(mc.Arguments[0]) + "," + WriteFilter(mc.Arguments[1]) + ")";
                    case "IsNullOrEmpty":
                        var operand = WriteFilter(mc.Arguments[0]);
                        return "(" + operand + " eq null or " + operand + " eq '')";
                    case "Equals" when mc.Object != null:
                        return "(" + WriteFilter(mc.Object) + " eq " + WriteFilter(mc.Arguments[0]) + ")";
                }
            }
            if (method.Name == "Equals" && mc.Object != null && mc.Arguments.Count == 1)
                return "(" + WriteFilter(mc.Object) + " eq " + WriteFilter(mc.Arguments[0]) + ")";
            // list.Contains(x.Field) is written as an or-chain of equalities.
            if (method.Name == "Contains" && !UsesParameter(mc.Object ?? mc.Arguments[0]))
            {
                var list = (IEnumerable)Evaluate(mc.Object ?? mc.Arguments[0]);
                var item = WriteFilter(mc.Object == null ? mc.Arguments[1] : mc.Arguments[0]);
                var parts = list.Cast<object>().Select(v => item + " eq " + WriteLiteral(v)).ToList();
                return parts.Count == 0 ? "false" : "(" + string.Join(" or ", parts) + ")";
            }
            throw new NotSupportedException($"The method '{method.Name}' cannot be written as an OData filter.");
        }

        internal static string WriteLiteral(object value)
        {
            switch (value)
            {
                case null: return "null";
                case string s: return "'" + s.Replace("'", "''") + "'";
                case char ch: return "'" + (ch == '\'' ? "''" : ch.ToString()) + "'";
                case bool b: return b ? "true" : "false";
                case DateTime dt:
                    if (dt.Kind == DateTimeKind.Local)
                        dt = dt.ToUniversalTime();
                    return dt.ToString("yyyy-MM-dd'T'HH:mm:ss.fffffff'Z'", CultureInfo.InvariantCulture);
                case DateTimeOffset dto: return dto.ToString("yyyy-MM-dd'T'HH:mm:ss.fffffffzzz", CultureInfo.InvariantCulture);
                case Guid g: return g.ToString();
                // Enum values are written as their numbers. The library writes them as qualified
                // names, such as Namespace.Type'Member'.
                case Enum en: return Convert.ToInt64(en, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                case double d: return d.ToString("R", CultureInfo.InvariantCulture);
                case float f: return f.ToString("R", CultureInfo.InvariantCulture);
                case IFormattable fmt: return fmt.ToString(null, CultureInfo.InvariantCulture);
            }
            throw new NotSupportedException($"The value '{value}' cannot be written as an OData literal.");
        }
    }
}
