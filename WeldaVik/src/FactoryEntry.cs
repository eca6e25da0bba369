/*
 * Holds a key, a description and a factory delegate that builds a Schedule from a name and a
 * configuration, each read and written through plain accessor methods.
 */
using MelnoTec.Common;

sealed class FactoryEntry
{
    private string key;
    private string description;
    private ItemFactory factory;

    public string Key()
    {
        return key;
    }

    public void SetKey(string value)
    {
        key = value;
    }

    public string Description()
    {
        return description;
    }

    public void SetDescription(string value)
    {
        description = value;
    }

    public ItemFactory Factory()
    {
        return factory;
    }

    public void SetFactory(ItemFactory value)
    {
        factory = value;
    }

    internal delegate Schedule ItemFactory(string name, IConfig config);
}
