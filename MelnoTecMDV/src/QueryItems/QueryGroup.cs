using System.Collections.Generic;
using System.Linq;

namespace TorroNix.QueryItems
{
    /// <summary>
    /// Attaches a Operation (AND,OR) to a list of <see cref="QueryComponent"/>.
    /// </summary>
    internal class QueryGroup : QueryComponent
    {
        private Operation op;
        private List<QueryComponent> components;

        /// <summary>
        /// Enumeration of the allowed group operators.
        /// </summary>
        public enum Operation
        {
            /// <summary>
            /// Logical conjunction.
            /// </summary>
            AND,

            /// <summary>
            /// Logical disjunction.
            /// </summary>
            OR
        }

        public QueryGroup(Operation op)
        {
            this.op = op;
            this.components = new List<QueryComponent>();
        }

        /// <summary>
        /// Adds a query component to the group.
        /// </summary>
        public void AddComponent(QueryComponent qc)
        {
            this.components.Add(qc);
        }

        /// <inheritdoc/>
        public MelnoTec.DMS.SearchExpression GetSearchExpression()
        {
            // Any operation other than AND builds an OR.
            if (this.op == Operation.AND)
            {
                MelnoTec.DMS.SearchExpression.And res = new MelnoTec.DMS.SearchExpression.And();
                // The children's expressions are built in list order; an empty group gives an And
                // with no inner expressions.
                res.Inner.AddRange(this.components.Select((a) => a.GetSearchExpression()));
                return res;
            }
            else
            {
                MelnoTec.DMS.SearchExpression.Or res = new MelnoTec.DMS.SearchExpression.Or();
                res.Inner.AddRange(this.components.Select((a) => a.GetSearchExpression()));
                return res;
            }
        }
    }
}
