using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Exceptions;
using System.Collections.Generic;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Extension helpers that resolve the nullable compiler switches in CriteriaCompilerAuxSettings
    /// to the library defaults when they are unset.
    /// </summary>
    /// <summary>
    /// Compiles a criteria into a lambda over the described object (an entity type or an expando),
    /// with the plug-in's custom functions from the settings' AdditionalFunctions.
    /// </summary>
    static class CustomCriteriaCompilerCore
    {
        public static System.Linq.Expressions.LambdaExpression Compile(CriteriaCompilerDescriptor descriptor, CriteriaCompilerAuxSettings aux, CriteriaOperator criteria)
        {
            return descriptor.ToLambda(criteria, aux);
        }
    }

    static class CustomCriteriaCompilerCoreHelpers
    {
        public static bool GetActiveCheckedMath(this CriteriaCompilerAuxSettings aux)
        {
            bool? checkedMath = aux.CheckedMath;
            // An unset value falls back to the static default, so null never reaches callers as
            // false.
            if (!checkedMath.HasValue)
            {
                return CriteriaCompilerAuxSettings.DefaultCheckedMath;
            }
            else
            {
                return checkedMath.GetValueOrDefault();
            }
        }
        public static bool GetActiveIs3ValuedLogic(this CriteriaCompilerAuxSettings aux)
        {
            bool? is3ValuedLogic = aux.Is3ValuedLogic;
            // Same fallback as above: null means "use the default", not "off".
            if (!is3ValuedLogic.HasValue)
            {
                return CriteriaCompilerAuxSettings.DefaultIs3ValuedLogic;
            }
            else
            {
                return is3ValuedLogic.GetValueOrDefault();
            }
        }
    }
}
