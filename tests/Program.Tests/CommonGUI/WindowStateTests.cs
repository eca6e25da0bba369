using System.Drawing;
using System.Windows.Forms;
using MelnoTec.Common.GUI;
using Xunit;

namespace Program.Tests.CommonGUI
{
	// Windows Forms needs a display: run under xvfb-run (as .ci/run does).
	[Collection("CommonGUI")]
	public class WindowStateTests
	{
		[Fact]
		public void NormalWindowComesBackWithItsBounds()
		{
			using (RenlarelMainAppForm saved = new RenlarelMainAppForm())
			using (RenlarelMainAppForm restored = new RenlarelMainAppForm())
			{
				saved.Location = new Point(100, 120);
				saved.Size = new Size(500, 400);

				Assert.True(restored.RestoreState(saved.GetState()));

				Assert.Equal(FormWindowState.Normal, restored.WindowState);
				Assert.Equal(new Rectangle(100, 120, 500, 400), restored.Bounds);
				Assert.Equal(saved.GetState(), restored.GetState());
			}
		}

		[Fact]
		public void MaximizedWindowComesBackMaximizedOverItsNormalBounds()
		{
			using (RenlarelMainAppForm saved = new RenlarelMainAppForm())
			using (RenlarelMainAppForm restored = new RenlarelMainAppForm())
			{
				saved.Location = new Point(100, 120);
				saved.Size = new Size(500, 400);
				saved.WindowState = FormWindowState.Maximized;

				Assert.True(restored.RestoreState(saved.GetState()));

				Assert.Equal(FormWindowState.Maximized, restored.WindowState);
				restored.WindowState = FormWindowState.Normal;
				Assert.Equal(new Rectangle(100, 120, 500, 400), restored.Bounds);
			}
		}

		[Fact]
		public void StateOfAnotherVersionOrOffEveryScreenIsRefused()
		{
			using (RenlarelMainAppForm form = new RenlarelMainAppForm())
			{
				form.Location = new Point(100, 120);
				form.Size = new Size(500, 400);
				string[] fields = form.GetState().Split(',');

				fields[0] = "V0";
				Assert.False(form.RestoreState(string.Join(",", fields)));
				Assert.False(form.RestoreState(null));
				Assert.Equal(new Rectangle(100, 120, 500, 400), form.Bounds);

				// Off every screen: the size is taken, the location is kept.
				string version = form.GetState().Split(',')[0];
				Assert.True(form.RestoreState(version + ",NORMAL,20000,20000,300,200"));
				Assert.Equal(new Rectangle(100, 120, 300, 200), form.Bounds);
			}
		}
	}
}
