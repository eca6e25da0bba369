/*
 * Turns one query line, made of a field, a search value and an operator, into a DMS search
 * expression. An empty value yields a match-all expression. Otherwise the value loses its double
 * quotes and is parsed. The result is then either wrapped in a metadata condition keyed by the
 * field's ID or, for a field without an ID, returned as is or negated. ToDMSOperator maps the
 * line's operator onto the smaller DMS operator set.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorroNix.QueryItems
{
    /// <summary>
    /// A single query statement/line.
    /// </summary>
    internal class QueryStatement : QueryComponent
    {
        /// <summary>
        /// The field of the query.
        /// </summary>
        private QueryField field;

        /// <summary>
        /// The value to search for.
        /// </summary>
        private string value;

        /// <summary>
        /// An operator of <see cref="QueryStatementModel"/>.
        /// </summary>
        private QueryStatementModel.Operator op;

        /// <summary>
        /// Dictionary translating strings/id to an operator from <see cref="QueryStatementModel"/>.
        /// </summary>
        private Dictionary<string, string> names;

        /// <summary>
        /// Creates a complete <see cref="QueryStatement"/>.
        /// </summary>
        public QueryStatement(QueryField field, String value, QueryStatementModel.Operator op, Dictionary<String, String> names)
        {
            this.field = field;
            this.value = value;
            this.op = op;
            this.names = names;
        }

        private MelnoTec.DMS.SearchExpression.Operator ToDMSOperator(QueryStatementModel.Operator op)
        {
            // Several line operators collapse into one DMS operator: CONTAINS, EQUALS, IS and any
            // unlisted value become EQU, while CONTAINS_NOT, IS_NOT and NOT all become NOT.
            switch (op)
            {
                case QueryStatementModel.Operator.CONTAINS:
                    return MelnoTec.DMS.SearchExpression.Operator.EQU;
                case QueryStatementModel.Operator.CONTAINS_NOT:
                    return MelnoTec.DMS.SearchExpression.Operator.NOT;
                case QueryStatementModel.Operator.EQUALS:
                    return MelnoTec.DMS.SearchExpression.Operator.EQU;
                case QueryStatementModel.Operator.GREATER:
                    return MelnoTec.DMS.SearchExpression.Operator.GTR;
                case QueryStatementModel.Operator.GREATER_EQUAL:
                    return MelnoTec.DMS.SearchExpression.Operator.GEQ;
                case QueryStatementModel.Operator.IS:
                    return MelnoTec.DMS.SearchExpression.Operator.EQU;
                case QueryStatementModel.Operator.IS_NOT:
                    return MelnoTec.DMS.SearchExpression.Operator.NOT;
                case QueryStatementModel.Operator.LESS:
                    return MelnoTec.DMS.SearchExpression.Operator.LSS;
                case QueryStatementModel.Operator.LESS_EQUAL:
                    return MelnoTec.DMS.SearchExpression.Operator.LEQ;
                case QueryStatementModel.Operator.NOT:
                    return MelnoTec.DMS.SearchExpression.Operator.NOT;
                default:
                    return MelnoTec.DMS.SearchExpression.Operator.EQU;
            }
        }

        private MelnoTec.DMS.SearchExpression CreateAllExpression()
        {
            var dummy = new Dictionary<string, MelnoTec.DMS.SearchExpression>();
            // Parses a fixed pattern with an empty variable table; the result is what a line with
            // no value searches for.
            return MelnoTec.DMS.SearchExpression.Var.Process("(**)", ref dummy, null, false, false);
        }

        /// <inheritdoc/>
        public MelnoTec.DMS.SearchExpression GetSearchExpression()
        {
            var vars = new Dictionary<string, MelnoTec.DMS.SearchExpression>();
            if (string.IsNullOrEmpty(value))
            {
                return CreateAllExpression();
            }
            // Removes every double quote and writes the result back to the field, so a second call
            // parses the same stripped text; for example, a quoted abc def becomes abc def.
            value = value.Replace("\"", string.Empty);
            // The third argument is true only for IS and IS_NOT, so those two are parsed
            // differently from CONTAINS and EQUALS even though they map to the same DMS operators.
            MelnoTec.DMS.SearchExpression innerExpression = MelnoTec.DMS.SearchExpression.Var.Process(value, ref vars, op == QueryStatementModel.Operator.IS || op == QueryStatementModel.Operator.IS_NOT, true, false);
            if (!string.IsNullOrEmpty(field.ID))
            {
                return new MelnoTec.DMS.SearchExpression.Metadata
                {
                    Key = field.ID,
                    KeyName = field.Name,
                    Value = innerExpression,
                    Op = ToDMSOperator(op)
                };
            }
            else
            {
                // A field without an ID has no metadata key to carry the operator, so only a NOT
                // mapping survives, as a Not wrapper; for example, LESS maps to LSS, and the plain
                // inner expression is returned.
                if (ToDMSOperator(op) == MelnoTec.DMS.SearchExpression.Operator.NOT)
                {
                    return new MelnoTec.DMS.SearchExpression.Not(innerExpression);
                }
                else
                {
                    return innerExpression;
                }
            }
        }
    }
}
