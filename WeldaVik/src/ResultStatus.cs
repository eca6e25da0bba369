/// <summary>
/// How an item's import ended.
/// </summary>
internal enum ResultStatus
{
    Success,
    Ok = Success,
    Error,
    Failed,
    Critical,
    System,
    UserError
}
