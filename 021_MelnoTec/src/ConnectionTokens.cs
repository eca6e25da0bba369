/// <summary>
/// Holds three connection tokens.
/// </summary>
sealed class ConnectionTokens
{
    /// <summary>
    /// The three tokens are stored independently; nothing ties or checks them against each other.
    /// </summary>
    private string primary;
    private string secondary;
    private string tertiary;

    public string GetPrimary()
    {
        return primary;
    }

    public void SetPrimary(string value)
    {
        primary = value;
    }

    public string GetSecondary()
    {
        return secondary;
    }

    public void SetSecondary(string value)
    {
        secondary = value;
    }

    public string GetTertiary()
    {
        return tertiary;
    }

    public void SetTertiary(string value)
    {
        tertiary = value;
    }
}
