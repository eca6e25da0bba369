/*
 * Holds the icon name strings for true, false and expression states.
 */
namespace MelnoTec.DMS.ClientPlugin.BAF.Themes
{
    public static class Theme
    {
        #region Icon Names
        public const string TrueIconName = "fas-check:1.0:1.0:c:DarkGreen";
        public const string FalseIconName = "fas-times:1.0:1.0:c:DarkRed";
        public const string ExpressionIconName = "ck-expr";
        #endregion
    }
}
