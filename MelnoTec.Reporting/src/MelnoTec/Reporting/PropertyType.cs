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
        // The same values under the names the ERP plug-in uses.
        Collection = List,
        Relation = SubType,
        NullableSimple = NullableBuildIn,
        Simple = BuildIn,
    }
}
