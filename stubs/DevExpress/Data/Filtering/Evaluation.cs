// Stand-in for DevExpress (DevExpress.Data.Filtering): evaluation of criteria on objects - the compiler settings and
// descriptor that callers hand in, and an evaluator that criteria lambdas call (properties of CLR objects,
// dictionaries and ExpandoObjects; comparisons, arithmetic, In/Between/Like, aggregates over collections, the
// built-in functions and custom functions).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;

namespace DevExpress.Data.Filtering
{
    public class CriteriaCompilerAuxSettings
    {
        public static bool DefaultCheckedMath = false;
        public static bool DefaultIs3ValuedLogic = false;

        /// <summary>
        /// The evaluator in this stub never reads CheckedMath or Is3ValuedLogic, so a comparison
        /// against null always gives false rather than null. The DevExpress criteria compiler
        /// honours both settings.
        /// </summary>
        public bool? CheckedMath { get; set; }
        public bool? Is3ValuedLogic { get; set; }
        public CustomFunctionCollection AdditionalFunctions { get; set; }
        public bool CaseSensitive { get; set; } = true;
    }

    public class CriteriaCompilerDescriptor
    {
        CriteriaCompilerDescriptor(Type objectType) { ObjectType = objectType; }

        public Type ObjectType { get; }

        public static CriteriaCompilerDescriptor Get(Type objectType, object context) => new CriteriaCompilerDescriptor(objectType ?? typeof(object));

        public static CriteriaCompilerDescriptor GetExpando() => new CriteriaCompilerDescriptor(typeof(System.Dynamic.ExpandoObject));

        /// <summary>A lambda taking the described object and returning the criteria's value.</summary>
        public LambdaExpression ToLambda(CriteriaOperator criteria, CriteriaCompilerAuxSettings aux)
        {
            var parameter = Expression.Parameter(ObjectType, "obj");
            var call = Expression.Call(typeof(CriteriaEvaluator).GetMethod(nameof(CriteriaEvaluator.Evaluate)),
                Expression.Constant(criteria, typeof(CriteriaOperator)), Expression.Convert(parameter, typeof(object)), Expression.Constant(aux, typeof(CriteriaCompilerAuxSettings)));
            return Expression.Lambda(call, parameter);
        }

        /// <summary>A predicate lambda: true where the criteria holds.</summary>
        public LambdaExpression ToPredicate(CriteriaOperator criteria, CriteriaCompilerAuxSettings aux)
        {
            var parameter = Expression.Parameter(ObjectType, "obj");
            var call = Expression.Call(typeof(CriteriaEvaluator).GetMethod(nameof(CriteriaEvaluator.Fit)),
                Expression.Constant(criteria, typeof(CriteriaOperator)), Expression.Convert(parameter, typeof(object)), Expression.Constant(aux, typeof(CriteriaCompilerAuxSettings)));
            return Expression.Lambda(call, parameter);
        }
    }

    public static class CriteriaEvaluator
    {
        public static bool Fit(CriteriaOperator criteria, object obj, CriteriaCompilerAuxSettings aux)
            => ReferenceEquals(criteria, null) || ToBool(Evaluate(criteria, obj, aux));

