// Stand-in for DevExpress (DevExpress.Data.Filtering): the criteria object model, its text form (ToString and
// Parse), the visitors and the registry of custom functions, written from what the callers use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.Data.Filtering
{
    public enum BinaryOperatorType
    {
        Equal, NotEqual, Greater, Less, LessOrEqual, GreaterOrEqual, Like,
        BitwiseAnd, BitwiseOr, BitwiseXor, Divide, Modulo, Multiply, Plus, Minus
    }

    public enum UnaryOperatorType { BitwiseNot, Plus, Minus, Not, IsNull }

    public enum GroupOperatorType { And, Or }

    public enum Aggregate { Exists, Count, Max, Min, Avg, Sum, Single, Custom }

    public enum FunctionOperatorType
    {
        None, Custom, CustomNonDeterministic, Iif, IsNull, IsNullOrEmpty,
        Trim, Len, Substring, Upper, Lower, Concat, Ascii, Char, ToStr, Replace, Reverse, Insert, CharIndex, Remove,
        Abs, Sqr, Cos, Sin, Atn, Exp, Log, Rnd, Tan, Power, Sign, Round, Ceiling, Floor, Max, Min, Acos, Asin, Atn2,
        BigMul, Cosh, Log10, Sinh, Tanh, PadLeft, PadRight, StartsWith, EndsWith, Contains, ToInt, ToLong, ToFloat,
        ToDouble, ToDecimal,
        LocalDateTimeThisYear, LocalDateTimeThisMonth, LocalDateTimeLastWeek, LocalDateTimeThisWeek,
        LocalDateTimeYesterday, LocalDateTimeToday, LocalDateTimeNow, LocalDateTimeTomorrow, LocalDateTimeDayAfterTomorrow,
        LocalDateTimeNextWeek, LocalDateTimeTwoWeeksAway, LocalDateTimeNextMonth, LocalDateTimeNextYear,
        LocalDateTimeTwoMonthsAway, LocalDateTimeTwoYearsAway, LocalDateTimeLastMonth, LocalDateTimeLastYear,
        LocalDateTimeYearBeforeToday,
        IsOutlookIntervalBeyondThisYear, IsOutlookIntervalLaterThisYear, IsOutlookIntervalLaterThisMonth,
        IsOutlookIntervalNextWeek, IsOutlookIntervalLaterThisWeek, IsOutlookIntervalTomorrow, IsOutlookIntervalToday,
        IsOutlookIntervalYesterday, IsOutlookIntervalEarlierThisWeek, IsOutlookIntervalLastWeek,
        IsOutlookIntervalEarlierThisMonth, IsOutlookIntervalEarlierThisYear, IsOutlookIntervalPriorThisYear,
        IsThisWeek, IsThisMonth, IsThisYear, IsNextMonth, IsNextYear, IsLastMonth, IsLastYear, IsYearToDate,
        IsSameDay, InRange, InDateRange,
        DateDiffTick, DateDiffSecond, DateDiffMilliSecond, DateDiffMinute, DateDiffHour, DateDiffDay, DateDiffMonth,
        DateDiffYear, GetDate, GetMilliSecond, GetSecond, GetMinute, GetHour, GetDay, GetMonth, GetYear, GetDayOfWeek,
        GetDayOfYear, GetTimeOfDay, Now, UtcNow, Today, AddTimeSpan, AddTicks, AddMilliSeconds, AddSeconds, AddMinutes,
        AddHours, AddDays, AddMonths, AddYears
    }

    public enum FunctionCategory { DateTime, Logical, Math, Text, All }

    public sealed class CriteriaOperatorCollection : List<CriteriaOperator>
    {
        public CriteriaOperatorCollection() { }
        public CriteriaOperatorCollection(int capacity) : base(capacity) { }
        public CriteriaOperatorCollection(IEnumerable<CriteriaOperator> operands) : base(operands) { }

        public override string ToString() => string.Join(", ", this.Select(o => CriteriaOperator.ToString(o)));
    }

    public interface ICriteriaVisitor<T>
    {
        T Visit(BetweenOperator theOperator);
        T Visit(BinaryOperator theOperator);
        T Visit(UnaryOperator theOperator);
        T Visit(InOperator theOperator);
        T Visit(GroupOperator theOperator);
        T Visit(OperandValue theOperand);
        T Visit(FunctionOperator theOperator);
    }

    public interface IClientCriteriaVisitor<T> : ICriteriaVisitor<T>
    {
        T Visit(OperandProperty theOperand);
        T Visit(AggregateOperand theOperand);
    }

    public abstract class CriteriaOperator
    {
        static readonly Dictionary<string, ICustomFunctionOperator> customFunctions = new Dictionary<string, ICustomFunctionOperator>(StringComparer.OrdinalIgnoreCase);

        public abstract T Accept<T>(ICriteriaVisitor<T> visitor);

        public static CriteriaOperator Parse(string stringCriteria, params object[] parameters)
        {
            if (string.IsNullOrWhiteSpace(stringCriteria))
                return null;
            return new CriteriaParser(stringCriteria, parameters).ParseSingle();
        }

        public static CriteriaOperator[] ParseList(string criteriaList, params object[] parameters)
        {
            if (string.IsNullOrWhiteSpace(criteriaList))
                return new CriteriaOperator[0];
            return new CriteriaParser(criteriaList, parameters).ParseList();
        }

        public static CriteriaOperator And(params CriteriaOperator[] operands) => GroupOperator.Combine(GroupOperatorType.And, operands);
        public static CriteriaOperator And(IEnumerable<CriteriaOperator> operands) => GroupOperator.Combine(GroupOperatorType.And, operands);
        public static CriteriaOperator Or(params CriteriaOperator[] operands) => GroupOperator.Combine(GroupOperatorType.Or, operands);
        public static CriteriaOperator Or(IEnumerable<CriteriaOperator> operands) => GroupOperator.Combine(GroupOperatorType.Or, operands);

        public static string ToString(CriteriaOperator criteria) => ReferenceEquals(criteria, null) ? string.Empty : criteria.ToString();

        // The text form that older versions wrote; this stand-in writes one form only.
        public string LegacyToString() => ToString();

        public static CriteriaOperator operator &(CriteriaOperator left, CriteriaOperator right) => And(left, right);
        public static CriteriaOperator operator |(CriteriaOperator left, CriteriaOperator right) => Or(left, right);
        public static CriteriaOperator operator !(CriteriaOperator operand) => ReferenceEquals(operand, null) ? null : new UnaryOperator(UnaryOperatorType.Not, operand);
        public static BinaryOperator operator >(CriteriaOperator left, CriteriaOperator right) => new BinaryOperator(left, right, BinaryOperatorType.Greater);
        public static BinaryOperator operator <(CriteriaOperator left, CriteriaOperator right) => new BinaryOperator(left, right, BinaryOperatorType.Less);
        public static BinaryOperator operator >=(CriteriaOperator left, CriteriaOperator right) => new BinaryOperator(left, right, BinaryOperatorType.GreaterOrEqual);
        public static BinaryOperator operator <=(CriteriaOperator left, CriteriaOperator right) => new BinaryOperator(left, right, BinaryOperatorType.LessOrEqual);
        public static implicit operator CriteriaOperator(DateTime value) => new OperandValue(value);

        public override string ToString() => CriteriaToStringVisitor.Format(this);

        public override bool Equals(object obj) => obj is CriteriaOperator other && GetType() == other.GetType() && ToString() == other.ToString();

        public override int GetHashCode() => ToString().GetHashCode();

        public static bool CriterionEquals(CriteriaOperator left, CriteriaOperator right) => Equals(left, right);

        public static void RegisterCustomFunction(ICustomFunctionOperator customFunction)
        {
            lock (customFunctions)
                customFunctions[customFunction.Name] = customFunction;
        }

        public static void RegisterCustomFunctions(IEnumerable<ICustomFunctionOperator> functions)
        {
            foreach (var function in functions)
                RegisterCustomFunction(function);
        }

        public static bool UnregisterCustomFunction(ICustomFunctionOperator customFunction)
            => customFunction != null && UnregisterCustomFunction(customFunction.Name);

        public static bool UnregisterCustomFunction(string functionName)
        {
            lock (customFunctions)
                return customFunctions.Remove(functionName);
        }

        public static ICustomFunctionOperator GetCustomFunction(string functionName)
        {
            lock (customFunctions)
                return functionName != null && customFunctions.TryGetValue(functionName, out var f) ? f : null;
        }

        public static CustomFunctionCollection GetCustomFunctions()
        {
            lock (customFunctions)
            {
                var result = new CustomFunctionCollection();
                result.AddRange(customFunctions.Values);
                return result;
            }
        }

        internal static CriteriaOperator FromValue(object value) => value as CriteriaOperator ?? new OperandValue(value);
    }

    public class OperandValue : CriteriaOperator
    {
        public OperandValue() { }
        public OperandValue(object value) { Value = value; }

        public virtual object Value { get; set; }

        public override T Accept<T>(ICriteriaVisitor<T> visitor) => visitor.Visit(this);
    }

    public class ConstantValue : OperandValue
    {
        public ConstantValue() { }
        public ConstantValue(object value) : base(value) { }
    }

    public class OperandParameter : OperandValue
    {
        public OperandParameter() { }
        public OperandParameter(string parameterName) : this(parameterName, null) { }
        public OperandParameter(string parameterName, object value) : base(value) { ParameterName = parameterName; }

        public string ParameterName { get; set; }
    }

    public class OperandProperty : CriteriaOperator
    {
        public OperandProperty() { }
        public OperandProperty(string propertyName) { PropertyName = propertyName; }

        public string PropertyName { get; set; }

        public override T Accept<T>(ICriteriaVisitor<T> visitor) => ((IClientCriteriaVisitor<T>)visitor).Visit(this);
    }

    public class AggregateOperand : CriteriaOperator
    {
        public AggregateOperand() { CustomAggregateOperands = new CriteriaOperatorCollection(); }

        public AggregateOperand(OperandProperty collectionProperty, CriteriaOperator aggregatedExpression, Aggregate type, CriteriaOperator condition) : this()
        {
            CollectionProperty = collectionProperty;
            AggregatedExpression = aggregatedExpression;
            AggregateType = type;
            Condition = condition;
        }

        public AggregateOperand(OperandProperty collectionProperty, string customAggregateName, CriteriaOperator condition, IEnumerable<CriteriaOperator> operands) : this()
        {
            CollectionProperty = collectionProperty;
            AggregateType = Aggregate.Custom;
            CustomAggregateName = customAggregateName;
            Condition = condition;
            CustomAggregateOperands.AddRange(operands);
        }

        public OperandProperty CollectionProperty { get; set; }
        public CriteriaOperator Condition { get; set; }
        public CriteriaOperator AggregatedExpression { get; set; }
        public Aggregate AggregateType { get; set; }
        public string CustomAggregateName { get; set; }
        public CriteriaOperatorCollection CustomAggregateOperands { get; set; }
        public bool IsTopLevel => ReferenceEquals(CollectionProperty, null);

        public override T Accept<T>(ICriteriaVisitor<T> visitor) => ((IClientCriteriaVisitor<T>)visitor).Visit(this);
    }

    public class BinaryOperator : CriteriaOperator
    {
        public BinaryOperator() { }

        public BinaryOperator(CriteriaOperator leftOperand, CriteriaOperator rightOperand, BinaryOperatorType type)
        {
            LeftOperand = leftOperand;
            RightOperand = rightOperand;
            OperatorType = type;
        }

        public BinaryOperator(CriteriaOperator leftOperand, object rightValue, BinaryOperatorType type)
            : this(leftOperand, FromValue(rightValue), type) { }

        public BinaryOperator(string propertyName, object value, BinaryOperatorType type)
            : this(new OperandProperty(propertyName), FromValue(value), type) { }

        public BinaryOperator(string propertyName, object value) : this(propertyName, value, BinaryOperatorType.Equal) { }

        public CriteriaOperator LeftOperand { get; set; }
        public CriteriaOperator RightOperand { get; set; }
        public BinaryOperatorType OperatorType { get; set; }

        public override T Accept<T>(ICriteriaVisitor<T> visitor) => visitor.Visit(this);
    }

    public class UnaryOperator : CriteriaOperator
    {
        public UnaryOperator() { }

        public UnaryOperator(UnaryOperatorType operatorType, CriteriaOperator operand)
        {
            OperatorType = operatorType;
            Operand = operand;
        }

        public UnaryOperator(UnaryOperatorType operatorType, string propertyName) : this(operatorType, new OperandProperty(propertyName)) { }

        public CriteriaOperator Operand { get; set; }
        public UnaryOperatorType OperatorType { get; set; }

        public override T Accept<T>(ICriteriaVisitor<T> visitor) => visitor.Visit(this);
    }

    public class GroupOperator : CriteriaOperator
    {
        public GroupOperator() : this(GroupOperatorType.And) { }
        public GroupOperator(params CriteriaOperator[] operands) : this(GroupOperatorType.And, operands) { }
        public GroupOperator(GroupOperatorType type, params CriteriaOperator[] operands) : this(type, (IEnumerable<CriteriaOperator>)operands) { }

        public GroupOperator(GroupOperatorType type, IEnumerable<CriteriaOperator> operands)
        {
            OperatorType = type;
            Operands = new CriteriaOperatorCollection(operands ?? Enumerable.Empty<CriteriaOperator>());
        }

        public GroupOperatorType OperatorType { get; set; }
        public CriteriaOperatorCollection Operands { get; }

        public static CriteriaOperator Combine(GroupOperatorType opType, params CriteriaOperator[] operands) => Combine(opType, (IEnumerable<CriteriaOperator>)operands);

        public static CriteriaOperator Combine(GroupOperatorType opType, IEnumerable<CriteriaOperator> operands)
        {
            var list = new List<CriteriaOperator>();
            if (operands != null)
                foreach (var operand in operands)
                {
                    if (ReferenceEquals(operand, null))
                        continue;
                    if (operand is GroupOperator group && group.OperatorType == opType)
                        list.AddRange(group.Operands);
                    else
                        list.Add(operand);
                }
            if (list.Count == 0)
                return null;
            if (list.Count == 1)
                return list[0];
            return new GroupOperator(opType, list);
        }

        public override T Accept<T>(ICriteriaVisitor<T> visitor) => visitor.Visit(this);
    }

    public class InOperator : CriteriaOperator
    {
        public InOperator() { Operands = new CriteriaOperatorCollection(); }

        public InOperator(CriteriaOperator leftOperand, IEnumerable<CriteriaOperator> operands)
        {
            LeftOperand = leftOperand;
            Operands = new CriteriaOperatorCollection(operands ?? Enumerable.Empty<CriteriaOperator>());
        }

        public InOperator(CriteriaOperator leftOperand, params CriteriaOperator[] operands) : this(leftOperand, (IEnumerable<CriteriaOperator>)operands) { }

        public InOperator(string propertyName, IEnumerable values)
            : this(new OperandProperty(propertyName), values.Cast<object>().Select(FromValue)) { }

        public CriteriaOperator LeftOperand { get; set; }
        public CriteriaOperatorCollection Operands { get; }

        public override T Accept<T>(ICriteriaVisitor<T> visitor) => visitor.Visit(this);
    }

    public class BetweenOperator : CriteriaOperator
    {
        public BetweenOperator() { }

        public BetweenOperator(CriteriaOperator testExpression, CriteriaOperator beginExpression, CriteriaOperator endExpression)
        {
            TestExpression = testExpression;
            BeginExpression = beginExpression;
            EndExpression = endExpression;
        }

        public BetweenOperator(string testProperty, object beginValue, object endValue)
            : this(new OperandProperty(testProperty), FromValue(beginValue), FromValue(endValue)) { }

        public CriteriaOperator TestExpression { get; set; }
        public CriteriaOperator BeginExpression { get; set; }
        public CriteriaOperator EndExpression { get; set; }

        public override T Accept<T>(ICriteriaVisitor<T> visitor) => visitor.Visit(this);
    }

    public class FunctionOperator : CriteriaOperator
    {
        public FunctionOperator() { Operands = new CriteriaOperatorCollection(); }

        public FunctionOperator(FunctionOperatorType type, IEnumerable<CriteriaOperator> operands)
        {
            OperatorType = type;
            Operands = new CriteriaOperatorCollection(operands ?? Enumerable.Empty<CriteriaOperator>());
        }

        public FunctionOperator(FunctionOperatorType type, params CriteriaOperator[] operands) : this(type, (IEnumerable<CriteriaOperator>)operands) { }

        public FunctionOperator(string customFunctionName, IEnumerable<CriteriaOperator> operands)
            : this(FunctionOperatorType.Custom, new CriteriaOperator[] { new ConstantValue(customFunctionName) }.Concat(operands ?? Enumerable.Empty<CriteriaOperator>())) { }

        public FunctionOperator(string customFunctionName, params CriteriaOperator[] operands) : this(customFunctionName, (IEnumerable<CriteriaOperator>)operands) { }

        public FunctionOperatorType OperatorType { get; set; }
        public CriteriaOperatorCollection Operands { get; }

        /// <summary>The name of a custom function (its first operand), else the name of the operator type.</summary>
        public string ExtractFunctionName()
        {
            if (OperatorType == FunctionOperatorType.Custom || OperatorType == FunctionOperatorType.CustomNonDeterministic)
                return Operands.Count > 0 ? (Operands[0] as OperandValue)?.Value as string : null;
            return OperatorType.ToString();
        }

        public override T Accept<T>(ICriteriaVisitor<T> visitor) => visitor.Visit(this);
    }

    /// <summary>Rebuilds a criteria tree; subclasses replace the nodes they are interested in.</summary>
    public abstract class ClientCriteriaVisitorBase : IClientCriteriaVisitor<CriteriaOperator>
    {
        protected virtual CriteriaOperator Process(CriteriaOperator input) => ReferenceEquals(input, null) ? null : input.Accept(this);

        protected virtual CriteriaOperatorCollection ProcessCollection(CriteriaOperatorCollection operands)
        {
            var result = new CriteriaOperatorCollection(operands.Count);
            bool changed = false;
            foreach (var operand in operands)
            {
                var processed = Process(operand);
                changed |= !ReferenceEquals(processed, operand);
                result.Add(processed);
            }
            return changed ? result : operands;
        }

        protected virtual CriteriaOperator Visit(BetweenOperator theOperator)
        {
            var test = Process(theOperator.TestExpression);
            var begin = Process(theOperator.BeginExpression);
            var end = Process(theOperator.EndExpression);
            if (ReferenceEquals(test, theOperator.TestExpression) && ReferenceEquals(begin, theOperator.BeginExpression) && ReferenceEquals(end, theOperator.EndExpression))
                return theOperator;
            return new BetweenOperator(test, begin, end);
        }

        protected virtual CriteriaOperator Visit(BinaryOperator theOperator)
        {
            var left = Process(theOperator.LeftOperand);
            var right = Process(theOperator.RightOperand);
            if (ReferenceEquals(left, theOperator.LeftOperand) && ReferenceEquals(right, theOperator.RightOperand))
                return theOperator;
            return new BinaryOperator(left, right, theOperator.OperatorType);
        }

        protected virtual CriteriaOperator Visit(UnaryOperator theOperator)
        {
            var operand = Process(theOperator.Operand);
            return ReferenceEquals(operand, theOperator.Operand) ? theOperator : new UnaryOperator(theOperator.OperatorType, operand);
        }

        protected virtual CriteriaOperator Visit(InOperator theOperator)
        {
            var left = Process(theOperator.LeftOperand);
            var operands = ProcessCollection(theOperator.Operands);
            if (ReferenceEquals(left, theOperator.LeftOperand) && ReferenceEquals(operands, theOperator.Operands))
                return theOperator;
            return new InOperator(left, operands);
        }

        protected virtual CriteriaOperator Visit(GroupOperator theOperator)
        {
            var operands = ProcessCollection(theOperator.Operands);
            return ReferenceEquals(operands, theOperator.Operands) ? theOperator : GroupOperator.Combine(theOperator.OperatorType, operands);
        }

        protected virtual CriteriaOperator Visit(OperandValue theOperand) => theOperand;

        protected virtual CriteriaOperator Visit(FunctionOperator theOperator)
        {
            var operands = ProcessCollection(theOperator.Operands);
            return ReferenceEquals(operands, theOperator.Operands) ? theOperator : new FunctionOperator(theOperator.OperatorType, operands);
        }

        protected virtual CriteriaOperator Visit(OperandProperty theOperand) => theOperand;

        protected virtual CriteriaOperator Visit(AggregateOperand theOperand, bool processCollectionProperty)
        {
            var collection = processCollectionProperty ? Process(theOperand.CollectionProperty) as OperandProperty ?? theOperand.CollectionProperty : theOperand.CollectionProperty;
            var condition = Process(theOperand.Condition);
            var expression = Process(theOperand.AggregatedExpression);
            var custom = ProcessCollection(theOperand.CustomAggregateOperands);
            if (ReferenceEquals(collection, theOperand.CollectionProperty) && ReferenceEquals(condition, theOperand.Condition)
                && ReferenceEquals(expression, theOperand.AggregatedExpression) && ReferenceEquals(custom, theOperand.CustomAggregateOperands))
                return theOperand;
            if (theOperand.AggregateType == Aggregate.Custom)
                return new AggregateOperand(collection, theOperand.CustomAggregateName, condition, custom);
            return new AggregateOperand(collection, expression, theOperand.AggregateType, condition);
        }

        CriteriaOperator ICriteriaVisitor<CriteriaOperator>.Visit(BetweenOperator theOperator) => Visit(theOperator);
        CriteriaOperator ICriteriaVisitor<CriteriaOperator>.Visit(BinaryOperator theOperator) => Visit(theOperator);
        CriteriaOperator ICriteriaVisitor<CriteriaOperator>.Visit(UnaryOperator theOperator) => Visit(theOperator);
        CriteriaOperator ICriteriaVisitor<CriteriaOperator>.Visit(InOperator theOperator) => Visit(theOperator);
        CriteriaOperator ICriteriaVisitor<CriteriaOperator>.Visit(GroupOperator theOperator) => Visit(theOperator);
        CriteriaOperator ICriteriaVisitor<CriteriaOperator>.Visit(OperandValue theOperand) => Visit(theOperand);
        CriteriaOperator ICriteriaVisitor<CriteriaOperator>.Visit(FunctionOperator theOperator) => Visit(theOperator);
        CriteriaOperator IClientCriteriaVisitor<CriteriaOperator>.Visit(OperandProperty theOperand) => Visit(theOperand);
        CriteriaOperator IClientCriteriaVisitor<CriteriaOperator>.Visit(AggregateOperand theOperand) => Visit(theOperand, true);
    }

    public interface ICustomFunctionOperator
    {
        string Name { get; }
        object Evaluate(params object[] operands);
        Type ResultType(params Type[] operands);
    }

    public interface ICustomFunctionOperatorBrowsable : ICustomFunctionOperator
    {
        int MinOperandCount { get; }
        int MaxOperandCount { get; }
        bool IsValidOperandCount(int count);
        bool IsValidOperandType(int operandIndex, int operandCount, Type type);
        FunctionCategory Category { get; }
        string Description { get; }
    }

    public interface ICustomFunctionOperatorFormattable : ICustomFunctionOperator
    {
        string Format(Type providerType, params string[] operands);
    }

    public class CustomFunctionCollection : List<ICustomFunctionOperator>
    {
        public ICustomFunctionOperator GetCustomFunction(string functionName)
            => this.FirstOrDefault(f => string.Equals(f.Name, functionName, StringComparison.OrdinalIgnoreCase));
    }
}
