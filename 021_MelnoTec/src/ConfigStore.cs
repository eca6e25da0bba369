/// <summary>
/// The workflow caption: the name, an expression over a mail's variables, under which a received
/// mail is stored.
/// </summary>
internal static class ConfigStore
{
    private static string workflowCaption;

    public static string GetWorkflowCaption()
    {
        return workflowCaption;
    }

    public static void SetWorkflowCaption(string value)
    {
        workflowCaption = value;
    }
}
