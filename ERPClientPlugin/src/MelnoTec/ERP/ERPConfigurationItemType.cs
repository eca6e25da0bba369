namespace MelnoTec.ERP.Configuration
{
    /// <summary>
    /// Type of an application configuration parameter, sent by the server as the number "itemType".
    /// A Category holds further parameters; a SubItem is a parameter with its own sub-parameters.
    /// </summary>
    public enum ERPConfigurationItemType
    {
        Category = 0,
        SubItem = 1,
        String = 2,
        Bool = 3,
        Int = 4,
        Double = 5,
        Date = 6,
        Time = 7,
        DateTime = 8,
        MailProfile = 9,
    }
}
