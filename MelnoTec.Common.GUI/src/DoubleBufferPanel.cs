/*
 * Panel that removes itself from Tab navigation; its CreateParams override returns the base
 * parameters unchanged.
 */
using System.Windows.Forms;

namespace MelnoTec.Common.GUI
{
	public class DoubleBufferPanel : Panel
	{
		public DoubleBufferPanel()
		{
			TabStop = false;
		}

		protected override CreateParams CreateParams
		{
			get
			{
				return base.CreateParams;
			}
		}
	}
}
