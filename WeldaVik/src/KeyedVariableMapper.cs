/*
 * Groups each variable set under its own key: every key maps to a one-entry dictionary holding
 * that same key, so the input {"a": v} becomes {"a": {"a": v}}, and an empty input gives an empty
 * result.
 */
using System.Collections.Generic;
using MelnoTec.Common.Expression;

sealed class KeyedVariableMapper : IGroupResolver
{
    public Dictionary<string, Dictionary<string, EvaluationVars>> GroupVariables(Dictionary<string, EvaluationVars> variables)
    {
        var combinedVariables = new Dictionary<string, Dictionary<string, EvaluationVars>>();

        foreach (var variable in variables)
        {
            combinedVariables[variable.Key] = new Dictionary<string, EvaluationVars>();
            combinedVariables[variable.Key][variable.Key] = variable.Value;
        }

        return combinedVariables;
    }

    public bool HasData()
    {
        return true;
    }
}
