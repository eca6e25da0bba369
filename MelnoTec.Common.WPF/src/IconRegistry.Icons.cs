/// <summary>
/// The other half of IconRegistry: the system icons the code names, registered by the Icons class
/// on first use. Paths are in a 16 x 16 box.
/// </summary>
internal static partial class IconRegistry
{
    static IconRegistry()
    {
        Icons = new[]
        {
            new MelnoTec.Common.WPF.IconInfo(MelnoTec.SME.Icon.ExclamationMark)
            {
                Path = "M 7,1 L 9,1 L 8.6,11 L 7.4,11 Z M 7,13 L 9,13 L 9,15 L 7,15 Z",
                Width = 16,
                Height = 16,
            },
        };
    }
}
