/*
 * Reports whether an array has any elements, throwing when the array itself is null.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Helper methods for arrays.
/// </summary>
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
internal static class ArrayHelper
{

	internal static bool HasElements<T>(T[] strs)
	{
		if (strs == null)
		{
			throw new ArgumentNullException();
		}
		return strs.Length != 0;
	}
}
