/*
 * Turns a grid search-panel string into a DevExpress CriteriaOperator and collects the field names
 * of the columns that matched. GetCriteriaOperator first normalizes the text, then parses it
 * against all columns and builds criteria. It then parses the same text again against the
 * provider's no-prefix columns and against each group of custom filter columns, and joins each
 * result to the running criteria with AND or OR according to the parse mode. createCriteria turns
 * each parsed term into per-column conditions. In server mode, tryConvertTypes first adapts the
 * term to the column's data type, or skips that column.
 */
using MelnoTec.DMS.ClientPlugin.Base;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Data.Helpers;
using DevExpress.Data.Summary;
using DevExpress.Xpf.Editors;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	class GridSearchHelper
	{
		/// <summary>
		/// Returns null for null or empty text. highlightColumns is filled as a side effect and may
		/// be null.
		/// </summary>
		public static CriteriaOperator GetCriteriaOperator(ISearchPanelColumnProviderEx columnProviderEx, FilterCondition filterCondition, string searchText, SearchPanelParseMode parseMode, HashSet<string> highlightColumns)
		{
			if (string.IsNullOrEmpty(searchText)) return null;

			removeMultipleSpace(ref searchText);

			// In And mode every bare word gets a leading "+" so the parser treats it as required.
			if (parseMode == SearchPanelParseMode.And)
				completeEmptyParametess(ref searchText);

			var res = new FindSearchParser().Parse(searchText, columnProviderEx.Columns.Cast<IDataColumnInfo>());

			#region
			if (!columnProviderEx.IsServerMode)
				appendColumnPrefixes(res, filterCondition);
			#endregion

			// Passing customColumnCriteria by ref lets each later step widen or narrow the same
			// expression.
			var customColumnCriteria = createCriteria(res, filterCondition, columnProviderEx.IsServerMode, highlightColumns);
			tryCompleteCriteria(columnProviderEx, filterCondition, searchText, parseMode, ref customColumnCriteria, highlightColumns);
			if (columnProviderEx.CustomFilterColumns == null || columnProviderEx.CustomFilterColumns.Count == 0)
				return customColumnCriteria;

			// Each FilterCondition value is visited once, so custom columns are grouped by their
			// own condition rather than by the caller's filterCondition.
			foreach (FilterCondition fullLookup in Enum.GetValues(typeof(FilterCondition)))
				tryCompleteCustomCriteria(columnProviderEx, fullLookup, searchText, parseMode, ref customColumnCriteria, highlightColumns);

			return customColumnCriteria;
		}

		static void tryCompleteCriteria(ISearchPanelColumnProviderEx columnProviderEx, FilterCondition filterCondition, string searchText, SearchPanelParseMode parseMode, ref CriteriaOperator customColumnCriteria, HashSet<string> highlightColumns)
		{
			// Without no-prefix columns the criteria stay unchanged. This pass skips
			// appendColumnPrefixes.
			if (columnProviderEx.ColumnsForceWithoutPrefix.Count == 0) return;
			var fullLookupParsed = new FindSearchParser().Parse(searchText, columnProviderEx.ColumnsForceWithoutPrefix.Cast<IDataColumnInfo>());
			var lookupCriteria = createCriteria(fullLookupParsed, filterCondition, columnProviderEx.IsServerMode, highlightColumns);
			customColumnCriteria = combine(parseMode, customColumnCriteria, lookupCriteria);
		}

		static CriteriaOperator combine(SearchPanelParseMode parseMode, CriteriaOperator c1, CriteriaOperator c2)
		{
			return parseMode == SearchPanelParseMode.And ? CriteriaOperator.And(c1, c2) : CriteriaOperator.Or(c1, c2);
		}

		static void tryCompleteCustomCriteria(ISearchPanelColumnProviderEx columnProviderEx, FilterCondition filterCondition, string searchText, SearchPanelParseMode parseMode, ref CriteriaOperator customColumnCriteria, HashSet<string> highlightColumns)
		{
			// When no custom column uses this condition, the list is empty and the parse runs over
			// no columns.
			var customColumns = columnProviderEx.CustomFilterColumns.Where(o => o.FilterCondition == filterCondition).Select(p => p.Column).ToList();
			var fullLookupParsed = new FindSearchParser().Parse(searchText, customColumns.Cast<IDataColumnInfo>());
			if (!columnProviderEx.IsServerMode)
				appendColumnPrefixes(fullLookupParsed, filterCondition);
			var lookupCriteria = createCriteria(fullLookupParsed, filterCondition, columnProviderEx.IsServerMode, highlightColumns);
			customColumnCriteria = combine(parseMode, customColumnCriteria, lookupCriteria);
		}

		static void appendColumnPrefixes(FindSearchParserResults res, FilterCondition filterCondition)
		{
			// Only the Equals path needs the original column objects back after prefixing.
			if (filterCondition != FilterCondition.Equals)
			{
				res.AppendColumnFieldPrefixes(); return;
			}
			// Records each entry's Column before AppendColumnFieldPrefixes runs. Afterwards the
			// Column is restored, so the Equals branch of createCriteria still sees the original
			// column and its FieldType.
			var actualColumns = new Dictionary<FindColumnInfo, IDataColumnInfo>();
			for (int i = 0; i < res.ColumnNames.Length; i++)
			{
				var columnInfo = res.ColumnNames[i];
				actualColumns.Add(columnInfo, columnInfo.Column);
			}

			res.AppendColumnFieldPrefixes();
			for (int i = 0; i < res.ColumnNames.Length; i++)
			{
				var columnInfo = res.ColumnNames[i];
				IDataColumnInfo actualColumn = null;
				if (actualColumns.TryGetValue(columnInfo, out actualColumn)) { columnInfo.Column = actualColumn; }
			}
		}

		static void removeMultipleSpace(ref string value)
		{
			// Text containing a double quote is left untouched so spacing inside quoted phrases
			// survives.
			if (value.Contains(@"""")) return;

			string result = string.Empty;
			// For example, "a  b + c" splits into "a", "", "b", "+", "c" and comes back as "a b
			// c". Empty pieces and lone "+" or "-" signs are dropped.
			foreach (var word in value.Split(' '))
			{
				if (string.IsNullOrWhiteSpace(word)) continue;
				if (word == "+") continue;
				if (word == "-") continue;
				result += string.IsNullOrEmpty(result) ? string.Empty : " ";
				result += word;
			}

			value = result;
		}

		/// <summary>
		/// For example, "a -b c" becomes "+a -b +c". A "+" is added at the start and after each
		/// space not already followed by a sign.
		/// </summary>
		static void completeEmptyParametess(ref string value)
		{
			if (string.IsNullOrEmpty(value)) return;
			if (value[0] != '-' && value[0] != '+')
				value = $"+{value}";

			string result = string.Empty;
			// Tracks whether the scan is inside a quoted phrase, where spaces must not gain a "+".
			bool ines = false;
			for (int i = 0; i < value.Length; i++)
			{
				result += value[i].ToString();
				if (value[i] == '"')
					ines = !ines;

				if (!ines && value[i] == ' ' && i + 1 < value.Length && value[i + 1] != '-' && value[i + 1] != '+')
					result += $"+";
			}

			value = result;
		}

		/// <summary>
		/// Free-text terms give one criterion over all parsed columns. Each field-specific term
		/// adds its own criterion over its single column, joined with AND.
		/// </summary>
		static CriteriaOperator createCriteria(FindSearchParserResults searchParserResults, FilterCondition filterCondition, bool isServerMode, HashSet<string> highlightColumns)
		{
			CriteriaOperator res = null;

			res = createCriteria(searchParserResults.SearchTexts, searchParserResults.ColumnNames, filterCondition, isServerMode, highlightColumns);
			foreach (var field in searchParserResults.Fields)
			{
				CriteriaOperator co = null;
				co = createCriteria(field.Values, new[] { field.Column }, filterCondition, isServerMode, highlightColumns);
				res &= co;
			}

			return res;
		}
		/// <summary>
		/// "+" terms are ANDed, and "-" terms are ANDed as negations. Unsigned terms are ORed into
		/// one group, which is then ANDed with the rest. For example, "+x y z" gives x AND (y OR
		/// z). DevExpress's &amp; and | ignore a null side, so missing groups drop out.
		/// </summary>
		static CriteriaOperator createCriteria(string[] values, FindColumnInfo[] columns, FilterCondition filterCondition, bool isServerMode, HashSet<string> highlightColumns)
		{
			CriteriaOperator includeRule = null;
			CriteriaOperator excludeRule = null;

			foreach (var value in values)
			{
				if (value.StartsWith("+"))
					includeRule &= createCriteria(value.Substring(1), columns, filterCondition, isServerMode, highlightColumns);
				else if (value.StartsWith("-"))
					includeRule &= (!createCriteria(value.Substring(1), columns, filterCondition, isServerMode, null));
				else
					excludeRule |= createCriteria(value, columns, filterCondition, isServerMode, highlightColumns);
			}

			return includeRule & excludeRule;
		}
		/// <summary>
		/// Builds one condition per usable column and ORs them, so the term matches if any column
		/// matches. In client mode every column is used with the raw string value.
		/// </summary>
		static CriteriaOperator createCriteria(string value, FindColumnInfo[] columns, FilterCondition filterCondition, bool isServerMode, HashSet<string> highlightColumns)
		{
			CriteriaOperator res = null;
			foreach (var column in columns)
			{
				var curFilterCondition = filterCondition;
				object curValue = value;
				CriteriaOperator curProperty = new OperandProperty(column.PropertyName);

				if (!isServerMode || tryConvertTypes(column, ref curValue, ref curFilterCondition, ref curProperty))
				{
					highlightColumns?.Add(column.Column.FieldName);
					CriteriaOperator conditionOperator;
					switch (curFilterCondition)
					{
						// Default uses the property operand itself as the condition.
						// tryConvertTypes sets this after replacing the property with a complete
						// range comparison.
						case FilterCondition.Default:
							conditionOperator = curProperty;
							break;
						case FilterCondition.StartsWith:
							conditionOperator = new FunctionOperator(FunctionOperatorType.StartsWith, curProperty, new OperandValue(curValue));
							break;
						case FilterCondition.Contains:
							conditionOperator = new FunctionOperator(FunctionOperatorType.Contains, curProperty, new OperandValue(curValue));
							break;
						case FilterCondition.Equals:
#pragma warning disable CS0618
							conditionOperator = FilterHelperBase.CalcColumnFilterCriteriaByValue(column.PropertyName, column.Column.FieldType, curValue, true, CultureInfo.CurrentCulture);
#pragma warning restore CS0618
							break;
						default:
							// A "*" in the value switches to a Like-style pattern match. Otherwise
							// it is a plain Contains.
							conditionOperator = (curValue ?? string.Empty).ToString().Contains("*") ? LikeCustomFunction.Create(curProperty, new OperandValue(curValue)) : new FunctionOperator(FunctionOperatorType.Contains, curProperty, new OperandValue(curValue));
							break;
					}

					res |= conditionOperator;
				}
			}
			return res;
		}

		/// <summary>
		/// Returns false to skip the column for this term. On true, it may replace the value, the
		/// filter condition or the property.
		/// </summary>
		static bool tryConvertTypes(FindColumnInfo column, ref object value, ref FilterCondition filterCondition, ref CriteriaOperator property)
		{
			if (column.Column == null) return false;
			var type = column.Column.FieldType;

			if (Nullable.GetUnderlyingType(type) != null)
				type = Nullable.GetUnderlyingType(type);

			var strValue = value == null ? null : value.ToString();

			// Enum columns are never searched in server mode.
			if (type.IsEnum) return false;
			else if (SummaryItemTypeHelper.IsNumericalType(type))
			{
				filterCondition = FilterCondition.Equals;
				object resultValue;
				try
				{
					// For example, "12" on an int column becomes Equals 12. "abc" throws, and the
					// column is skipped.
					resultValue = Convert.ChangeType(strValue, type);
				}
				catch { return false; }
				value = resultValue;
				return true;
			}

			else if (SummaryItemTypeHelper.IsDateTime(type))
			{
				DateTime leftBound;
				DateTime rightBound;
				CultureInfo culture = CultureInfo.CurrentCulture;

				// A time alone matches a one-minute window on date 2000-01-01. For example, with
				// pattern "HH:mm", "14:30" gives [2000-01-01 14:30, 14:31).
				if (DateTime.TryParseExact(strValue, culture.DateTimeFormat.ShortTimePattern, culture, DateTimeStyles.NoCurrentDateDefault, out leftBound))
				{
					leftBound = new DateTime(2000, 1, 1).Add(leftBound.TimeOfDay);
					rightBound = leftBound.AddMinutes(1);

					filterCondition = FilterCondition.Default;
					property = property >= leftBound & property < rightBound;
					return true;
				}

				// Date plus time gives a one-minute window, and a date alone (next check) gives a
				// one-day window. The bounds are half-open.
				if (DateTime.TryParseExact(strValue, string.Concat(culture.DateTimeFormat.ShortDatePattern, " ", culture.DateTimeFormat.ShortTimePattern), culture, DateTimeStyles.NoCurrentDateDefault, out leftBound))
				{
					rightBound = leftBound.AddMinutes(1);
					filterCondition = FilterCondition.Default;
					property = property >= leftBound & property < rightBound;
					return true;
				}

				if (DateTime.TryParseExact(strValue, culture.DateTimeFormat.ShortDatePattern, culture, DateTimeStyles.NoCurrentDateDefault, out leftBound))
				{
					rightBound = leftBound.AddDays(1);
					filterCondition = FilterCondition.Default;
					property = property >= leftBound & property < rightBound;
					return true;
				}

				// A two-digit month and year match the whole month, from the first of the month up
				// to the first of the next month.
				if (DateTime.TryParseExact(strValue, new[] { "MM-yy", "MM.yy", "MM/yy", "MM.yy" }, culture, DateTimeStyles.NoCurrentDateDefault, out leftBound))
				{
					rightBound = leftBound.AddMonths(1);
					filterCondition = FilterCondition.Default;
					property = property >= leftBound & property < rightBound;
					return true;
				}

				int year;
				if (int.TryParse(strValue, out year))
				{
					// A plain integer from 1801 to 2199 matches that whole year. 0–99 is first
					// mapped to four digits by the culture's calendar. Any other integer skips the
					// column.
					if (year > 1800 && year < 2200)
					{
						leftBound = new DateTime(year, 1, 1);
						rightBound = leftBound.AddYears(1);
						filterCondition = FilterCondition.Default;
						property = property >= leftBound & property < rightBound;
						return true;
					}
					if (year >= 0 && year <= 99)
					{
						year = culture.Calendar.ToFourDigitYear(year);
						leftBound = new DateTime(year, 1, 1);
						rightBound = leftBound.AddYears(1);
						filterCondition = FilterCondition.Default;
						property = property >= leftBound & property < rightBound;
						return true;
					}
					return false;
				}

				return false;
			}
			else if (SummaryItemTypeHelper.IsBool(type))
			{
				// Booleans accept only what bool.TryParse accepts, such as "true" or "False", and
				// compare by equality.
				filterCondition = FilterCondition.Equals;
				bool resultValue;
				if (!bool.TryParse(strValue, out resultValue)) return false;
				value = resultValue;
				return true;
			}

			// Other types, such as strings, keep the caller's condition and raw text.
			return true;
		}
	}
}