        public static object Evaluate(CriteriaOperator criteria, object obj, CriteriaCompilerAuxSettings aux)
        {
            switch (criteria)
            {
                case null: return null;
                case OperandParameter parameter: return parameter.Value;
                case OperandValue value: return value.Value;
                case OperandProperty property: return GetProperty(obj, property.PropertyName);
                case GroupOperator group:
                    if (group.OperatorType == GroupOperatorType.And)
                        return group.Operands.All(o => ToBool(Evaluate(o, obj, aux)));
                    return group.Operands.Any(o => ToBool(Evaluate(o, obj, aux)));
                case UnaryOperator unary: return EvaluateUnary(unary, obj, aux);
                case BinaryOperator binary: return EvaluateBinary(binary.OperatorType, Evaluate(binary.LeftOperand, obj, aux), Evaluate(binary.RightOperand, obj, aux), aux);
                case InOperator inOperator:
                    var left = Evaluate(inOperator.LeftOperand, obj, aux);
                    return inOperator.Operands.Any(o => AreEqual(left, Evaluate(o, obj, aux), aux));
                case BetweenOperator between:
                    var test = Evaluate(between.TestExpression, obj, aux);
                    var begin = Compare(test, Evaluate(between.BeginExpression, obj, aux), aux);
                    var end = Compare(test, Evaluate(between.EndExpression, obj, aux), aux);
                    return begin.HasValue && end.HasValue && begin.Value >= 0 && end.Value <= 0;
                case FunctionOperator function: return EvaluateFunction(function, obj, aux);
                case AggregateOperand aggregate: return EvaluateAggregate(aggregate, obj, aux);
            }
            throw new NotSupportedException("Criteria of type " + criteria.GetType().Name + " cannot be evaluated.");
        }

        public static object GetProperty(object obj, string path)
        {
            if (obj == null || string.IsNullOrEmpty(path))
                return null;
            if (path == "This")
                return obj;
            object current = obj;
            foreach (var part in path.Split('.'))
            {
                if (current == null)
                    return null;
                if (current is IDictionary<string, object> dict)
                    current = dict.TryGetValue(part, out var v) ? v : null;
                else if (current is IDictionary plain)
                    current = plain.Contains(part) ? plain[part] : null;
                else
                {
                    var descriptor = System.ComponentModel.TypeDescriptor.GetProperties(current).Find(part, false);
                    current = descriptor?.GetValue(current);
                }
            }
            return current;
        }

        static bool ToBool(object value) => value is bool b ? b : value != null && !(value is string s && s.Length == 0) && !(IsNumeric(value) && Convert.ToDecimal(value) == 0);

        static bool IsNumeric(object value)
        {
            switch (Type.GetTypeCode(value.GetType()))
            {
                case TypeCode.Byte: case TypeCode.SByte: case TypeCode.Int16: case TypeCode.UInt16: case TypeCode.Int32:
                case TypeCode.UInt32: case TypeCode.Int64: case TypeCode.UInt64: case TypeCode.Single: case TypeCode.Double:
                case TypeCode.Decimal: return true;
                default: return false;
            }
        }

        static object EvaluateUnary(UnaryOperator unary, object obj, CriteriaCompilerAuxSettings aux)
        {
            var value = Evaluate(unary.Operand, obj, aux);
            switch (unary.OperatorType)
            {
                case UnaryOperatorType.IsNull: return value == null || value is DBNull;
                case UnaryOperatorType.Not: return !ToBool(value);
                case UnaryOperatorType.Minus: return value == null ? null : (object)(-Convert.ToDecimal(value, CultureInfo.InvariantCulture));
                case UnaryOperatorType.Plus: return value;
                default: return value == null ? null : (object)~Convert.ToInt64(value, CultureInfo.InvariantCulture);
            }
        }

