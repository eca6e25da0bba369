/// <summary>
/// Names the source of the credential rules: its user id, its display name and the key of the
/// field that lists the cloud user ids.
/// </summary>
sealed class RulesSource
{
    /// <summary>
    /// The three values are stored independently; nothing ties or checks them against each other.
    /// </summary>
    private string name;
    private string displayName;
    private string usersFieldKey;

    public string GetName()
    {
        return name;
    }

    public void SetName(string value)
    {
        name = value;
    }

    public string GetDisplayName()
    {
        return displayName;
    }

    public void SetDisplayName(string value)
    {
        displayName = value;
    }

    public string GetUsersFieldKey()
    {
        return usersFieldKey;
    }

    public void SetUsersFieldKey(string value)
    {
        usersFieldKey = value;
    }
}
