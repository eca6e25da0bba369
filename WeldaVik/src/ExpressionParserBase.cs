/// <summary>
/// The names under which imported documents get their cloud user permissions: the rule source and
/// the metadata field that lists the users (ids separated by ';').
/// </summary>
internal static class ExpressionParserBase
{
    public const string DMSGenericUserId = "erp.cloudapi";
    public const string DMSGenericUserName = "ERP Cloud API";
    public const string CloudUserIdPrefix = "erp.cloudapi.users";
    public const string CloudUserIdSeparator = ";";
}
