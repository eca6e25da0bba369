namespace TorroNix.FieldManagement.Models
{
    /// <summary>
    /// Values follow the declaration order; a member inserted in between renumbers those after it.
    /// </summary>
    public enum ValueSortOrder
    {
        Alphanumeric,
        Custom,
        Natural
    }
}
