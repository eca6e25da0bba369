/*
 * Shows a scrollable list whose items come from a DynamicListDatasource: the datasource supplies
 * the count and the heights, and paints each item, while items it cannot draw yet get an animated
 * spinner. With 1 to 100 items the heights are cached as running totals and scrolling is pixel
 * based. Otherwise the list is virtual: intScrollValue gives every item DefaultItemHeight*100
 * units, and one "anchor" item is placed from that value and its neighbours are stacked above and
 * below it. Each paint runs RecalculateLayout and then DrawItems, which may show or hide the
 * scrollbar and lay out again. UpdateVScrollBar and UpdateIntScrollValue keep the scrollbar and
 * intScrollValue in step. Mouse and keys select through GetItemAt and EnsureVisible.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Timers;
using Timer = System.Timers.Timer;

namespace MelnoTec.Common.GUI.DynamicListView
{
	[System.ComponentModel.ToolboxItem(true)]
	public class DynamicListView : System.Windows.Forms.Control
	{
		#region Internal Variables
		/// <summary>
		/// Backing field for DefaultItemHeight; the unit for virtual scrolling and the fallback
		/// height of items the datasource cannot size.
		/// </summary>
		private int mItemHeight;
		/// <summary>
		/// Frame counter for the spinner; each timer tick advances it by one, which rotates which
		/// spoke is drawn darkest.
		/// </summary>
		private int mSpinning = 0;
		/// <summary>
		/// One-shot timer that advances the spinner; DrawItems and DrawItemsNonVirtual start it
		/// again after every paint that drew a spinner.
		/// </summary>
		private Timer mSpinningEvent;
		/// <summary>
		/// Item count cached from the datasource at the last layout; a difference from
		/// Datasource.NumItems makes OnPaint lay out again.
		/// </summary>
		private long mNumItems = 0;
		/// <summary>
		/// Virtual scroll range, mNumItems*DefaultItemHeight*100; for example 1000 items of height
		/// 20 give 2,000,000.
		/// </summary>
		private long mScrollMax = 0;
		/// <summary>
		/// Scroll position in the same units as mScrollMax, from 0 up to about mScrollMax; the
		/// scrollbar value is derived from it.
		/// </summary>
		private long intScrollValue;
		/// <summary>
		/// Border thickness in pixels (0, 1 or 2) set by the BorderStyle setter; used to inset
		/// clientArea and the scrollbar.
		/// </summary>
		private int borderWidth = 2;
		/// <summary>
		/// Index of the selected item, or -1 when nothing is selected.
		/// </summary>
		private long mSelectedItem = -1;
		private System.Windows.Forms.BorderStyle mBorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
		private bool mHotTracking;
		private bool mHoverSelection;
		private bool mGridLines = false;
		private bool mUseVisualStyles = true;
		private bool mHideSelection = true;

		private bool mScrollUp;
		/// <summary>
		/// Area inside the border and left of a visible scrollbar where items are painted; rebuilt
		/// by RecalculateLayout, and item coordinates are relative to its top.
		/// </summary>
		internal Rectangle clientArea;
		private Color mItemSelectedColor = SystemColors.Highlight;
		private SolidBrush mItemHotBrush = new SolidBrush(Color.WhiteSmoke);
		private Pen mGridLinePen = new Pen(Color.WhiteSmoke);
		/// <summary>
		/// Texture brush made from BackgroundImage in OnBackgroundImageChanged; DrawBackground
		/// moves it so the image scrolls with the items.
		/// </summary>
		private TextureBrush backgroundBrush;
		private VScrollBar vScrollBar1;
		private DynamicListDatasource mDatasource;
		/// <summary>
		/// Running totals of item heights (entry i is the bottom edge of item i), present only for
		/// lists of 1 to 100 items; null selects the virtual layout.
		/// </summary>
		private int[] mItemSizes;
		private EventHandler mSelectedItemsChanged;
		private EventHandler mItemDoubleClicked;
		#endregion
		#region Public Methods / Constructors
		public DynamicListView()
		{
			InitializeControl();
		}
		#endregion

		#region Public Properties
		[Category("Appearance"), Description("The default background color of items in the list."), DefaultValue(typeof(Color), "Window")]
		public override Color BackColor
		{
			get { return base.BackColor; }
			// The base setter raises BackColorChanged, whose override repaints the item area.
			set { 
				base.BackColor = value;
			}
		}

		[Category("Appearance"), Description("Specifies whether the control will attempt to use Visual Styles when rendering the control."), DefaultValue(true)]
		public bool VisualStyles
		{
			get { return mUseVisualStyles; }
			set
			{
				if (mUseVisualStyles != value)
				{
					mUseVisualStyles = value;
					BorderStyle = BorderStyle;
				}
			}
		}

		[Category("Appearance"), Description("Specifies what style border the control has."), DefaultValue(typeof(BorderStyle), "Fixed3D")]
		public BorderStyle BorderStyle
		{
			get { return mBorderStyle; }
			set
			{
				if (this.mBorderStyle == value)
				{
					return;
				}

				this.mBorderStyle = value;

				// Visual styles paint their own border, so the same 2 pixel inset as Fixed3D is
				// reserved for it.
				if (IsVisualStylesEnabled() || this.mBorderStyle == BorderStyle.Fixed3D)
				{
					this.borderWidth = 2;
				}
				else if (this.mBorderStyle == BorderStyle.FixedSingle)
				{
					this.borderWidth = 1;
				}
				else
				{
					this.borderWidth = 0;
				}
				
				Invalidate();
			}
		}

		[Category("Behavior"), Description("Enables item tracking, highlighting the item gray when the mouse hovers over it."), DefaultValue(false)]
		public bool ItemTracking
		{
			get { return this.mHotTracking; }
			set
			{
				mHotTracking = value;
			}
		}
		[Category("Appearance"), Description("Specifies the color used for item hot-tracking."), DefaultValue(typeof(Color), "WhiteSmoke")]
		public Color ItemTrackingColor
		{
			get { return this.mItemHotBrush.Color; }
			set
			{
				mItemHotBrush.Color = value;
			}
		}


		[Category("Appearance"), Description("Specifies the color used for selected items."), DefaultValue(typeof(Color), "Highlight")]
		public Color ItemSelectedColor
		{
			get { return this.mItemSelectedColor; }
			set
			{
				mItemSelectedColor = value;
			}
		}

		[Category("Appearance"), Description("Specifies the color used for grid lines."), DefaultValue(typeof(Color), "WhiteSmoke")]
		public Color GridLineColor
		{
			get { return this.mGridLinePen.Color; }
			set
			{
				mGridLinePen.Color = value;
			}
		}


		/// <summary>
		/// The constructor sets the height to 20.
		/// </summary>
		[Category("Appearance"), Description("The default item height for items."), DefaultValue(17)]
		public int DefaultItemHeight
		{
			get { return this.mItemHeight; }
			set
			{
				if (this.mItemHeight == value)
				{
					return;
				}

				this.mItemHeight = value;
				Invalidate();
			}
		}

		[Category("Behavior"), Description("Specifies whether and which grid lines to show."), DefaultValue(false)]
		public bool GridLines
		{
			get { return this.mGridLines; }
			set
			{
				if (this.mGridLines == value)
				{
					return;
				}
				this.mGridLines = value;
				this.Invalidate();
			}
		}


		[Category("Behavior"), Description("Determines whether to hide the selected items when the control looses focus."), DefaultValue(true)]
		public bool HideSelection
		{
			get { return this.mHideSelection; }
			set
			{
				if (this.mHideSelection != value)
				{
					this.mHideSelection = value;

					this.Invalidate();
				}
			}
		}

		[Category("Behavior"), Description("Determines whether to automatically select a item when the mouse is hovered over it for a short time."), DefaultValue(false)]
		public bool HoverSelection
		{
			get { return this.mHoverSelection; }
			set
			{
				this.mHoverSelection = value;
			}
		}		
		
		#region Browsable(false)
		[Browsable(false)]
		public DynamicListDatasource Datasource
		{
			get
			{
				return this.mDatasource;
			}
			set
			{
				// Detach from the previous datasource before swapping so its ValuesChanged no
				// longer repaints this control.
				if (this.mDatasource != null)
				{
					mDatasource.ValuesChanged -= OnDatasourceValuesChanged;
				}
				this.mDatasource = value;
				// A new datasource starts scrolled to the top.
				intScrollValue = 0;
				if (this.mDatasource != null)
				{
					mDatasource.ValuesChanged += OnDatasourceValuesChanged;
				}
				Invalidate();

			}
		}

		[Browsable(false)]
		public long SelectedItem
		{
			get { return this.mSelectedItem; }
			set
			{
				// SelectedItemsChanged fires only on a real change, but the control repaints on
				// every assignment.
				if (this.mSelectedItem != value)
				{
					this.mSelectedItem = value;
					EventHandler handler = this.mSelectedItemsChanged;

					if (handler != null)
					{
						handler(this, EventArgs.Empty);
					}
				}
				Invalidate();
			}
		}

		#endregion

		#endregion

		#region Private Methods
		private long GetScrollValue()
		{
			// Index of the anchor item: the whole number of item spans in intScrollValue, capped
			// at the last index. With height 20 and intScrollValue 4500 this gives 4500/2000 = 2.
			return Math.Min(intScrollValue/(this.DefaultItemHeight*100), mNumItems-1);

		}
		private double GetScrollMod()
		{
			// Fraction of the whole virtual range scrolled, 0.0 at the top and 1.0 at mScrollMax.
			return ((double)intScrollValue) / mScrollMax;
		}
		private double GetScrollOffset()
		{
			// Fraction of the anchor item already scrolled past. With height 20 and intScrollValue
			// 4500, the remainder 500 of 2000 gives 0.25. Capping at mScrollMax-1 keeps the last
			// item from wrapping to 0.
			return Math.Min(intScrollValue, mScrollMax - 1) % (this.DefaultItemHeight * 100) / (double)(this.DefaultItemHeight * 100.0);
		}
		internal bool IsVisualStylesEnabled()
		{
			// Visual styles are used only at run time, never in the designer, and only when both
			// the property and the application allow them.
			return VisualStyles & (!this.DesignMode && Application.RenderWithVisualStyles);
		}
		private void InitializeControl()
		{
			// UserPaint, Opaque and AllPaintingInWmPaint leave all painting, background included,
			// to OnPaint, and double buffering removes flicker from the many small fills.
			SetStyle(
				  ControlStyles.ContainerControl
				  | ControlStyles.UserPaint
				  | ControlStyles.Opaque
				  | ControlStyles.ResizeRedraw
				  | ControlStyles.Selectable
				  | ControlStyles.UserMouse
				  | ControlStyles.AllPaintingInWmPaint
				  | ControlStyles.DoubleBuffer
				  | ControlStyles.OptimizedDoubleBuffer, true);
			this.BackColor = SystemColors.Window;
			mItemHeight = 20;
			// The scrollbar is a hidden child at first; DrawItems shows it once the items overflow
			// clientArea.
			vScrollBar1 = new VScrollBar();
			vScrollBar1.Parent = this;
			vScrollBar1.Minimum = 0;
			vScrollBar1.Maximum = 0;
			vScrollBar1.SmallChange = DefaultItemHeight;
			vScrollBar1.Hide();
			// ValueChanged carries scrollbar moves back into intScrollValue through OnScroll.
			vScrollBar1.ValueChanged += this.OnScroll;
			vScrollBar1.Scroll += vScrollBar1_Scroll;
			RecalculateLayout();
			mSpinningEvent = new Timer();
			mSpinningEvent.Interval = 80;
			mSpinningEvent.Elapsed += Tick;
			// SynchronizingObject marshals Elapsed onto the UI thread, so Tick may call Invalidate
			// directly.
			mSpinningEvent.SynchronizingObject = this;
			// With AutoReset off the timer fires once per start, so the animation stops as soon as
			// a paint draws no spinner.
			mSpinningEvent.AutoReset = false;
		}
		#region Events
		public event EventHandler SelectedItemsChanged
		{
			// Lock-free subscribe: read the delegate, combine the handler in, and swap only if no
			// other thread changed the field meanwhile, retrying otherwise.
			add {
				EventHandler prevHandler;
				EventHandler handler = this.mSelectedItemsChanged;

				do
				{
					prevHandler = handler;
					EventHandler newHandler = (EventHandler)Delegate.Combine(prevHandler, value);
					handler = System.Threading.Interlocked.CompareExchange(ref this.mSelectedItemsChanged, newHandler, prevHandler);
				}

				while (handler != prevHandler);
			}
			// Same compare-and-swap retry as add, using Delegate.Remove.
			remove {
				EventHandler prevHandler;
				EventHandler handler = this.mSelectedItemsChanged;

				do
				{
					prevHandler = handler;
					EventHandler newHandler = (EventHandler)Delegate.Remove(prevHandler, value);
					handler = System.Threading.Interlocked.CompareExchange(ref this.mSelectedItemsChanged, newHandler, prevHandler);
				}

				while (handler != prevHandler);
			  
			}
		}
		private void Tick(object sender, ElapsedEventArgs e)
		{
			// Wraps to 0 instead of overflowing; DrawSpin only uses the value modulo 12.
			this.mSpinning = mSpinning == Int32.MaxValue ? 0 : mSpinning+1;
			Invalidate();
		}

		#region ItemDoubleClick
		public event EventHandler ItemDoubleClick
		{
			add {
				EventHandler prevHandler;
				EventHandler handler = this.mItemDoubleClicked;

				do
				{
					prevHandler = handler;
					EventHandler newHandler = (EventHandler)Delegate.Combine(prevHandler, value);
					handler = System.Threading.Interlocked.CompareExchange(ref this.mItemDoubleClicked, newHandler, prevHandler);
				}

				while (handler != prevHandler);
			}
			remove {
				EventHandler prevHandler;
				EventHandler handler = this.mItemDoubleClicked;

				do
				{
					prevHandler = handler;
					EventHandler newHandler = (EventHandler)Delegate.Remove(prevHandler, value);
					handler = System.Threading.Interlocked.CompareExchange(ref this.mItemDoubleClicked, newHandler, prevHandler);
				} 

				while (handler != prevHandler);
			}
		}
		#endregion
		#endregion
		#endregion

		#region Overrides
		/// <summary>
		/// Left empty because OnPaint fills the background itself through DrawBackground.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
		}
		protected override void OnPaint(PaintEventArgs e)
		{

			// Count changes force a layout. In the non-virtual mode every paint lays out again, so
			// item heights follow any datasource changes.
			if ((Datasource!=null && mNumItems != Datasource.NumItems) || mItemSizes!=null)
			{
				RecalculateLayout();
			}

			Graphics g = e.Graphics;

			Rectangle innerRect = ClientRectangle;

			innerRect.Inflate(-borderWidth,-borderWidth);

			// The border is repainted only when the invalid area reaches into the border strip.
			// The clip is set to that strip alone so the border drawing cannot cover the items.
			if (!innerRect.Contains(e.ClipRectangle))
			{
				// Only paint the border if necessary, since we customized painting the border
				g.Clip = new Region(ClientRectangle);
				g.ExcludeClip(innerRect);
				DrawBorder(g);
			}


			Rectangle drawRectangle = Rectangle.Intersect(clientArea,e.ClipRectangle);

			if (drawRectangle.Width != 0 && drawRectangle.Height != 0)
			{
				g.Clip = new Region(drawRectangle);
				bool repaint = true;
				// DrawItems returns true after it resets the scroll position to the top;
				// background and items are then painted again at the new position.
				while (repaint)
				{
					repaint = false;
					DrawBackground(g, drawRectangle);

					if(Datasource!=null) {
						repaint = DrawItems(g, drawRectangle);
					}
				}
				
			}
			
			// Fills the area under the scrollbar when it lies inside the invalid region.
			if(vScrollBar1.Visible) {
				Rectangle r = new Rectangle(vScrollBar1.Left, vScrollBar1.Top, vScrollBar1.Width, vScrollBar1.Height);
				r.Intersect(e.ClipRectangle);
				if (r.Width != 0 && r.Height != 0)
				{
					DrawExtra(g, r);
				}
			}


		}
		
		protected override void OnResize(EventArgs e)
		{

		  

			base.OnResize(e);
			RecalculateLayout();


			
			// Item heights may depend on width, so resizing needs both a new layout and a full
			// repaint.
			Invalidate();
			
		}

		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags=System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
		protected override void WndProc(ref Message m)
		{
			const int WM_GETDLGCODE = 0x0087;
			const int DLGC_WANTARROWS = 0x0001;
			const int DLGC_WANTCHARS = 0x0080;

			base.WndProc(ref m);
			if (m.Msg == WM_GETDLGCODE)
			{
				// Ask for arrow keys and character input so that
				// keyboard navigation reaches the control.
				m.Result = new IntPtr((DLGC_WANTARROWS | DLGC_WANTCHARS) | m.Result.ToInt32());
			}

		}

		protected override void OnBackgroundImageChanged(EventArgs e)
		{
			base.OnBackgroundImageChanged(e);
			if(BackgroundImage!=null) {
				// DrawBackground uses this brush whenever BackgroundImage is set, so it must be
				// rebuilt on every image change.
				backgroundBrush = new TextureBrush(BackgroundImage);


			} else {
				backgroundBrush = null;
			}
			Invalidate(this.clientArea);
		}
		protected override void OnBackColorChanged(EventArgs e) {
			base.OnBackColorChanged(e);

			Invalidate(this.clientArea);
		}
		protected override void OnMouseLeave(EventArgs e)
		{

		}
		protected override void OnMouseMove(MouseEventArgs e) {}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// GetItemAt counts from the top of clientArea, inside the border.
			SelectedItem = GetItemAt(e.Y - clientArea.Top);
			if (SelectedItem >= 0)
			{
				EnsureVisible(SelectedItem);
			}
			Invalidate();
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
		}
		protected override void OnDoubleClick(EventArgs e)
		{
			// EventArgs carries no position, so the current cursor position is read and converted
			// to client coordinates.
			Point p = PointToClient(Control.MousePosition);
			SelectedItem = GetItemAt(p.Y - clientArea.Top);
			if (SelectedItem >= 0)
			{
				EnsureVisible(SelectedItem);
				EventHandler eventHandler = mItemDoubleClicked;
				// ItemDoubleClick fires only when the double-click hit an item.
				if (eventHandler!=null)
				{
					eventHandler(this,EventArgs.Empty);
				}
			}
			Invalidate();
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			// Without a visible scrollbar the content fits, so there is nothing to scroll.
			if (!vScrollBar1.Visible) return;
			try
			{
				if (e.Delta>0)
				{
					// Wheel delta is scaled by the item height, so one 120 notch at height 20
					// moves 2400 units, 1.2 item spans in the virtual layout, clamped to the range
					// ends.
					intScrollValue = Math.Max(0,intScrollValue - (DefaultItemHeight*e.Delta));
				}
				else if(e.Delta<0)
				{
					intScrollValue = Math.Min(mScrollMax,intScrollValue - (DefaultItemHeight*e.Delta));
				}
				UpdateVScrollBar();
			}
			catch (ArgumentException) {}

		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.Up:
					// With no selection, Up and Down first select the anchor item at the scroll
					// position instead of moving.
					if (SelectedItem == -1)
					{
						SelectedItem = GetScrollValue();
					}
					else
					{
						SelectedItem = Math.Max(0, SelectedItem - 1);
					}
					EnsureVisible(SelectedItem);
					Invalidate();
					break;

				case Keys.Down:
					if (SelectedItem == -1)
					{
						SelectedItem = GetScrollValue();
					}
					else
					{
						SelectedItem = Math.Min(this.mNumItems - 1, SelectedItem + 1);
					}
					EnsureVisible(SelectedItem);
					Invalidate();
					break;

				case Keys.PageUp:
					SelectUpOnePage();
					break;

				case Keys.PageDown:
					SelectDownOnePage();
					break;

				case Keys.Home:
					// Home and End do not check for an empty list; EnsureVisible ignores indexes
					// outside the list.
					SelectedItem = 0;
					EnsureVisible(SelectedItem);
					break;

				case Keys.End:
					SelectedItem = mNumItems - 1;
					EnsureVisible(SelectedItem);
					break;

				default:
					base.OnKeyDown(e);
					break;
			}
		}

		/// <summary>
		/// gets focus 
		/// </summary>
		/// <param name="e"></param>
		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			Invalidate();
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			Invalidate();
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);

			RecalculateLayout();
		}
		#endregion
		#region Drawing logic

		/// <summary>
		/// Prefers the list view theme part, falls back to the text box part, and draws the classic
		/// border when the theme defines neither.
		/// </summary>
		protected virtual void DrawBorder(Graphics g)
		{
			if (IsVisualStylesEnabled())
			{
				VisualStyleElement element = null;

				// determine a suitable visual style element to use to draw the border
				if (VisualStyleRenderer.IsElementDefined(VisualStyleElement.ListView.Detail.Normal))
				{
					element = VisualStyleElement.ListView.Detail.Normal;
				}
				else if (VisualStyleRenderer.IsElementDefined(VisualStyleElement.TextBox.TextEdit.Normal))
				{
					element = VisualStyleElement.TextBox.TextEdit.Normal;
				}

				if (element != null)
				{
					VisualStyleRenderer renderer = new VisualStyleRenderer(element);
					renderer.DrawBackground(g, ClientRectangle);
				}
				else
				{
					DrawNonVisualStyleBorder(g);
				}
			}
			else
			{
				DrawNonVisualStyleBorder(g);
			}
		}
		/// <summary>
		/// BorderStyle.None draws nothing.
		/// </summary>
		private void DrawNonVisualStyleBorder(Graphics g)
		{
			if (this.BorderStyle == BorderStyle.FixedSingle)
			{
				g.DrawRectangle(SystemPens.ControlDarkDark, ClientRectangle);
			}
			else if (this.BorderStyle == BorderStyle.Fixed3D)
			{
				ControlPaint.DrawBorder3D(g, ClientRectangle, Border3DStyle.Sunken);
			}
		}


		protected virtual void DrawBackground(Graphics g, Rectangle rectangle)
		{
			Brush drawBrush;
			if (this.BackgroundImage != null)
			{
				// The transform is reset and then shifted up by the scrollbar value, so the tiled
				// image moves with the content instead of staying fixed.
				this.backgroundBrush.ResetTransform();
				Matrix matrix = this.backgroundBrush.Transform;
				matrix.Translate(0, -vScrollBar1.Value);
				this.backgroundBrush.Transform = matrix;

				drawBrush = this.backgroundBrush;
			}
			else
			{
				drawBrush = new SolidBrush(BackColor);
			}
			g.FillRectangle(drawBrush, rectangle);
		}

		

		
		private void DrawGridline(Graphics g, Rectangle r)
		{
			if (!mGridLines) return;
			Pen p = mGridLinePen;
			g.DrawLine(p,new Point(r.Left,r.Bottom-1),new Point(r.Right,r.Bottom-1));
		}
		private void DrawSpin(Graphics g, Rectangle r)
		{

			System.Drawing.Drawing2D.GraphicsState state = g.Save();
			// The spinner is 12 spokes around the centre of r; each spoke is drawn and then the
			// canvas turns 30 degrees, a full circle after 12.
			g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			g.TranslateTransform(r.Left + r.Width / 2, r.Top + r.Height / 2);
			// Spoke length follows a third of the smaller side, at least 1 pixel; a 200x20 row
			// gives about 6.7.
			float radius = Math.Max((Math.Min(r.Width,r.Height)/3f),1f);
			for (int i = 0; i < 12; i++)
			{
				int color = (i + mSpinning)%12;
				// Alpha runs from 208 for colour index 0 down to 32 for index 11. Adding mSpinning
				// moves the darkest spoke one step per tick.
				Color paintColor = Color.FromArgb(32 + ((11 - color) * 16), SystemColors.WindowText);
				// Each spoke is a thin rounded bar from radius/3 to about 5/6 of radius away from
				// the centre.
				this.DrawRoundRect(g, new SolidBrush(paintColor), (-radius / 16f), radius / 3f, (radius / 8f), radius / 2f);
				g.RotateTransform(-30f);
			}
			g.Restore(state);

			DrawGridline(g,r);
		}
		
		public void DrawRoundRect(Graphics g,Brush b,float x, float y, float width, float height)
		{
			GraphicsPath p = new GraphicsPath();


			float wd2 = width/2f;
			// Builds a bar with half-circle ends: an upper arc, a right side, a lower arc and a
			// left side, closed into one figure and filled.
			p.AddArc(x,y+wd2,width,width,180,180);
			p.AddLine(x+width,y+wd2,x+width, y+height-wd2*2);

			p.AddArc(x,y+height-wd2*2,width,width,0,180);

			p.AddLine(x,y+height-wd2*2,x,y+wd2);
			p.CloseFigure();





			g.FillPath(b, p);
			// The path is disposed right after filling; the brush passed in belongs to the caller.
			p.Dispose();

		}

		/// <summary>
		/// Recalculates layout, invalidation rectangles and repositions the scrollbar and ensure to reposition
		/// the currently selected item
		/// </summary>
		public void RecalculateLayout()
		{
			if (Datasource != null)
			{
				// Heights are re-measured when the count changes and every time the non-virtual
				// cache exists.
				if (Datasource.NumItems != mNumItems || mItemSizes != null)
				{
					this.mNumItems = Datasource.NumItems;
					// Up to 100 items are measured individually and turned into running totals.
					// For heights 20, 30 and 25 the array becomes 20, 50, 75. Larger lists and
					// empty lists use the virtual layout with no cache.
					if (mNumItems > 0 && mNumItems <= 100)
					{
						mItemSizes = new int[mNumItems];
						for (long i = 0; i < mNumItems; i++)
						{
							mItemSizes[i] = GetItemHeight(i);
						}
						for (long i = 1; i < mNumItems; i++)
						{
							mItemSizes[i] += mItemSizes[i-1];
						}
					}
					else
					{
						if (mItemSizes != null) mItemSizes = null;
					}


					// Even in the non-virtual mode this range is the unit in which intScrollValue
					// is stored.
					this.mScrollMax = this.mNumItems * DefaultItemHeight * 100;
				}
			}
			// clientArea shrinks by the scrollbar width only while the scrollbar is visible, so
			// toggling the scrollbar needs this method to run again.
			clientArea = Rectangle.FromLTRB(ClientRectangle.Left+borderWidth, ClientRectangle.Top+borderWidth,
										   ClientRectangle.Right-borderWidth-(vScrollBar1.Visible?vScrollBar1.Width:0), ClientRectangle.Bottom-borderWidth);
			UpdateScrollbars();
		}
		protected virtual void DrawExtra(Graphics g, Rectangle clip)
		{
			// Drops the paint clip so the whole rectangle under the scrollbar is filled.
			g.ResetClip();
			g.FillRectangle(SystemBrushes.Control,clip);
		}
		protected void DrawSelection(Graphics g, Rectangle rect)
		{

			Rectangle r = rect;
			// Shrinking by one pixel keeps the outline inside the row, since DrawRectangle draws
			// one pixel past Width and Height.
			r.Width--;
			r.Height--;

			Color c;
			if (ContainsFocus)
			{
				c = mItemSelectedColor;
			}
			else
			{
				// Without focus the selection colour is drawn at alpha 120.
				c = Color.FromArgb(120, mItemSelectedColor);
			}

			Pen p = new Pen(c);
			// The fill is 27 percent of the outline alpha: 68 for an opaque colour with focus, 32
			// without focus.
			g.FillRectangle(
				new SolidBrush(Color.FromArgb((c.A*27)/100, mItemSelectedColor)),
				r
				);
			g.DrawRectangle(p, r);
		}
		protected virtual bool DrawItems(Graphics g, Rectangle clip)
		{
			bool shouldVisible = true;
			// An empty list draws nothing and never asks for a repaint.
			if (mNumItems <= 0) return false;

			// A height cache means a short list, which uses the simpler pixel-based layout.
			if (mItemSizes != null)
			{
				return DrawItemsNonVirtual(g, clip);
			}



			long mItemOut;
			int curypos, psypos;


			int sypos = 0;
			int eypos = 0;
			bool requiresAnimation = false;


			long mValueItem = GetScrollValue();
			double scrollOffset = GetScrollOffset();
			double scrollMod = GetScrollMod();

			// draw the item at the scroll position
			if (Datasource.CanDrawItem(mValueItem))
			{
				double nHeight = GetItemHeight(mValueItem);
				// Places the anchor item so that its top sits at clientArea.Height*scrollMod -
				// height*scrollOffset. At the top of the range item 0 lands at 0, and near the end
				// the last item lands near the bottom. With a 200 pixel area, height 20, scrollMod
				// 0.225 and offset 0.25, the item starts at 45 - 5 = 40.
				double ypos = clientArea.Height * scrollMod - nHeight * scrollOffset;
				sypos = (int)ypos;
				eypos = sypos + (int)nHeight;
				Rectangle r = new Rectangle(
					clientArea.Left,
					clientArea.Top + (int)ypos,
					clientArea.Width,
					(int)nHeight
					);
				Rectangle cr = r;
				cr.Intersect(clip);
				g.SetClip(cr);
				if (mValueItem == SelectedItem)
				{
					DrawSelection(g, r);
				}

				DrawItem(mValueItem, g, r);
			}
			else
			{
				// Items the datasource cannot draw yet take the default height and show a spinner,
				// and the animation timer is restarted.
				double ypos = clientArea.Height * scrollMod - DefaultItemHeight * scrollOffset;
				sypos = (int)ypos;
				eypos = sypos + DefaultItemHeight;
				Rectangle r = new Rectangle(
					clientArea.Left,
					clientArea.Top + (int)ypos,
					clientArea.Width,
					DefaultItemHeight
					);
				Rectangle cr = r;
				cr.Intersect(clip);
				g.SetClip(cr);
				if (mValueItem == SelectedItem)
				{
					DrawSelection(g, r);
				}
				DrawSpin(g, r);
				requiresAnimation = true;
			}

			// draw upwards
			curypos = 0;
			psypos = sypos;
			mItemOut = mValueItem - 1;
			// Stacks earlier items upward from the anchor's top until the top edge is covered or
			// item 0 is drawn. psypos holds the top of the last item placed.
			for (; psypos > 0 && mItemOut >= 0; psypos = curypos, mItemOut--)
			{
				if (Datasource.CanDrawItem(mItemOut))
				{

					int nHeight = GetItemHeight(mItemOut);
					curypos = psypos - nHeight;
					Rectangle r = new Rectangle(
						clientArea.Left,
						clientArea.Top + curypos,
						clientArea.Width,
						nHeight
						);
					Rectangle cr = r;
					cr.Intersect(clip);
					g.SetClip(cr);
					if (mItemOut == SelectedItem)
					{
						DrawSelection(g, r);
					}
					DrawItem(mItemOut, g, r);


				}
				else
				{
					curypos = psypos - DefaultItemHeight;
					Rectangle r = new Rectangle(
						clientArea.Left,
						clientArea.Top + curypos,
						clientArea.Width,
						DefaultItemHeight
						);
					Rectangle cr = r;
					cr.Intersect(clip);
					g.SetClip(cr);
					if (mItemOut == SelectedItem)
					{
						DrawSelection(g, r);
					}
					DrawSpin(g, r);
					requiresAnimation = true;


				}
			}

			// the items above do not reach the top: scroll back to the start and paint again
			if (psypos > 0)
			{

				intScrollValue = 0;
				vScrollBar1.Value = 0;
				return true;
			}

			bool vsbVisible = false;
			// The scrollbar is needed when something sticks out above the top: part of an item, an
			// item not drawn, or the anchor itself.
			if (curypos < 0 || mItemOut >= 0 || sypos < 0)
			{
				vsbVisible = true;
			}


			// draw downwards
			curypos = eypos;
			mItemOut = mValueItem + 1;
			// Stacks later items downward from the anchor's bottom edge until the area is filled
			// or the list ends.
			for (; curypos <= clientArea.Height && mItemOut < mNumItems; mItemOut++, curypos = psypos)
			{
				if (Datasource.CanDrawItem(mItemOut))
				{
					int nHeight = GetItemHeight(mItemOut);
					psypos = curypos + nHeight;
					Rectangle r = new Rectangle(
						clientArea.Left,
						clientArea.Top + curypos,
						clientArea.Width,
						nHeight
						);
					Rectangle cr = r;
					cr.Intersect(clip);
					g.SetClip(cr);
					if (mItemOut == SelectedItem)
					{
						DrawSelection(g, r);
					}
					DrawItem(mItemOut, g, r);

				}
				else
				{
					psypos = curypos + DefaultItemHeight;
					Rectangle r = new Rectangle(
						clientArea.Left,
						clientArea.Top + curypos,
						clientArea.Width,
						DefaultItemHeight
						);
					Rectangle cr = r;
					cr.Intersect(clip);
					g.SetClip(cr);
					if (mItemOut == SelectedItem)
					{
						DrawSelection(g, r);
					}
					DrawSpin(g, r);
					requiresAnimation = true;

				}
			}

			if (psypos >= clientArea.Height)
			{
				vsbVisible |= shouldVisible;
			}
			// Showing or hiding the scrollbar changes the width of clientArea and may change item
			// heights, so the layout is redone and another full paint is queued.
			if (vsbVisible != vScrollBar1.Visible)
			{
				vScrollBar1.Visible = vsbVisible;
				RecalculateLayout();
				Invalidate();
			}

			if (requiresAnimation)
			{
				// spin frame after 80ms
				mSpinningEvent.Start();
			}

			return false;

		}

		protected virtual bool DrawItemsNonVirtual(Graphics g, Rectangle clip)
		{
			int idx;
			double curypos;
			int psypos;
			bool requiresAnimation = false;
			bool vsbVisible;

			int prevypos;
			// In this mode scrollMod maps onto the pixel overflow, total height minus visible
			// height. For a total of 300 and 200 visible, a scrollMod of 0.5 starts the view at
			// pixel 50.
			double scrollMod = ((double)intScrollValue/mScrollMax);

			curypos = (mItemSizes[mNumItems-1]-clientArea.Height)*scrollMod;
			vsbVisible = (mItemSizes[mNumItems-1] >= clientArea.Height);

			// When the items fit, the overflow is negative, and the view is pinned to the top.
			if (curypos < 0.0)
			{
				curypos = 0.0;
			}

			 psypos = 0;
			for (idx = 0; idx < mNumItems;idx++)
			{
				prevypos = psypos;
				psypos = mItemSizes[idx];
				// Skips items whose bottom is above the view or whose top is below it; only items
				// at least partly visible are painted.
				if ((psypos - curypos) < 0.0 || (prevypos - curypos) >= clientArea.Height)
				{
					continue;
				}

				Rectangle r = new Rectangle(
							clientArea.Left,
							clientArea.Top + (prevypos-(int)curypos),
							clientArea.Width,
							psypos-prevypos
							);

				Rectangle cr = r;
				cr.Intersect(clip);
				g.SetClip(cr);

				if (idx == SelectedItem)
				{
					DrawSelection(g, r);
				}
				if (Datasource.CanDrawItem(idx))
				{
					DrawItem(idx, g, r);
					
				}
				else
				{
					DrawSpin(g, r);
					requiresAnimation = true;
				}

			}

			// Here the scrollbar is shown exactly when the total height reaches the visible
			// height.
			if (vsbVisible != vScrollBar1.Visible)
			{
				vScrollBar1.Visible = vsbVisible;
				RecalculateLayout();
				Invalidate();
			}
			if (requiresAnimation)
			{
				// spin frame after 80ms
				mSpinningEvent.Start();
			}
			
	
			return false;

		}

		private void DrawItem(long item, Graphics g, Rectangle r)
		{
              
			// The datasource paints in item-local coordinates with (0, 0) at the row's top left;
			// the saved state is restored before the grid line is drawn in control coordinates.
			System.Drawing.Drawing2D.GraphicsState state = g.Save();
			g.TranslateTransform(r.Left, r.Top);

			Datasource.DrawItem(item, g, new Rectangle(0, 0, r.Width, r.Height));
			g.Restore(state);
			DrawGridline(g, r);

		}
		private void vScrollBar1_Scroll(object sender, ScrollEventArgs e)
		{
			// Records whether the last user scroll moved toward the top.
			mScrollUp = e.NewValue < e.OldValue;
		}
		protected void OnScroll(object sender, EventArgs e)
		{
			// Scrolling takes focus, so the selection is drawn with the focused colour.
			if (!ContainsFocus) Focus();
			
			UpdateIntScrollValue();
			Invalidate();
		}

		/// <summary>
		/// Virtual function that specifies the logic to adjust the left and top coordinates of the scrollbar.  Set these
		/// properties to make the scrollbar appear in the desired location within the control.
		/// </summary>
		/// <remarks>Override this function to provide custom logic of adjusting the location of the scrollbar.  This control always
		/// shows the scrollbar at the rigth side of its client rectangle.</remarks>
		protected virtual void UpdateScrollbars()
		{
			vScrollBar1.Left = Width - borderWidth - vScrollBar1.Width;
			vScrollBar1.Top = borderWidth;
			vScrollBar1.Height = this.Height - borderWidth*2;

			if (this.mItemSizes != null)
			{
				// In the non-virtual mode the scrollbar range is the total pixel height and one
				// page is the bar height, at least 10.
				vScrollBar1.Maximum = mItemSizes[mNumItems - 1];
				vScrollBar1.LargeChange = Math.Max(10, vScrollBar1.Height);
				double lastModMax = 0;
				if (vScrollBar1.Maximum > vScrollBar1.LargeChange)
				{
					lastModMax = vScrollBar1.Maximum;
					// The ratio Maximum/(Maximum-LargeChange) limits intScrollValue. A total of
					// 300 with a page of 200 allows up to 1.5*mScrollMax. When everything fits,
					// the ratio stays 0 and the position is clamped to 0.
					lastModMax /= (vScrollBar1.Maximum - vScrollBar1.LargeChange);
				}
				this.intScrollValue = Math.Min(this.intScrollValue, (long)(mScrollMax * lastModMax));



			}
			else
			{
				// In the virtual mode the range is mScrollMax/100, one unit per pixel of default
				// height, capped at int.MaxValue>>1. The page is the bar height but at most 80
				// percent of the range.
				vScrollBar1.Maximum = (int)Math.Min(int.MaxValue >> 1, mScrollMax / 100);
				int pageSizeMax = Math.Min(Math.Max(vScrollBar1.Height, 0), (int)(vScrollBar1.Maximum * 0.8));
				vScrollBar1.LargeChange = pageSizeMax;
			}
			vScrollBar1.SmallChange = DefaultItemHeight;

		}
		private void UpdateIntScrollValue()
		{
			double lastModMax = mScrollMax;
			if (lastModMax == 0.0) 
			{ 
				lastModMax = 0.0; 
			} 
			else 
			{
				lastModMax = (double) intScrollValue / mScrollMax; 
			}


			// only recompute when the scrollbar position differs from the stored value
			if((int)( (vScrollBar1.Maximum - vScrollBar1.LargeChange) * lastModMax) != vScrollBar1.Value)
			{
				lastModMax = vScrollBar1.Value;
				// Dividing by the larger of the span and the value keeps the fraction at or below
				// 1.
				lastModMax = (double) lastModMax / Math.Max(vScrollBar1.Maximum - vScrollBar1.LargeChange, vScrollBar1.Value);
				intScrollValue = (long)(mScrollMax * lastModMax);
			}
		
		}
		private void UpdateVScrollBar()
		{
			double lastModMax = (double) intScrollValue / mScrollMax;
			// Projects intScrollValue onto the reachable scrollbar span, never below 0. Assigning
			// Value raises ValueChanged and so reaches OnScroll.
			vScrollBar1.Value = (int) Math.Max((vScrollBar1.Maximum - vScrollBar1.LargeChange) * lastModMax, 0);
		}
		private int GetItemHeight(long index)
		{
			// A Graphics is created and disposed for each measurement, so the datasource can
			// measure text at the current clientArea width.
			Graphics g = CreateGraphics();
			int height = Datasource.GetItemHeightForWidth(index, g, clientArea.Width);
			g.Dispose();
			// A negative height from the datasource means "unknown" and falls back to
			// DefaultItemHeight.
			if (height<0) return DefaultItemHeight;
			return height;
		}

		private void EnsureVisible(long index)
		{
			
			// Indexes outside the datasource, including -1 for no selection, are ignored.
			if (Datasource==null || index<0 || index>=Datasource.NumItems)
			{ 
				return;
			}

			if (mItemSizes != null)
			{
				double tv,currypos, psypos;
				int sypos2;
				double scrollMod2 = ((double)intScrollValue / mScrollMax);
				
				// diff is the pixel overflow. psypos and currypos below become the item's top and
				// bottom relative to the current view.
				int diff = mItemSizes[mNumItems-1]-clientArea.Height;
				sypos2 = (int)(diff*scrollMod2);

			
				tv = 0;

				psypos = index > 0 ? mItemSizes[index-1] : 0;
				currypos = mItemSizes[index];

				psypos -= sypos2;
				currypos -= sypos2;

				if (psypos >=0  && currypos < clientArea.Height)
				{
					return;
				}

				else if (currypos >= clientArea.Height)
				{
					// An item cut off at the bottom is scrolled up by its overshoot. If that would
					// push its top above the view, or it already starts above, its top is aligned
					// to the top instead. A negative shift scrolls up.
					tv = currypos - clientArea.Height;
				}


				if (psypos - tv < 0.0)
				{
					tv=psypos;
				}

				// The pixel shift is turned into a fraction of the overflow and then into
				// intScrollValue units. With an overflow of 240 and a shift of 15, intScrollValue
				// grows by mScrollMax/16.
				tv/=diff;
				intScrollValue+=(int)(tv*mScrollMax);
				UpdateVScrollBar();
				Invalidate();

				return;
			}

			long mItemIdx = GetScrollValue();


			double scrollOffset = GetScrollOffset();
			double scrollMod = GetScrollMod();


			int sypos = 0;
			int currentHeight = GetItemHeight(mItemIdx);

			sypos = (int)(clientArea.Height*scrollMod - currentHeight*scrollOffset);
			if ((index >= GetFirstFullyVisibleItem() && index <= GetLastFullyVisibleItem()))
			{
				return;
			}
			int yAdjust = 0;

			// Items below the anchor, and the anchor when it starts below the top, are aligned to
			// the bottom edge. Everything else is aligned to the top.
			if ((index == mItemIdx && sypos > 0) || (index > mItemIdx))
			{
				yAdjust = Math.Max(0, clientArea.Height - GetItemHeight(index));
			}
		

			CalculateIntScrollValue(index, yAdjust);
		
		}
		private void CalculateIntScrollValue(long item, int yAdjust)
		{
			double dy = yAdjust;
			// Solves the layout of DrawItems backwards. With intScrollValue = (item+tv)*D*100, the
			// anchor top H*scrollMod - h*tv equals dy when tv = (dy*S - H*item*D*100)/(H*D*100 -
			// h*S). A result in [0,1) means the item itself is the anchor at that fraction.
			double tv = (dy*mScrollMax-clientArea.Height*item*DefaultItemHeight*100) / (clientArea.Height * DefaultItemHeight * 100 - GetItemHeight(item) * mScrollMax);
			long mItemSkip;
		  
			// A negative tv means an earlier item must be the anchor. The method walks back,
			// lowering the target top by each skipped item's height, until tv falls in [0,1). It
			// gives up without scrolling if it overshoots or passes item 0.
			if (tv<0)
			{
				mItemSkip = item - 1;
				if (mItemSkip < 0)
				{
					return;
				}

				dy-=GetItemHeight(mItemSkip);

				while(true)
				{
					tv =(dy*mScrollMax-clientArea.Height*mItemSkip*DefaultItemHeight*100) / (clientArea.Height * DefaultItemHeight * 100 - GetItemHeight(mItemSkip) * mScrollMax);
					if (tv>=0 && tv<1)
					{
						intScrollValue = (int)(mItemSkip * DefaultItemHeight * 100 + tv * DefaultItemHeight * 100);
						UpdateVScrollBar();
						Invalidate();
						return;
					}
					else if (tv>=1)
					{
						return;
					}

					mItemSkip--;

					if (mItemSkip < 0)
					{
						return;
					}

					dy-=GetItemHeight(mItemSkip);
				
				}
			}
			else if (tv>=1)
			{
				// tv of 1 or more means a later item is the anchor. The target top moves down past
				// each item until a fraction in [0,1) is found, and the method gives up at a
				// negative tv or the end of the list.
				dy+=GetItemHeight(item);
				mItemSkip = item + 1;

				do
				{
					tv =(dy*mScrollMax-clientArea.Height*mItemSkip*DefaultItemHeight*100) / (clientArea.Height * DefaultItemHeight * 100 - GetItemHeight(mItemSkip) * mScrollMax);
					if (tv>=0.0 && tv<1.0)
					{
						intScrollValue = (int)(mItemSkip * DefaultItemHeight * 100 + tv * DefaultItemHeight * 100);
						UpdateVScrollBar();
						Invalidate();
						return;
					}
					else if (tv<0.0)
					{
						return;
					}

					dy+=GetItemHeight(mItemSkip);
					mItemSkip++;
				} while(mItemSkip!=Datasource.NumItems);
				return;
			}
			intScrollValue = (int)(item * DefaultItemHeight * 100 + tv * DefaultItemHeight * 100);
			UpdateVScrollBar();
			Invalidate();
			  
		}
		private long GetFirstFullyVisibleItem()
		{
			int pos = 0,curpos = 0;
			long index;
			int item;
			long pitem;
			double scrollOffset;
			int sypos, eypos;
			double scrollMod;
			if (mItemSizes!=null)
			{
				double scrollMod2 = ((double)intScrollValue/mScrollMax);
				int diff = mItemSizes[mNumItems-1]-clientArea.Height;
				int sypos2 = (int)(diff*scrollMod2);

				for (item=0;item<mNumItems;item++)
				{
					pos = curpos;
					curpos = mItemSizes[item];
					// Non-virtual mode: the first item whose top is at or below the view's top.
					if ((pos-sypos2) >= 0)
					{
						return item;
					}
				}
				return -1;
			}
			pitem = GetScrollValue();
			scrollOffset = GetScrollOffset();
			scrollMod = GetScrollMod();
			int currentHeight = GetItemHeight(pitem);
			sypos = (int)(clientArea.Height*scrollMod - currentHeight*scrollOffset);
			eypos = sypos + currentHeight;

			index = -1;
			// Virtual mode: the anchor counts when it lies fully inside. Otherwise the search
			// walks up from it while space remains above, or down from it when it starts at or
			// above the top.
			if (sypos>=0 && eypos <= clientArea.Height)
			{
				index = pitem;
			}
			if (sypos>0)
			{
				pos = 0;
				curpos = sypos;
				for (pitem = pitem - 1; curpos > 0 && pitem >= 0; curpos = pos, pitem--)
				{
					int nheight = GetItemHeight(pitem);
					pos = curpos - nheight;
					if (pos >= 0)
					{
						index = pitem;
					}
				}
			}
			else if(eypos < clientArea.Height)
			{
				pos = eypos;
				curpos = 0;

				for (pitem = pitem + 1; pos < clientArea.Height && pitem < mNumItems; pos = curpos, pitem++)
				{
					int nheight = GetItemHeight(pitem);
					curpos = pos + nheight;

					if(curpos <= clientArea.Height)
					{
						return pitem;
					}
				}
			}

			return index;
		}
		private long GetLastFullyVisibleItem()
		{
			int pos = 0,curpos = 0;
			long index;
			int item;
			long pitem;
			double scrollOffset;
			int sypos, eypos;
			double scrollMod;
			if (mItemSizes!=null)
			{
				double scrollMod2 = ((double)intScrollValue/mScrollMax);
				int diff = mItemSizes[mNumItems-1]-clientArea.Height;
				int sypos2 = (int)(diff*scrollMod2);

				for (item=0;item<mNumItems;item++)
				{
					pos = curpos;
					curpos = mItemSizes[item];
					if ((curpos-sypos2) >= clientArea.Height)
					{
						// Returns the item before the first one whose bottom reaches the view's
						// bottom. -1 means no item reaches it.
						return pos < 0 ? item : item - 1;
					}
				}
				return -1;
			}
			pitem = GetScrollValue();
			scrollOffset = GetScrollOffset();
			scrollMod = GetScrollMod();
			int currentHeight = GetItemHeight(pitem);
			sypos = (int)(clientArea.Height*scrollMod - currentHeight*scrollOffset);
			eypos = sypos + currentHeight;

			index = -1;
			if (sypos>=0 && eypos <= clientArea.Height)
			{
				index = pitem;
			}
			// Walks downward while space remains below the anchor, keeping the last item that
			// still fits completely. When the anchor reaches the bottom, it walks up to the
			// nearest item that fits.
			if (eypos < clientArea.Height)
			{
				pos = eypos;
				curpos = 0;
				for (pitem = pitem + 1; pos < clientArea.Height && pitem < mNumItems; pos = curpos, pitem++)
				{
					int nheight = GetItemHeight(pitem);
					curpos = pos + nheight;
					if (curpos <= clientArea.Height)
					{
						index = pitem;
					}
				}
			}
			else if (sypos > 0)
			{
				pos = 0;
				curpos = sypos;
				for (pitem = pitem - 1; curpos > 0 && pitem >= 0; curpos = pos, pitem--)
				{
					int nheight = GetItemHeight(pitem);
					pos = curpos - nheight;
					if (pos >= 0)
					{
						return pitem;
					}
				}
			}

			return index;
		}
		private long GetFirstVisibleItem()
		{
			int pos = 0,curpos=0;
			long index=0;
			int item;
			long pitem;
			double scrollOffset,scrollMod;
			int sypos,currentHeight;
			if (mItemSizes!=null)
			{
				double scrollMod2 = ((double)intScrollValue/mScrollMax);
				int diff = mItemSizes[mNumItems-1]-clientArea.Height;
				int sypos2 = (int)(diff*scrollMod2);

				for (item=0;item<mNumItems;item++)
				{
					pos = curpos;
					curpos = mItemSizes[item];
					// Non-virtual mode: the first item whose bottom lies below the view's top, so
					// partly visible items count.
					if (curpos-sypos2 > 0)
					{
						return item;
					}
				}
				return -1;
			}
			pitem = GetScrollValue();
			scrollOffset = GetScrollOffset();
			scrollMod = GetScrollMod();
			sypos = 0;
			currentHeight = GetItemHeight(pitem);
			sypos = (int)(clientArea.Height*scrollMod - currentHeight*scrollOffset);

			index = pitem;

			// An anchor starting at or above the top edge is itself the first visible item;
			// otherwise the search walks upward through the space above it.
			if (sypos <= 0)
			{
				return pitem;
			}

			pos = 0;
			curpos = sypos;
			for (pitem = pitem - 1; curpos > 0 && pitem >= 0; curpos = pos, pitem--)
			{
				int nheight = GetItemHeight(pitem);
				pos = curpos - nheight;

				if (curpos > 0)
				{
					index = pitem;
				}
			}
			return index;
		}
		private long GetLastVisibleItem()
		{
			int pos = 0,curpos = 0;
			long index;
			int item;
			long pitem;
			double scrollOffset,scrollMod;
			int eypos,currentHeight;
			if (mItemSizes!=null)
			{
				double scrollMod2 = ((double)intScrollValue/mScrollMax);
				int diff = mItemSizes[mNumItems-1]-clientArea.Height;
				int sypos2 = (int)(diff*scrollMod2);

				for (item=0;item<mNumItems;item++)
				{
					pos = curpos;
					curpos = mItemSizes[item];
					// Non-virtual mode: the item before the first one that starts at or below the
					// view's bottom, or the last item if all start inside.
					if ((pos-sypos2) >= clientArea.Height)
					{
						return item - 1;
					}
				}
				return mNumItems - 1;
			}
			pitem = GetScrollValue();
			scrollOffset = GetScrollOffset();
			scrollMod = GetScrollMod();
			currentHeight = GetItemHeight(pitem);
			eypos = (int)(clientArea.Height*scrollMod - currentHeight*scrollOffset) + currentHeight;

			index = pitem;
			// An anchor reaching the bottom edge is the last visible item; otherwise the search
			// walks downward until the space is filled.
			if (eypos >= clientArea.Height)
			{
				return pitem;
			}

			pos = eypos;
			curpos = 0;
			for (pitem = pitem + 1; pos < clientArea.Height && pitem < mNumItems; pos = curpos, pitem++)
			{
				int nheight = GetItemHeight(pitem);
				curpos = pos + nheight;
				if (pos < clientArea.Height)
				{
					index = pitem;
				}
			}
			return index;
		}
		public long GetItemAt(int yPos)
		{
			// yPos is measured from the top of clientArea; positions outside it hit nothing.
			if (yPos < 0 || yPos >= clientArea.Height)
			{
				return -1;
			}
			if (mNumItems == 0)
			{
				return -1;
			}
			int pos = 0,curpos=0;
			long position;
			int item;
			long pitem;
			int sypos,symod;
			double scrollOffset;
			double scrollMod;
			if (mItemSizes!=null)
			{
				double scrollMod2 = ((double)intScrollValue/mScrollMax);
				symod = (int)((mItemSizes[mNumItems-1]-clientArea.Height)*scrollMod2);

				for (item=0;item<mNumItems;item++)
				{
					pos = curpos;
					curpos = mItemSizes[item];
					// Linear search for the item whose shifted top and bottom enclose yPos.
					if ((pos - symod) <= yPos && ((curpos-symod) > yPos))
					{
						return item;
					}
				}
				return -1;
			}
			pitem = GetScrollValue();
			scrollOffset = GetScrollOffset();
			scrollMod = GetScrollMod();
			sypos = 0;
			int pitemheight = GetItemHeight(pitem);
			sypos = (int)(clientArea.Height*scrollMod - pitemheight*scrollOffset);

			// Virtual mode: hit-test the anchor first, then walk down from its bottom or up from
			// its top, depending on which side yPos is on.
			if (sypos <= yPos && (sypos+pitemheight) > yPos)
			{
				return pitem;
			}
			else if ((sypos+pitemheight) <= yPos)
			{
				position = pitem + 1;
				pos = sypos + pitemheight;
				curpos = 0;
				for (;pos < clientArea.Height && position < mNumItems;pos = curpos,position++)
				{
					int nheight = GetItemHeight(position);
					curpos = pos;
					curpos += nheight;
					if(pos <= yPos && curpos > yPos)
					{
						return position;
					}
				}
			}
			else
			{
				position = pitem - 1;
				pos = 0;
				curpos = sypos;

				int nheight;
				for (; curpos>0 && position >=0;curpos=pos,position--)
				{
					nheight = GetItemHeight(position);
					pos =  curpos - nheight;
					if (pos <= yPos && curpos > yPos)
					{
						return position;
					}
				}
			}
			return -1;
		}

		private void SelectUpOnePage()
		{
			// The first PageUp selects the first visible item. Once it is selected, the next
			// PageUp walks up to the farthest earlier item whose stacked heights stay below one
			// view height.
			if (SelectedItem != GetFirstVisibleItem())
			{
				SelectedItem = GetFirstVisibleItem();
				EnsureVisible(SelectedItem);
			}
			else
			{
				int curypos = 0;
				long pitem = SelectedItem-1;
				long newItemIndex = SelectedItem;
				for (; !(curypos >= clientArea.Height || pitem < 0 || newItemIndex < 0);pitem--)
				{
					curypos+=GetItemHeight(pitem);
					if (curypos < clientArea.Height)
					{
						newItemIndex = pitem;
					}
				}
				SelectedItem = newItemIndex;
				EnsureVisible(SelectedItem);
			}
		}
		private void SelectDownOnePage()
		{
			// Mirror of SelectUpOnePage: jump to the last visible item first, then move down by
			// about one view height of stacked item heights.
			if (SelectedItem != GetLastVisibleItem())
			{
				SelectedItem = GetLastVisibleItem();
				EnsureVisible(SelectedItem);
			}
			else
			{
				int curypos = 0;
				long pitem = SelectedItem+1;
				long newItemIndex = SelectedItem;
				

				for (;curypos < clientArea.Height && pitem < mNumItems;pitem++)
				{
					curypos+=GetItemHeight(pitem);
					if (curypos < clientArea.Height)
					{
						newItemIndex = pitem;
					}
				}

				SelectedItem = newItemIndex;
				EnsureVisible(SelectedItem);
			}
		}
		#endregion

		#region Helper Methods
		#region Events
		private void OnDatasourceValuesChanged(object sender, EventArgs e)
		{
			// The datasource may raise ValuesChanged from another thread, so the handler re-enters
			// itself on the UI thread before repainting.
			if (InvokeRequired)
			{
				EventHandler eh = this.OnDatasourceValuesChanged;
				Invoke(eh, new Object[] { sender, e });
				return;
			}
			Invalidate();
		} 
		#endregion
	}
	#endregion
}
