using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using MelnoTec.Common.GUI.DynamicListView;
using Xunit;

namespace Program.Tests.CommonGUI
{
	[Collection("CommonGUI")]
	public class DynamicListViewTests
	{
		// The Fixed3D border: GetItemAt counts from inside it.
		private const int Border = 2;

		/// <summary>Rows of 20, 30 and 40 pixels at a width of 200, growing as the width shrinks;
		/// remembers where each row was drawn (in the list's coordinates).</summary>
		private class Rows : DynamicListDatasource
		{
			private readonly long count;
			public readonly Dictionary<long, Rectangle> Drawn = new Dictionary<long, Rectangle>();
			public int Width;

			public Rows(long count)
			{
				this.count = count;
			}

			public override long NumItems
			{
				get { return count; }
			}

			public int HeightAt(long item, int width)
			{
				return (int)((20 + item % 3 * 10) * 200 / width);
			}

			public override int GetItemHeightForWidth(long item, Graphics g, int width)
			{
				Width = width;
				return HeightAt(item, width);
			}

			public override bool CanDrawItem(long item)
			{
				return true;
			}

			public override void DrawItem(long item, Graphics g, Rectangle rect)
			{
				Drawn[item] = new Rectangle((int)g.Transform.OffsetX, (int)g.Transform.OffsetY, rect.Width, rect.Height);
			}
		}

		private class List : DynamicListView
		{
			public Dictionary<long, Rectangle> PaintRows()
			{
				Rows rows = (Rows)Datasource;
				// The first paint may show the scrollbar and so change the width: paint twice.
				for (int i = 0; i < 2; i++)
				{
					rows.Drawn.Clear();
					using (Bitmap bitmap = new Bitmap(Width, Height))
					using (Graphics g = Graphics.FromImage(bitmap))
					{
						OnPaint(new PaintEventArgs(g, ClientRectangle));
					}
				}
				return rows.Drawn;
			}

			public void Wheel(int delta)
			{
				OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 0, 0, delta));
			}

			public void Press(Keys key)
			{
				OnKeyDown(new KeyEventArgs(key));
			}

			public void ClickAt(int y)
			{
				OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 10, y, 0));
			}
		}

		private static List ShowList(Form form, long count)
		{
			List list = new List();
			list.Size = new Size(204, 204);
			list.Datasource = new Rows(count);
			form.ClientSize = new Size(300, 300);
			form.Controls.Add(list);
			form.Show();
			Application.DoEvents();
			return list;
		}

		// 50 rows are laid out with exact heights, 300 rows virtually.
		[Theory]
		[InlineData(50)]
		[InlineData(300)]
		public void ItemAtAPointIsTheRowDrawnThereAfterScrolling(long count)
		{
			using (Form form = new Form())
			{
				List list = ShowList(form, count);
				list.Wheel(-600);
				Dictionary<long, Rectangle> drawn = list.PaintRows();

				Assert.DoesNotContain(0L, drawn.Keys);
				Assert.True(drawn.Count > 3);
				foreach (KeyValuePair<long, Rectangle> row in drawn)
				{
					int top = row.Value.Top - Border, bottom = row.Value.Bottom - 1 - Border;
					if (top >= 0) Assert.Equal(row.Key, list.GetItemAt(top));
					if (bottom < list.Height - 2 * Border) Assert.Equal(row.Key, list.GetItemAt(bottom));
				}
			}
		}

		[Theory]
		[InlineData(50)]
		[InlineData(300)]
		public void RowHeightsFollowTheWidth(long count)
		{
			using (Form form = new Form())
			{
				List list = ShowList(form, count);
				Rows rows = (Rows)list.Datasource;
				list.PaintRows();
				int wide = rows.Width;
				Assert.Equal(2, list.GetItemAt(rows.HeightAt(0, wide) + rows.HeightAt(1, wide)));

				list.Width -= 100;
				Dictionary<long, Rectangle> drawn = list.PaintRows();

				Assert.Equal(wide - 100, rows.Width);
				Assert.All(drawn, row => Assert.Equal(rows.HeightAt(row.Key, rows.Width), row.Value.Height));
				Assert.Equal(1, list.GetItemAt(rows.HeightAt(0, rows.Width) + rows.HeightAt(1, rows.Width) - 1));
			}
		}

		[Theory]
		[InlineData(50)]
		[InlineData(300)]
		public void ADownKeyWithNothingSelectedAtTheEndSelectsTheLastRow(long count)
		{
			using (Form form = new Form())
			{
				List list = ShowList(form, count);
				list.PaintRows();
				list.Wheel(-1000000);
				list.Press(Keys.Down);
				Assert.Equal(count - 1, list.SelectedItem);
			}
		}

		[Theory]
		[InlineData(50)]
		[InlineData(300)]
		public void ClickAndKeysSelectAndRaiseSelectedItemsChanged(long count)
		{
			using (Form form = new Form())
			{
				List list = ShowList(form, count);
				List<long> changes = new List<long>();
				list.SelectedItemsChanged += (s, e) => changes.Add(list.SelectedItem);
				Dictionary<long, Rectangle> drawn = list.PaintRows();

				list.ClickAt(drawn[1].Bottom - 1);
				list.ClickAt(drawn[1].Top);
				list.ClickAt(drawn[2].Top);
				Assert.Equal(new long[] { 1, 2 }, changes);

				changes.Clear();
				list.Press(Keys.Down);
				list.Press(Keys.End);
				Assert.Equal(count - 1, list.GetItemAt(list.Height - 2 * Border - 1));
				list.Press(Keys.Down);
				list.Press(Keys.Up);
				list.Press(Keys.Home);
				Assert.Equal(0, list.GetItemAt(0));
				Assert.Equal(new long[] { 3, count - 1, count - 2, 0 }, changes);
			}
		}
	}
}
