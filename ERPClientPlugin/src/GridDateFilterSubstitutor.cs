/*
 * Rewrites a DevExpress filter criteria tree so that Outlook-style date interval functions become
 * plain comparisons against dates taken from the current clock. Custom functions whose name is in
 * the supplied dictionary are replaced by what their IERPCustomFunction evaluates to. Callers use
 * the static Substitute, which builds a visitor around the dictionary and passes it to the tree's
 * Accept. Week-based ranges start at GetStartOfTheWeek, which follows the current thread culture.
 * Other function operators go to the base visitor, and custom functions with an unknown name are
 * returned unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
namespace MelnoTec.DMS.ClientPlugin.ERP
{
	using MelnoTec.DMS.ClientPlugin.ERP.CustomFunctions;

class GridDateFilterSubstitutor : ClientCriteriaVisitorBase
{
	Dictionary<string, IERPCustomFunction> _knownFunctions = null;
	GridDateFilterSubstitutor(Dictionary<string, IERPCustomFunction> customFuctions)
		: base()
	{
		_knownFunctions = customFuctions;
	}
	public static CriteriaOperator Substitute(CriteriaOperator source, Dictionary<string, IERPCustomFunction> customFuctions)
	{
		return source.Accept(new GridDateFilterSubstitutor(customFuctions));
	}

	/// <summary>
	/// Returns midnight of the first day of the current week. daysBack is the days since that first
	/// day, wrapped into 0..6: on a Sunday (0) with Monday (1) as the first day, -1 becomes 6; on a
	/// Wednesday (3) it is 2.
	/// </summary>
	DateTime GetStartOfTheWeek() {
		var today = DateTime.Now.DayOfWeek;
		var startAt = System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek;

		int daysBack = (int)today - (int)startAt;
		if (daysBack < 0) {
			daysBack = 7 + daysBack;
		}

		return DateTime.Today.AddDays(-daysBack);
	}

	/// <summary>
	/// Replaces custom functions used as IN-list items with constants before the base visitor runs.
	/// A known function returning a non-string sequence adds one OperandValue per element, so three
	/// IDs become three list items; a string is kept whole even though it is enumerable.
	/// </summary>
	protected override CriteriaOperator Visit(InOperator theOperator)
	{
		var newInOperatorParameters = new List<CriteriaOperator>();
		foreach (CriteriaOperator param in theOperator.Operands)
		{
			if (param is FunctionOperator && (param as FunctionOperator).OperatorType == FunctionOperatorType.Custom)
			{
				bool bIsKnown;
				var value = this.GetDynamicValue(param as FunctionOperator, out bIsKnown);
				if (bIsKnown)
				{
					if (!(value is string) && value is IEnumerable)
					{
						foreach (var v in value as IEnumerable)
							newInOperatorParameters.Add(new OperandValue(v));
					}
					else
						newInOperatorParameters.Add(new OperandValue(value));
				}
				else
				{
					newInOperatorParameters.Add(param);
				}
			}
			else
				newInOperatorParameters.Add(param);
		}
		// The operand list is refilled in place, so the same InOperator carries the substituted
		// items into base.Visit.
		theOperator.Operands.Clear();
		theOperator.Operands.AddRange(newInOperatorParameters);
		return base.Visit(theOperator);
	}
	/// <summary>
	/// Each Outlook interval becomes a test on the first operand, mostly a half-open range (&gt;=
	/// from, &lt; to); BeyondThisYear and PriorThisYear give a single bound. The dates come from
	/// the clock at the moment of substitution.
	/// </summary>
	protected override CriteriaOperator Visit(FunctionOperator theOperator)
	{
		DateTime fromDate;
		DateTime toDate;
		DateTime now;
		switch (theOperator.OperatorType)
		{
			case FunctionOperatorType.IsOutlookIntervalToday:
				fromDate = DateTime.Today;
				toDate = DateTime.Today.AddDays(1);
				return CriteriaOperator.And(new BinaryOperator(theOperator.Operands[0], fromDate, BinaryOperatorType.GreaterOrEqual), new BinaryOperator(theOperator.Operands[0], toDate, BinaryOperatorType.Less));
			case FunctionOperatorType.IsOutlookIntervalNextWeek:
				// Week start plus 7 days up to before week start plus 14 days, which is all of
				// next week.
				fromDate = GetStartOfTheWeek().AddDays(7);
				toDate = GetStartOfTheWeek().AddDays(14);
				return CriteriaOperator.And(new BinaryOperator(theOperator.Operands[0], fromDate, BinaryOperatorType.GreaterOrEqual), new BinaryOperator(theOperator.Operands[0], toDate, BinaryOperatorType.Less));
			case FunctionOperatorType.IsOutlookIntervalBeyondThisYear:
				now = DateTime.Now;
				fromDate = new DateTime(now.Year + 1, 1, 1);
				return new BinaryOperator(theOperator.Operands[0], fromDate, BinaryOperatorType.GreaterOrEqual);
			case FunctionOperatorType.IsOutlookIntervalEarlierThisMonth:
				now = DateTime.Now;
				fromDate = new DateTime(now.Year, now.Month, 1);
				// The range ends where last week starts; if last week began in the previous month,
				// the lower bound is later than the upper one and nothing matches.
				toDate = GetStartOfTheWeek().AddDays(-7);
				return CriteriaOperator.And(new BinaryOperator(theOperator.Operands[0], fromDate, BinaryOperatorType.GreaterOrEqual), new BinaryOperator(theOperator.Operands[0], toDate, BinaryOperatorType.Less));
			case FunctionOperatorType.IsOutlookIntervalEarlierThisWeek:
				fromDate = GetStartOfTheWeek();
				toDate = DateTime.Today.AddDays(-1);
				return CriteriaOperator.And(new BinaryOperator(theOperator.Operands[0], fromDate, BinaryOperatorType.GreaterOrEqual), new BinaryOperator(theOperator.Operands[0], toDate, BinaryOperatorType.Less));
			case FunctionOperatorType.IsOutlookIntervalEarlierThisYear:
				now = DateTime.Now;
				fromDate = new DateTime(now.Year, 1, 1);
				// In January both bounds are the same date, so nothing matches.
				toDate = new DateTime(now.Year, now.Month, 1);
				return CriteriaOperator.And(new BinaryOperator(theOperator.Operands[0], fromDate, BinaryOperatorType.GreaterOrEqual), new BinaryOperator(theOperator.Operands[0], toDate, BinaryOperatorType.Less));
			case FunctionOperatorType.IsOutlookIntervalLastWeek:
				fromDate = GetStartOfTheWeek().AddDays(-7);
				toDate = GetStartOfTheWeek();
				return CriteriaOperator.And(new BinaryOperator(theOperator.Operands[0], fromDate, BinaryOperatorType.GreaterOrEqual), new BinaryOperator(theOperator.Operands[0], toDate, BinaryOperatorType.Less));
			case FunctionOperatorType.IsOutlookIntervalLaterThisMonth:
				fromDate = GetStartOfTheWeek().AddDays(14);
				now = DateTime.Now;
				toDate = new DateTime(now.Year, now.Month, 1).AddMonths(1);
				return CriteriaOperator.And(new BinaryOperator(theOperator.Operands[0], fromDate, BinaryOperatorType.GreaterOrEqual), new BinaryOperator(theOperator.Operands[0], toDate, BinaryOperatorType.Less));
			case FunctionOperatorType.IsOutlookIntervalLaterThisWeek:
				// Runs from the day after tomorrow to the start of next week; when that start is
				// not later, the range is empty.
				fromDate = DateTime.Today.AddDays(2);
				toDate = GetStartOfTheWeek().AddDays(7);
				return CriteriaOperator.And(new BinaryOperator(theOperator.Operands[0], fromDate, BinaryOperatorType.GreaterOrEqual), new BinaryOperator(theOperator.Operands[0], toDate, BinaryOperatorType.Less));
			case FunctionOperatorType.IsOutlookIntervalLaterThisYear:
				now = DateTime.Now;
				// In December both bounds are January 1st of next year, so nothing matches.
				fromDate = new DateTime(now.Year, now.Month, 1).AddMonths(1);
				toDate = new DateTime(now.Year + 1, 1, 1);
				return CriteriaOperator.And(new BinaryOperator(theOperator.Operands[0], fromDate, BinaryOperatorType.GreaterOrEqual), new BinaryOperator(theOperator.Operands[0], toDate, BinaryOperatorType.Less));
			case FunctionOperatorType.IsOutlookIntervalPriorThisYear:
				now = DateTime.Now;
				toDate = new DateTime(now.Year, 1, 1);
				return new BinaryOperator(theOperator.Operands[0], toDate, BinaryOperatorType.Less);
			case FunctionOperatorType.IsOutlookIntervalTomorrow:
				fromDate = DateTime.Today.AddDays(1);
				toDate = DateTime.Today.AddDays(2);
				return CriteriaOperator.And(new BinaryOperator(theOperator.Operands[0], fromDate, BinaryOperatorType.GreaterOrEqual), new BinaryOperator(theOperator.Operands[0], toDate, BinaryOperatorType.Less));
			case FunctionOperatorType.IsOutlookIntervalYesterday:
				fromDate = DateTime.Today.AddDays(-1);
				toDate = DateTime.Today;
				return CriteriaOperator.And(new BinaryOperator(theOperator.Operands[0], fromDate, BinaryOperatorType.GreaterOrEqual), new BinaryOperator(theOperator.Operands[0], toDate, BinaryOperatorType.Less));
			// A known custom function collapses to a constant; an unknown one is returned as is,
			// and its operands are not visited.
			case FunctionOperatorType.Custom:
				var value = this.GetDynamicValue(theOperator, out var known);
				if (known)
					return new ConstantValue(value);
				return theOperator;
		}
		return base.Visit(theOperator);
	}

	/// <summary>
	/// The first operand must be a ConstantValue holding the function name. known becomes true only
	/// when that name is a key in _knownFunctions, and then the Evaluate result is returned;
	/// otherwise callers ignore the return value.
	/// </summary>
	private object GetDynamicValue(FunctionOperator caller, out bool known)
	{
		known = false;
		ConstantValue theOperand = caller.Operands.FirstOrDefault() as ConstantValue;
		if (theOperand == null)
			return caller;
		string operatorName = theOperand.Value?.ToString();
		if (_knownFunctions != null && _knownFunctions.ContainsKey(operatorName))
		{
			var instance = _knownFunctions[operatorName];
			known = true;
			return instance.Evaluate();
		}
		return null;
	}

}
}