        static object EvaluateBinary(BinaryOperatorType type, object left, object right, CriteriaCompilerAuxSettings aux)
        {
            switch (type)
            {
                case BinaryOperatorType.Equal: return AreEqual(left, right, aux);
                case BinaryOperatorType.NotEqual: return !AreEqual(left, right, aux);
                case BinaryOperatorType.Greater: return Compare(left, right, aux) > 0;
                case BinaryOperatorType.GreaterOrEqual: return Compare(left, right, aux) >= 0;
                case BinaryOperatorType.Less: return Compare(left, right, aux) < 0;
                case BinaryOperatorType.LessOrEqual: return Compare(left, right, aux) <= 0;
                case BinaryOperatorType.Like: return Like(left as string ?? left?.ToString(), right as string ?? right?.ToString(), aux);
            }
            if (left == null || right == null)
                return null;
            if (type == BinaryOperatorType.Plus && (left is string || right is string))
                return Convert.ToString(left, CultureInfo.InvariantCulture) + Convert.ToString(right, CultureInfo.InvariantCulture);
            if (left is DateTime date && type == BinaryOperatorType.Plus && right is TimeSpan span)
                return date + span;
            if (left is DateTime d1 && type == BinaryOperatorType.Minus)
                return right is DateTime d2 ? (object)(d1 - d2) : d1 - (TimeSpan)right;
            if (type == BinaryOperatorType.BitwiseAnd || type == BinaryOperatorType.BitwiseOr || type == BinaryOperatorType.BitwiseXor)
            {
                if (left is bool lb && right is bool rb)
                    return type == BinaryOperatorType.BitwiseAnd ? lb & rb : type == BinaryOperatorType.BitwiseOr ? lb | rb : lb ^ rb;
                long l = Convert.ToInt64(left, CultureInfo.InvariantCulture), r = Convert.ToInt64(right, CultureInfo.InvariantCulture);
                return type == BinaryOperatorType.BitwiseAnd ? l & r : type == BinaryOperatorType.BitwiseOr ? l | r : l ^ r;
            }
            bool useDouble = left is double || left is float || right is double || right is float;
            if (useDouble)
            {
                double a = Convert.ToDouble(left, CultureInfo.InvariantCulture), b = Convert.ToDouble(right, CultureInfo.InvariantCulture);
                switch (type)
                {
                    case BinaryOperatorType.Plus: return a + b;
                    case BinaryOperatorType.Minus: return a - b;
                    case BinaryOperatorType.Multiply: return a * b;
                    case BinaryOperatorType.Divide: return a / b;
                    default: return a % b;
                }
            }
            decimal x = Convert.ToDecimal(left, CultureInfo.InvariantCulture), y = Convert.ToDecimal(right, CultureInfo.InvariantCulture);
            bool integral = !(left is decimal || right is decimal);
            decimal result;
            switch (type)
            {
                case BinaryOperatorType.Plus: result = x + y; break;
                case BinaryOperatorType.Minus: result = x - y; break;
                case BinaryOperatorType.Multiply: result = x * y; break;
                case BinaryOperatorType.Divide: result = integral ? decimal.Truncate(x / y) : x / y; break;
                default: result = x % y; break;
            }
            return integral && result >= long.MinValue && result <= long.MaxValue ? (object)NarrowInteger((long)result, left, right) : result;
        }

        static object NarrowInteger(long value, object left, object right)
            => (left is long || right is long || value > int.MaxValue || value < int.MinValue) ? (object)value : (int)value;

