/*
 * Walks a parsed search expression tree depth-first through And, Or and Not nodes, checking or
 * rewriting each Metadata leaf in place. State values are replaced by their key from the states
 * map. Yes/no values are swapped between two spellings in the direction set by reverse. Date and
 * date-time fields are checked against fixed day.month.year patterns. Other operators than EQU or
 * NOT are rejected unless the field returns early as a date field or a date or date-time type, and
 * every failure raises a SearchException carrying a code and the offending text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using MelnoTec.DMS;
using MelnoTec.Common;
using SearchExpression = MelnoTec.DMS.SearchExpression;

namespace TorroNix.QueryItems
{
    class SearchExpressionHelper
    {
        public SearchExpressionHelper() { }

        public static void ConvertExpression(SearchExpression ex, SearchExpressionVersion version, IDictionary<string, QueryField> fields, IDictionary<string, string> states, bool reverse)
        {
            if (ex is SearchExpression.And)
            {
                foreach (SearchExpression inner in ((SearchExpression.And)ex).Inner)
                {
                    ConvertExpression(inner, version, fields, states, reverse);
                }
            }
            if (ex is SearchExpression.Or)
            {
                foreach (SearchExpression inner in ((SearchExpression.Or)ex).Inner)
                {
                    ConvertExpression(inner, version, fields, states, reverse);
                }
            }
            if (ex is SearchExpression.Not)
            {
                ConvertExpression(((SearchExpression.Not)ex).Inner, version, fields, states, reverse);
            }
            if (ex is SearchExpression.Metadata)
            {
                var meta = (SearchExpression.Metadata)ex;
                // One trailing "*" is stripped before the lookup, and the Keys list is replaced by
                // the single mapped value; an unknown state name throws. This branch does not
                // return, so the leaf still passes through the checks below.
                if (meta.Key == "o_state")
                {
                    var val = (SearchExpression.Var)meta.Value;
                    string txt = val.Text;
                    if (txt.EndsWith("*"))
                    {
                        txt = txt.Substring(0, txt.Length - 1);
                    }
                    if (states.ContainsKey(txt))
                    {
                        val.Keys.Clear();
                        val.Keys.Add(states[txt]);
                    }
                    else
                    {
                        throw new SearchException(-219, txt);
                    }
                }
                // Fields in Globals.DateFields return right after validation, so ordered
                // comparisons on them are never rejected.
                if (MelnoTec.DMS.Globals.DateFields.Contains(meta.Key))
                {
                    // validate date
                    checkDate(((SearchExpression.Var)meta.Value).Keys, false);
                    return;
                }
                // A key missing from fields is treated as "selection". The type is compared in
                // lower case, so "Date" and "date" both match.
                if (version.SupportsDateTimeComparison())
                {
                    SearchExpression.Var val = (SearchExpression.Var)meta.Value;
                    string type;
                    QueryField field;
                    if (fields.TryGetValue(meta.Key, out field))
                    {
                        type = field.Type;
                    }
                    else
                    {
                        type = "selection";
                    }
                    switch (type.ToLowerInvariant())
                    {
                        case "date":
                            // validate date
                            checkDate(val.Keys, false);
                            return;
                        case "datetime":
                            // validate date and time
                            checkDate(val.Keys, true);
                            return;
                        case "yesno":
                            string txt = val.Text;
                            if (txt.EndsWith("*"))
                            {
                                txt = txt.Substring(0, txt.Length - 1);
                            }
                            // With reverse, "ja" or "nein" becomes the value of tr._("yes") or
                            // tr._("no"); without it, those two values are turned back into "ja"
                            // or "nein". Text that matches neither value in the chosen direction
                            // throws with the field's key name.
                            if (reverse)
                            {
                                if ((txt == "ja") || (txt == "nein"))
                                {
                                    val.Keys.Clear();
                                    val.Keys.Add(txt == "ja" ? tr._("yes") : tr._("no"));
                                    return;
                                }
                            }
                            else
                            {
                                // object model handling of yesno is english in SOAP
                                if ((txt == tr._("yes")) || (txt == tr._("no")))
                                {
                                    val.Keys.Clear();
                                    val.Keys.Add(txt == tr._("yes") ? "ja" : "nein");
                                    return;
                                }
                            }
                            throw new SearchException(-226, ((SearchExpression.Metadata)ex).KeyName);
                        // all legal
                        default:
                            break;
                    }
                    // no other comparisons supported
                    if ((meta.Op != SearchExpression.Operator.EQU) && (meta.Op != SearchExpression.Operator.NOT))
                    {
                        throw new SearchException(-214, SearchExpression.OperatorToDisplayString(meta.Op));
                    }
                }
                else
                {
                    // comparison with (pure) textual fields not supported in old versions
                    if ((meta.Op != SearchExpression.Operator.EQU) && (meta.Op != SearchExpression.Operator.NOT))
                    {
                        throw new SearchException(-214, SearchExpression.OperatorToDisplayString(meta.Op));
                    }
                }
            }
        }

        /// <summary>
        /// Only validates; the parsed value is discarded. Trailing "*" characters are trimmed from
        /// every key and the keys are joined with single spaces, so a day key followed by a time
        /// key matches "dd.MM.yyyy HH:mm". Any parse failure becomes a SearchException whose code
        /// depends on whether a time was expected.
        /// </summary>
        private static void checkDate(IList<string> values, bool time)
        {
            string joined = string.Join(" ", values.Select(s => s.TrimEnd('*')));
            try
            {
                DateTime.ParseExact(joined, time ? "dd.MM.yyyy HH:mm" : "dd.MM.yyyy", CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                if (time)
                {
                    throw new SearchException(-225);
                }
                throw new SearchException(-215);
            }
        }
    }
}
