/*
 * Pairs a name fixed at construction with a string dictionary; since both setters are private,
 * callers change entries through the dictionary that Values returns.
 */
using System.Collections.Generic;

sealed class KeyValueBag
{
    private string name;
    /// <summary>
    /// Starts empty rather than null, so Values can be used right after construction.
    /// </summary>
    private IDictionary<string, string> values = new Dictionary<string, string>();

    public KeyValueBag(string name)
    {
        SetName(name);
    }

    internal string Name()
    {
        return name;
    }

    private void SetName(string value)
    {
        name = value;
    }

    internal IDictionary<string, string> Values()
    {
        return values;
    }

    private void SetValues(IDictionary<string, string> value)
    {
        values = value;
    }
}
