namespace MelnoTec.SME
{
    /// <summary>
    /// Names of the system icons (see <see cref="MelnoTec.Common.WPF.Icons"/>) that the code refers
    /// to.
    /// </summary>
    public static class Icon
    {
        public const string EmptyIcon = "EmptyIcon";
        public const string ExclamationMark = "ExclamationMark";
    }
}
