/// <summary>
/// Dictionary mapping class name prefixes to their definition text.
/// </summary>
internal sealed class StringMap : System.Collections.Generic.Dictionary<string, string>
{
    public StringMap()
    {
    }
}
