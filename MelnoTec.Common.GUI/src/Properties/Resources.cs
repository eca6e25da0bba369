// Stand-in for the designer-generated resources of this library, which were not shipped:
// blank placeholder images for banner, logo and tb_close, and the close button's caption.
using System.Drawing;

namespace MelnoTec.Common.GUI.Properties
{
	internal static class Resources
	{
		internal static Bitmap banner
		{
			get { return new Bitmap(760, 16); }
		}

		internal static Bitmap logo
		{
			get { return new Bitmap(769, 80); }
		}

		internal static Bitmap tb_close
		{
			get { return new Bitmap(32, 32); }
		}

		internal static string e_Close
		{
			get { return "Close"; }
		}
	}
}
