namespace MelnoTec.Reporting
{
    /// <summary>
    /// Values follow the declaration order, so List is 0 and BuildIn is 3.
    /// </summary>
    public enum PropertyType
    {
        List,
        SubType,
        NullableBuildIn,
        BuildIn,
    }
}
