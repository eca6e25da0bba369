namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// The columns a list row is read by when it leads elsewhere: the view it names (a dashboard row's Id) and the
    /// record it stands for (its __Id).
    /// </summary>
    internal static class ERPRow
    {
        public const string ViewRefKey = IdColumn.ColName;
        public const string EntityRefKey = Constants.Id;
    }

    /// <summary>
    /// Placeholder action names a menu or link hands to a list screen: the row's default action (as
    /// DashboardEntityContainer reads "default") and the virtual entry that only carries the system menu of a row.
    /// </summary>
    internal static class ERPMenuController
    {
        public const string ROW_AS_DEFAULT_ACTION = "default";
        public const string ROW_AS_SYSMENU_ACTION = "sysmenu";
    }
}
