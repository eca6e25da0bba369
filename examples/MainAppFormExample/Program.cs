// Example host for part 008: a RenlarelMainAppForm with the toolbar and a DynamicListView
// over 300 rows of varying height. Run it under Xvfb: xvfb-run -a mono MainAppFormExample.exe
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MelnoTec.Common.GUI;
using MelnoTec.Common.GUI.DynamicListView;

namespace MainAppFormExample
{
	class RowsDatasource : DynamicListDatasource
	{
		private readonly Font font = SystemFonts.DefaultFont;

		public override long NumItems
		{
			get { return 300; }
		}

		private string GetText(long item)
		{
			// item % 7 runs from 0 to 6, so each row repeats the phrase 1, 7, 13 … 37 times; for
			// example, row 10 gives 10 % 7 = 3 and 19 repeats, which makes the rows wrap to
			// different heights.
			return "Row " + item + ": " + String.Concat(Enumerable.Repeat("some text ", 1 + (int)(item % 7) * 6));
		}

		public override int GetItemHeightForWidth(long item, Graphics g, int width)
		{
			// Measures the same text in the same font that DrawItem draws, wrapped to the given
			// width and rounded up, then adds 4: DrawItem starts the text 2 pixels down, and the
			// other 2 leave room below it.
			return (int)Math.Ceiling(g.MeasureString(GetText(item), font, width).Height) + 4;
		}

		public override bool CanDrawItem(long item)
		{
			return true;
		}

		public override void DrawItem(long item, Graphics g, Rectangle rect)
		{
			g.DrawString(GetText(item), font, SystemBrushes.WindowText, new RectangleF(rect.X, rect.Y + 2, rect.Width, rect.Height));
		}
	}

	class ExampleForm : RenlarelMainAppForm
	{
		private static readonly string StateFile = Path.Combine(Path.GetTempPath(), "MainAppFormExample.state");

		public ExampleForm()
		{
			DynamicListView list = new DynamicListView();
			list.Dock = DockStyle.Fill;
			list.GridLines = true;
			list.Datasource = new RowsDatasource();
			list.SelectedItemsChanged += (s, e) => ActionLabel.Text = "Selected row " + list.SelectedItem;
			mainPanel.Controls.Add(list);

			RenlarelMainAppToolBar toolBar = new RenlarelMainAppToolBar();
			toolBar.Dock = DockStyle.Top;
			// The toolbar is added after the Fill list, so WinForms docks it first at the top and
			// the list fills only the space left below it.
			mainPanel.Controls.Add(toolBar);

			// On the first run there is no state file, so the form keeps its defaults; afterwards
			// the state written at the last closing is restored.
			if (File.Exists(StateFile))
			{
				RestoreState(File.ReadAllText(StateFile));
			}
			FormClosing += (s, e) => File.WriteAllText(StateFile, GetState());
		}
	}

	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run(new ExampleForm());
		}
	}
}