        static bool AreEqual(object left, object right, CriteriaCompilerAuxSettings aux)
        {
            if (left == null || right == null)
                return left == null && right == null;
            if (left is string ls && right is string rs)
                return string.Equals(ls, rs, aux != null && !aux.CaseSensitive ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
            var compared = Compare(left, right, aux);
            return compared.HasValue ? compared.Value == 0 : Equals(left, right);
        }

        static int? Compare(object left, object right, CriteriaCompilerAuxSettings aux)
        {
            if (left == null || right == null)
                return null;
            if (IsNumeric(left) && IsNumeric(right))
                return Convert.ToDecimal(left, CultureInfo.InvariantCulture).CompareTo(Convert.ToDecimal(right, CultureInfo.InvariantCulture));
            if (left is Enum && IsNumeric(right))
                return Convert.ToInt64(left).CompareTo(Convert.ToInt64(right));
            if (right is Enum && IsNumeric(left))
                return Convert.ToInt64(left).CompareTo(Convert.ToInt64(right));
            if (left is string ls && right is string rs)
                return string.Compare(ls, rs, aux != null && !aux.CaseSensitive ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
            if (left is DateTime && right is string rd && DateTime.TryParse(rd, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed))
                right = parsed;
            if (left.GetType() != right.GetType())
            {
                try { right = Convert.ChangeType(right, left.GetType(), CultureInfo.InvariantCulture); }
                catch (Exception) { return null; }
            }
            return left is IComparable comparable ? comparable.CompareTo(right) : (int?)null;
        }

        static bool Like(string value, string pattern, CriteriaCompilerAuxSettings aux)
        {
            if (value == null || pattern == null)
                return false;
            var regex = "^" + Regex.Escape(pattern).Replace("%", ".*").Replace("_", ".") + "$";
            return Regex.IsMatch(value, regex, RegexOptions.Singleline | (aux != null && !aux.CaseSensitive ? RegexOptions.IgnoreCase : RegexOptions.None));
        }

        static object EvaluateAggregate(AggregateOperand aggregate, object obj, CriteriaCompilerAuxSettings aux)
        {
            var collection = aggregate.IsTopLevel ? obj as IEnumerable : GetProperty(obj, aggregate.CollectionProperty.PropertyName) as IEnumerable;
            var items = (collection ?? new object[0]).Cast<object>().Where(item => Fit(aggregate.Condition, item, aux)).ToList();
            Func<object, object> select = item => ReferenceEquals(aggregate.AggregatedExpression, null) ? item : Evaluate(aggregate.AggregatedExpression, item, aux);
            switch (aggregate.AggregateType)
            {
                case Aggregate.Exists: return items.Count > 0;
                case Aggregate.Count: return items.Count;
                case Aggregate.Single: return items.Count == 1 ? select(items[0]) : null;
                case Aggregate.Sum: return items.Select(select).Where(v => v != null).Aggregate((object)null, (acc, v) => acc == null ? v : EvaluateBinary(BinaryOperatorType.Plus, acc, v, aux));
                case Aggregate.Min: return items.Select(select).Where(v => v != null).Aggregate((object)null, (acc, v) => acc == null || Compare(v, acc, aux) < 0 ? v : acc);
                case Aggregate.Max: return items.Select(select).Where(v => v != null).Aggregate((object)null, (acc, v) => acc == null || Compare(v, acc, aux) > 0 ? v : acc);
                case Aggregate.Avg:
                    var values = items.Select(select).Where(v => v != null).Select(v => Convert.ToDecimal(v, CultureInfo.InvariantCulture)).ToList();
                    return values.Count == 0 ? null : (object)values.Average();
                default: throw new NotSupportedException("Custom aggregate '" + aggregate.CustomAggregateName + "' cannot be evaluated.");
            }
        }

        static object EvaluateFunction(FunctionOperator function, object obj, CriteriaCompilerAuxSettings aux)
        {
            var type = function.OperatorType;
            if (type == FunctionOperatorType.Iif)
            {
                var ops = function.Operands;
                for (int i = 0; i + 1 < ops.Count; i += 2)
                    if (ToBool(Evaluate(ops[i], obj, aux)))
                        return Evaluate(ops[i + 1], obj, aux);
                return ops.Count % 2 == 1 ? Evaluate(ops[ops.Count - 1], obj, aux) : null;
            }
            var args = function.Operands.Select(o => Evaluate(o, obj, aux)).ToArray();
            if (type == FunctionOperatorType.Custom || type == FunctionOperatorType.CustomNonDeterministic)
            {
                var name = args.Length > 0 ? args[0] as string : null;
                var custom = aux?.AdditionalFunctions?.GetCustomFunction(name) ?? CriteriaOperator.GetCustomFunction(name);
                if (custom == null)
                    throw new InvalidOperationException("Unknown function '" + name + "'.");
                return custom.Evaluate(args.Skip(1).ToArray());
            }
            string S(int i) => i < args.Length ? Convert.ToString(args[i], CultureInfo.InvariantCulture) : null;
            int I(int i) => Convert.ToInt32(args[i], CultureInfo.InvariantCulture);
            double D(int i) => Convert.ToDouble(args[i], CultureInfo.InvariantCulture);
            DateTime T(int i) => Convert.ToDateTime(args[i], CultureInfo.InvariantCulture);
            var today = DateTime.Today;
            switch (type)
            {
                case FunctionOperatorType.IsNull: return args.Length == 1 ? (object)(args[0] == null) : args[0] ?? args[1];
                case FunctionOperatorType.IsNullOrEmpty: return args[0] == null || S(0).Length == 0;
                case FunctionOperatorType.Trim: return S(0)?.Trim();
                case FunctionOperatorType.Len: return args[0] == null ? null : (object)S(0).Length;
                case FunctionOperatorType.Substring: return args[0] == null ? null : args.Length > 2 ? S(0).Substring(I(1), Math.Min(I(2), S(0).Length - I(1))) : S(0).Substring(I(1));
                case FunctionOperatorType.Upper: return S(0)?.ToUpperInvariant();
                case FunctionOperatorType.Lower: return S(0)?.ToLowerInvariant();
                case FunctionOperatorType.Concat: return string.Concat(args.Select(a => Convert.ToString(a, CultureInfo.InvariantCulture)));
                case FunctionOperatorType.ToStr: return S(0);
                case FunctionOperatorType.Replace: return S(0)?.Replace(S(1), S(2));
                case FunctionOperatorType.Reverse: return args[0] == null ? null : new string(S(0).Reverse().ToArray());
                case FunctionOperatorType.Insert: return S(0)?.Insert(I(1), S(2));
                case FunctionOperatorType.CharIndex: return args.Length > 2 ? S(1).IndexOf(S(0), I(2), StringComparison.Ordinal) : S(1)?.IndexOf(S(0), StringComparison.Ordinal);
                case FunctionOperatorType.Remove: return args.Length > 2 ? S(0)?.Remove(I(1), I(2)) : S(0)?.Remove(I(1));
                case FunctionOperatorType.PadLeft: return S(0)?.PadLeft(I(1), args.Length > 2 ? S(2)[0] : ' ');
                case FunctionOperatorType.PadRight: return S(0)?.PadRight(I(1), args.Length > 2 ? S(2)[0] : ' ');
                case FunctionOperatorType.StartsWith: return S(0)?.StartsWith(S(1) ?? string.Empty, Comparison(aux)) ?? false;
                case FunctionOperatorType.EndsWith: return S(0)?.EndsWith(S(1) ?? string.Empty, Comparison(aux)) ?? false;
                case FunctionOperatorType.Contains: return S(0)?.IndexOf(S(1) ?? string.Empty, Comparison(aux)) >= 0;
                case FunctionOperatorType.Abs: return args[0] == null ? null : (object)Math.Abs(Convert.ToDecimal(args[0], CultureInfo.InvariantCulture));
                case FunctionOperatorType.Round: return args[0] == null ? null : (object)Math.Round(Convert.ToDecimal(args[0], CultureInfo.InvariantCulture), args.Length > 1 ? I(1) : 0);
                case FunctionOperatorType.Ceiling: return Math.Ceiling(D(0));
                case FunctionOperatorType.Floor: return Math.Floor(D(0));
                case FunctionOperatorType.Power: return Math.Pow(D(0), D(1));
                case FunctionOperatorType.Sqr: return Math.Sqrt(D(0));
                case FunctionOperatorType.Max: return Compare(args[0], args[1], aux) >= 0 ? args[0] : args[1];
                case FunctionOperatorType.Min: return Compare(args[0], args[1], aux) <= 0 ? args[0] : args[1];
                case FunctionOperatorType.ToInt: return Convert.ToInt32(args[0], CultureInfo.InvariantCulture);
                case FunctionOperatorType.ToLong: return Convert.ToInt64(args[0], CultureInfo.InvariantCulture);
                case FunctionOperatorType.ToDouble: return Convert.ToDouble(args[0], CultureInfo.InvariantCulture);
                case FunctionOperatorType.ToFloat: return Convert.ToSingle(args[0], CultureInfo.InvariantCulture);
                case FunctionOperatorType.ToDecimal: return Convert.ToDecimal(args[0], CultureInfo.InvariantCulture);
                case FunctionOperatorType.Now: case FunctionOperatorType.LocalDateTimeNow: return DateTime.Now;
                case FunctionOperatorType.UtcNow: return DateTime.UtcNow;
                case FunctionOperatorType.Today: case FunctionOperatorType.LocalDateTimeToday: return today;
                case FunctionOperatorType.LocalDateTimeYesterday: return today.AddDays(-1);
                case FunctionOperatorType.LocalDateTimeTomorrow: return today.AddDays(1);
                case FunctionOperatorType.LocalDateTimeDayAfterTomorrow: return today.AddDays(2);
                case FunctionOperatorType.LocalDateTimeThisWeek: return StartOfWeek(today);
                case FunctionOperatorType.LocalDateTimeLastWeek: return StartOfWeek(today).AddDays(-7);
                case FunctionOperatorType.LocalDateTimeNextWeek: return StartOfWeek(today).AddDays(7);
                case FunctionOperatorType.LocalDateTimeTwoWeeksAway: return StartOfWeek(today).AddDays(14);
                case FunctionOperatorType.LocalDateTimeThisMonth: return new DateTime(today.Year, today.Month, 1);
                case FunctionOperatorType.LocalDateTimeLastMonth: return new DateTime(today.Year, today.Month, 1).AddMonths(-1);
                case FunctionOperatorType.LocalDateTimeNextMonth: return new DateTime(today.Year, today.Month, 1).AddMonths(1);
                case FunctionOperatorType.LocalDateTimeTwoMonthsAway: return new DateTime(today.Year, today.Month, 1).AddMonths(2);
                case FunctionOperatorType.LocalDateTimeThisYear: return new DateTime(today.Year, 1, 1);
                case FunctionOperatorType.LocalDateTimeLastYear: return new DateTime(today.Year - 1, 1, 1);
                case FunctionOperatorType.LocalDateTimeNextYear: return new DateTime(today.Year + 1, 1, 1);
                case FunctionOperatorType.LocalDateTimeTwoYearsAway: return new DateTime(today.Year + 2, 1, 1);
                case FunctionOperatorType.LocalDateTimeYearBeforeToday: return today.AddYears(-1);
                case FunctionOperatorType.GetDate: return args[0] == null ? null : (object)T(0).Date;
                case FunctionOperatorType.GetYear: return T(0).Year;
                case FunctionOperatorType.GetMonth: return T(0).Month;
                case FunctionOperatorType.GetDay: return T(0).Day;
                case FunctionOperatorType.GetHour: return T(0).Hour;
                case FunctionOperatorType.GetMinute: return T(0).Minute;
                case FunctionOperatorType.GetSecond: return T(0).Second;
                case FunctionOperatorType.GetMilliSecond: return T(0).Millisecond;
                case FunctionOperatorType.GetDayOfWeek: return (int)T(0).DayOfWeek;
                case FunctionOperatorType.GetDayOfYear: return T(0).DayOfYear;
                case FunctionOperatorType.GetTimeOfDay: return T(0).TimeOfDay.Ticks;
                case FunctionOperatorType.AddDays: return T(0).AddDays(D(1));
                case FunctionOperatorType.AddHours: return T(0).AddHours(D(1));
                case FunctionOperatorType.AddMinutes: return T(0).AddMinutes(D(1));
                case FunctionOperatorType.AddSeconds: return T(0).AddSeconds(D(1));
                case FunctionOperatorType.AddMilliSeconds: return T(0).AddMilliseconds(D(1));
                case FunctionOperatorType.AddMonths: return T(0).AddMonths(I(1));
                case FunctionOperatorType.AddYears: return T(0).AddYears(I(1));
                case FunctionOperatorType.AddTicks: return T(0).AddTicks(Convert.ToInt64(args[1], CultureInfo.InvariantCulture));
                case FunctionOperatorType.AddTimeSpan: return T(0) + (TimeSpan)args[1];
                case FunctionOperatorType.DateDiffDay: return (int)(T(1).Date - T(0).Date).TotalDays;
                case FunctionOperatorType.DateDiffHour: return (int)(T(1) - T(0)).TotalHours;
                case FunctionOperatorType.DateDiffMinute: return (int)(T(1) - T(0)).TotalMinutes;
                case FunctionOperatorType.DateDiffSecond: return (int)(T(1) - T(0)).TotalSeconds;
                case FunctionOperatorType.DateDiffMonth: return (T(1).Year - T(0).Year) * 12 + T(1).Month - T(0).Month;
                case FunctionOperatorType.DateDiffYear: return T(1).Year - T(0).Year;
                case FunctionOperatorType.IsThisWeek: return InRange(args[0], StartOfWeek(today), StartOfWeek(today).AddDays(7));
                case FunctionOperatorType.IsThisMonth: return InRange(args[0], new DateTime(today.Year, today.Month, 1), new DateTime(today.Year, today.Month, 1).AddMonths(1));
                case FunctionOperatorType.IsThisYear: return InRange(args[0], new DateTime(today.Year, 1, 1), new DateTime(today.Year + 1, 1, 1));
                case FunctionOperatorType.IsOutlookIntervalToday: return InRange(args[0], today, today.AddDays(1));
                case FunctionOperatorType.IsOutlookIntervalYesterday: return InRange(args[0], today.AddDays(-1), today);
                case FunctionOperatorType.IsOutlookIntervalTomorrow: return InRange(args[0], today.AddDays(1), today.AddDays(2));
                case FunctionOperatorType.IsOutlookIntervalLastWeek: return InRange(args[0], StartOfWeek(today).AddDays(-7), StartOfWeek(today));
                case FunctionOperatorType.IsOutlookIntervalEarlierThisWeek: return InRange(args[0], StartOfWeek(today), today.AddDays(-1));
                case FunctionOperatorType.IsOutlookIntervalLaterThisWeek: return InRange(args[0], today.AddDays(2), StartOfWeek(today).AddDays(7));
                case FunctionOperatorType.IsOutlookIntervalNextWeek: return InRange(args[0], StartOfWeek(today).AddDays(7), StartOfWeek(today).AddDays(14));
                case FunctionOperatorType.IsOutlookIntervalEarlierThisMonth: return InRange(args[0], new DateTime(today.Year, today.Month, 1), StartOfWeek(today).AddDays(-7));
                case FunctionOperatorType.IsOutlookIntervalLaterThisMonth: return InRange(args[0], StartOfWeek(today).AddDays(14), new DateTime(today.Year, today.Month, 1).AddMonths(1));
                case FunctionOperatorType.IsOutlookIntervalEarlierThisYear: return InRange(args[0], new DateTime(today.Year, 1, 1), new DateTime(today.Year, today.Month, 1));
                case FunctionOperatorType.IsOutlookIntervalLaterThisYear: return InRange(args[0], new DateTime(today.Year, today.Month, 1).AddMonths(1), new DateTime(today.Year + 1, 1, 1));
                case FunctionOperatorType.IsOutlookIntervalPriorThisYear: return InRange(args[0], DateTime.MinValue, new DateTime(today.Year, 1, 1));
                case FunctionOperatorType.IsOutlookIntervalBeyondThisYear: return InRange(args[0], new DateTime(today.Year + 1, 1, 1), DateTime.MaxValue);
                case FunctionOperatorType.InRange: return Compare(args[0], args[1], aux) >= 0 && Compare(args[0], args[2], aux) < 0;
                case FunctionOperatorType.InDateRange: return InRange(args[0], T(1), T(2));
                case FunctionOperatorType.IsSameDay: return args[0] != null && args[1] != null && T(0).Date == T(1).Date;
            }
            throw new NotSupportedException("Function " + type + " cannot be evaluated.");
        }

        static StringComparison Comparison(CriteriaCompilerAuxSettings aux) => aux != null && !aux.CaseSensitive ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;

        static DateTime StartOfWeek(DateTime date)
        {
            int diff = (7 + (date.DayOfWeek - CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek)) % 7;
            return date.Date.AddDays(-diff);
        }

        static bool InRange(object value, DateTime from, DateTime to)
            => value is DateTime date && date >= from && date < to;
    }
}
