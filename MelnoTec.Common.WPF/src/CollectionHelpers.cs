/*
 * Return the first element of a list or array, or the type's default value when it is empty; a
 * null argument throws ArgumentNullException instead of returning a default.
 */
using System;
using System.Collections.Generic;

internal static class CollectionHelpers
{
    internal static T FirstOrDefaultFromList<T>(List<T> aItems)
    {
        if (aItems == null)
        {
            throw new ArgumentNullException();
        }
        if (aItems.Count > 0)
        {
            return aItems[0];
        }
        return default(T);
    }

    internal static T FirstOrDefaultFromArray<T>(T[] aItems)
    {
        if (aItems == null)
        {
            throw new ArgumentNullException();
        }
        if (aItems.Length > 0)
        {
            return aItems[0];
        }
        return default(T);
    }
}
