namespace TorroNix.Config
{
    /// <summary>
    /// Compares, copies and converts a config value to and from its stored text.
    /// </summary>
    internal interface IConfigValueConverter<T>
    {
        bool Equal(T a, T b);
        T FromString(string value, T defaultValue);
        string ToString(T value);
        T Clone(T value);
    }
}
