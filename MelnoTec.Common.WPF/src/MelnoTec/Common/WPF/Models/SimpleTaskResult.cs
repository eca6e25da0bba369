/*
 * Result codes for a finished task; Ok is an alias of OK.
 */
namespace MelnoTec.Common.WPF.Models
{
	public enum SimpleTaskResult
	{
		None,
		OK,
		Cancel,
		Abort,
		Retry,
		Ignore,
		Yes,
		No,
		// The desktop client's answers
		Ok = OK,
		Rename,
		Skip,
		Accepted,
		Info,
		Kill
	}
}
