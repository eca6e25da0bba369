/*
 * Orders pairs lexicographically: First decides, and Second is compared only on a tie, so (1, "b")
 * sorts before (2, "a") and (1, "a") before (1, "b").
 */
using System;

internal sealed class ComparablePair<T0, T1> : IComparable, IComparable<ComparablePair<T0, T1>>
    where T0 : IComparable<T0>
    where T1 : IComparable<T1>
{
    public T1 Second;
    public T0 First;

    public ComparablePair(T0 first, T1 second)
    {
        this.First = first;
        this.Second = second;
    }

    public int CompareTo(ComparablePair<T0, T1> other)
    {
        int nResult = 0;
        nResult = this.First.CompareTo(other.First);
        if (nResult != 0)
        {
            return nResult;
        }

        return this.Second.CompareTo(other.Second);
    }

    /// <summary>
    /// Any value that is not a ComparablePair with the same type arguments, null included, raises
    /// ArgumentException instead of being ordered.
    /// </summary>
    public int CompareTo(object value)
    {
        if (value is ComparablePair<T0, T1>)
        {
            ComparablePair<T0, T1> typedValue = (ComparablePair<T0, T1>)value;
            return this.CompareTo(typedValue);
        }
        else
            throw new ArgumentException("Invalid value object!");
    }
}
