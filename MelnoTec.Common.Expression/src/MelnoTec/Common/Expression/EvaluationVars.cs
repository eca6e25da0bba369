/*
 * Name-to-value table used for each variable layer. It is a Dictionary with the default
 * case-sensitive string comparer, plus constructors and an implicit conversion that copy a
 * string-valued dictionary into object values.
 */
using System.Collections.Generic;
using System.Linq;

namespace MelnoTec.Common.Expression
{
    public class EvaluationVars: Dictionary<string, object>
    {
        public EvaluationVars()
        {
        }

        public EvaluationVars(IDictionary<string, object> dictionary)
            : base(dictionary)
        {
        }

        public EvaluationVars(IDictionary<string, string> dictionary)
            : base(dictionary.ToDictionary(e => e.Key, e => (object)e.Value))
        {
        }

        public static implicit operator EvaluationVars(Dictionary<string, string> dict)
        {
            return new EvaluationVars(dict.ToDictionary(e => e.Key, e => (object)e.Value));
        }
    }
}
