/// <summary>
/// A sequence whose enumerator is read with MoveNext / GetCurrent and released with Execute.
/// </summary>
internal interface ITypedEnumerable<T>
{
    ITypedEnumerator<T> GetEnumerator();
}

internal interface ITypedEnumerator<T>
{
    bool MoveNext();

    T GetCurrent();

    /// <summary>
    /// Ends the enumeration.
    /// </summary>
    void Execute();
}
