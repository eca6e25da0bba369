using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MelnoTec.Common.GUI;
using Xunit;

namespace Program.Tests.CommonGUI
{
	[Collection("CommonGUI")]
	public class ToolBarTests
	{
		[Fact]
		public void ItemsUpdatedFollowsLayoutMinimumWidthAndDpiScaling()
		{
			using (Form form = new Form())
			{
				RenlarelMainAppToolBar toolBar = new RenlarelMainAppToolBar();
				toolBar.Items.Add(new ToolStripButton("Open"));
				int raised = 0;
				toolBar.ItemsUpdated += (s, e) => raised++;

				form.Controls.Add(toolBar);
				Assert.Equal(1, raised);

				toolBar.MinimalItemWidth = 90;
				Assert.Equal(2, raised);
				Assert.All(toolBar.Items.Cast<ToolStripItem>(), item => Assert.True(item.Width >= 90));

				toolBar.Scale(new SizeF(2, 2));
				Assert.Equal(3, raised);
				Assert.Equal(new SizeF(2, 2), toolBar.ScalingFactor);
				Assert.Equal(new Size(64, 64), toolBar.ImageScalingSize);
				Assert.All(toolBar.Items.Cast<ToolStripItem>(), item => Assert.True(item.Width >= 180));
			}
		}

		[Fact]
		public void CloseButtonClosesTheForm()
		{
			using (Form form = new Form())
			{
				RenlarelMainAppToolBar toolBar = new RenlarelMainAppToolBar();
				form.Controls.Add(toolBar);
				bool closed = false;
				form.FormClosed += (s, e) => closed = true;
				form.Show();
				Application.DoEvents();

				ToolStripItem close = toolBar.Items.Cast<ToolStripItem>().Single(item => item.Alignment == ToolStripItemAlignment.Right);
				close.PerformClick();

				Assert.True(closed);
			}
		}
	}
}
