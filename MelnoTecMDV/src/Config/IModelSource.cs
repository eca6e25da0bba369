namespace TorroNix.Config
{
    /// <summary>
    /// A config value that a <see cref="ModelValue{T}"/> edits a copy of.
    /// </summary>
    internal interface IModelSource<T>
    {
        T Value { get; set; }
        T DefaultValue { get; }
        bool CanModify { get; }
        bool Equal(T a, T b);
        T Clone(T value);
    }
}
