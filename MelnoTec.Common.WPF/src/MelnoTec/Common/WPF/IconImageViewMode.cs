/*
 * Defines three view modes, numbered 0, 1 and 2 by declaration order.
 */
namespace MelnoTec.Common.WPF
{
    public enum IconImageViewMode
    {
        PreferIcon,
        PreferImage,
        IconOverImage
    }
}
