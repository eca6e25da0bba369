using System;

namespace MelnoTec.Common.GUI
{
	public partial class RenlarelMainAppForm
	{
		// The fields of the state string that GetState writes. RestoreState upper-cases each
		// field before comparing, so the values are upper case.
		private const String VERSION_STR = "V1";
		private const String WINDOW_STATE_MAXIMIZED = "MAXIMIZED";
		private const String WINDOW_STATE_NORMAL = "NORMAL";
		private const String STATE_SEPARATOR = ",";
	}
}
