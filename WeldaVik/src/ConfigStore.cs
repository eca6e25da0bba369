/// <summary>
/// The workflow caption of a mail job's processor: the name, an expression over a mail's
/// variables, under which a received mail is stored (the job's setting WorkflowCaption).
/// </summary>
internal sealed class ConfigStore
{
    private string workflowCaption;

    public string GetWorkflowCaption()
    {
        return workflowCaption;
    }

    public void SetWorkflowCaption(string value)
    {
        workflowCaption = value;
    }
}
