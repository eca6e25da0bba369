namespace TorroNix.FieldManagement.Models
{
    /// <summary>
    /// How the values of a selection field are shown (stored in the field's selection configuration).
    /// </summary>
    public enum DisplayMode
    {
        TextOnly,
        ImageOnly,
        ImageAndText
    }
}
