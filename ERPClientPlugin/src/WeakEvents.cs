/*
 * Holds reflection helpers for weak-event wiring: one checks that a source delegate is bound to an
 * object instance, and the other creates an instance of a closed generic type.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    ////--------------------------------------------------------------------------
    #region --- public class WeakEvents ---
    ////--------------------------------------------------------------------------
    internal static class WeakEvents
    {
        ////----------------------------------------------
        static void CheckForStaticOrNull(Delegate source, Delegate target)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            // A static method or a delegate without a Target has no instance to track, so it is
            // rejected just like null.
            if (source.Method.IsStatic || source.Target == null)
                throw new ArgumentException("'source' should track an instance.", "source");
        }
        static object Construct(Type genericTypeImpl, Type[] genericTypeImplParams, Type[] constructorParamTypes, object[] constructorParamValues)
        {
            var type = genericTypeImpl.MakeGenericType(genericTypeImplParams);

            // constructorParamTypes must match a public constructor of the closed type, and
            // constructorParamValues must follow the same order.
            return type.GetConstructor(constructorParamTypes).Invoke(constructorParamValues);
        }
    }
    //    --- public class WeakEvents --- //
    #endregion
}
