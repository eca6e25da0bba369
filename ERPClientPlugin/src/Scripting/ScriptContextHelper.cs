/*
 * Extension that copies any sequence of reference-type items into a list wrapped in JSListWrapper,
 * returning null for a null sequence.
 */
using System.Collections.Generic;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scripting
{
    internal static class ScriptContextHelper
    {
        public static JSListWrapper<T> ToJSList<T>(this IEnumerable<T> container) where T : class
        {
            return container == null ? null : new JSListWrapper<T>(container.ToList());
        }
    }
}
