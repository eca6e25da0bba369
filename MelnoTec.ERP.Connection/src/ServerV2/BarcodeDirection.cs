namespace MelnoTec.ERP.Connection.ServerV2
{
    using System.Reflection;

    /// <summary>
    /// Filenames must still be public
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal enum BarcodeDirection
    {
        /// <summary>
        /// Implicit values 0 to 3 match the public BarcodeDirection.
        /// </summary>
        LeftToRight,
        TopToBottom,
        RightToLeft,
        BottomToTop
    }
}
