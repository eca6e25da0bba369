namespace TorroNix.QueryItems
{
    /// <summary>A part of a built query (a statement or a group of parts) that gives its search expression.</summary>
    internal interface QueryComponent
    {
        MelnoTec.DMS.SearchExpression GetSearchExpression();
    }
}
