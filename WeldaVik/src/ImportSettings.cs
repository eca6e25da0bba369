/*
 * Carries the option values that DmsImportTask copies from its CacheSettings before creating a
 * PacImporter. Every value starts as null or false until its setter runs. Most setters are
 * internal; SetReplaceExisting and SetCulture are public.
 */
using MelnoTec.Common;
using MelnoTec.Common.Expression;
using MelnoTec.DMS.Connection.DMSXImport;

/// <summary>
/// Eine detaillierte Darstellung der Konfiguration für das Feature "Import".
/// </summary>
sealed class ImportSettings
{
    /// <summary>
    /// Holds a DateRangeFilter; DmsImportTask fills it from CacheSettings.GetPageLimits.
    /// </summary>
    private DateRangeFilter connection;
    private string host;
    private string database;
    private bool useSecureConnection;
    private bool allowOverwrite;
    private bool includeArchived;
    private bool skipErrors;
    /// <summary>
    /// DmsImportTask fills this from CacheSettings.GetLabel.
    /// </summary>
    private string password;
    private bool replaceExisting;
    /// <summary>
    /// Kept as text; DmsImportTask stores the ToString of CacheSettings.GetPageKind.
    /// </summary>
    private string culture;

    public DateRangeFilter Connection()
    {
        return connection;
    }

    internal void SetConnection(DateRangeFilter value)
    {
        connection = value;
    }

    public string Host()
    {
        return host;
    }

    internal void SetHost(string value)
    {
        host = value;
    }

    public string Database()
    {
        return database;
    }

    internal void SetDatabase(string value)
    {
        database = value;
    }

    public bool UseSecureConnection()
    {
        return useSecureConnection;
    }

    internal void SetUseSecureConnection(bool value)
    {
        useSecureConnection = value;
    }

    public bool AllowOverwrite()
    {
        return allowOverwrite;
    }

    internal void SetAllowOverwrite(bool value)
    {
        allowOverwrite = value;
    }

    public bool IncludeArchived()
    {
        return includeArchived;
    }

    internal void SetIncludeArchived(bool value)
    {
        includeArchived = value;
    }

    public bool SkipErrors()
    {
        return skipErrors;
    }

    internal void SetSkipErrors(bool value)
    {
        skipErrors = value;
    }

    public string Password()
    {
        return password;
    }

    internal void SetPassword(string value)
    {
        password = value;
    }

    public bool ReplaceExisting()
    {
        return replaceExisting;
    }

    public void SetReplaceExisting(bool value)
    {
        replaceExisting = value;
    }

    public string Culture()
    {
        return culture;
    }

    public void SetCulture(string value)
    {
        culture = value;
    }
}
