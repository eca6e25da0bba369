internal static partial class IconRegistry
{
    /// <summary>
    /// Shared static array; it stays null until assigned, and any code in this assembly may replace
    /// it.
    /// </summary>
    public static MelnoTec.Common.WPF.IconInfo[] Icons;
}
