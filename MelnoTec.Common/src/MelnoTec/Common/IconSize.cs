/*
 * Icon sizes stored as uint: Large 0, Small 1, XLarge 2.
 */
namespace MelnoTec.Common
{
	public enum IconSize : uint { Large = 0, Small = 1, XLarge = 2 }
}
