using System;
using System.Collections.Generic;
using System.Drawing;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Threading;
using System.Linq;
using MelnoTec.Common.GUI.Properties;

namespace MelnoTec.Common.GUI
{
	[Designer(typeof(RenlarelMainAppFormDesigner))]
	public partial class RenlarelMainAppForm : Form
	{
		/// <summary>
		/// ParentControlDesigner lets controls be placed on derived forms in the Windows Forms
		/// designer; Initialize adds nothing to the base behaviour.
		/// </summary>
		class RenlarelMainAppFormDesigner : System.Windows.Forms.Design.ParentControlDesigner
		{
			public override void Initialize(IComponent comp)
			{
				base.Initialize(comp);
			}
		}

		/// <summary>
		/// Expanded height of the logo pane in pixels; it is also the initial SplitterDistance and
		/// the upper clamp of the animation.
		/// </summary>
		private const int BannerMaxHeight = 80;

		/// <summary>
		/// Time of the previous animation step; each tick turns the time since then into pixels, so
		/// the speed does not depend on how regularly the timer fires.
		/// </summary>
		private DateTime lastBannerTimerTick;
		/// <summary>
		/// Last location and size seen while the window was Normal; both stay null until the first
		/// move and resize, and GetState writes geometry only when both are set.
		/// </summary>
		private Point? storedWindowLocation = null;
		private Size? storedWindowSize = null;
		private Boolean showBanner = true;
		private System.Windows.Forms.Timer bannerTimer = new System.Windows.Forms.Timer();
		/// <summary>
		/// Kept as a double so sub-pixel steps add up across ticks; SplitterDistance receives the
		/// truncated value.
		/// </summary>
		private double BannerCurrentHeight = BannerMaxHeight;

		private System.ComponentModel.IContainer components = null;
		private DoubleBufferPanel backgroundPanel;
		private System.Windows.Forms.Panel bannerPanel;
		private System.Windows.Forms.PictureBox bannerPictureBox;
		private System.Windows.Forms.TableLayoutPanel mainTableLayoutPanel;
		internal System.Windows.Forms.PictureBox LogoPictureBox;
		protected System.Windows.Forms.Panel mainPanel;
		private System.Windows.Forms.ToolStripStatusLabel VersionCaptionLabelPlaceholder;
		private System.Windows.Forms.ToolStripStatusLabel VersionLabel;
		private System.Windows.Forms.ToolStripStatusLabel DisplayStateLabel;
		protected System.Windows.Forms.ToolStripProgressBar ProgressBarAction;
		protected System.Windows.Forms.StatusStrip StatusStrip;
		protected System.Windows.Forms.ToolStripStatusLabel ActionLabel;
		protected System.Windows.Forms.ToolStripStatusLabel LinkLabel;
		protected System.Windows.Forms.SplitContainer MainSplitContainer;

		/// <summary>
		/// InitializeComponent must run first because the following lines touch the controls it
		/// creates.
		/// </summary>
		public RenlarelMainAppForm()
		{
			InitializeComponent();
			ActionLabel.Text = String.Empty;
			MainSplitContainer.SplitterDistance = BannerMaxHeight;
			// GetEntryAssembly can be null, for example when called from unmanaged code; the
			// caption then keeps its designer text.
			Assembly entryAssembly = Assembly.GetEntryAssembly();
			if (entryAssembly != null)
			{
				object [] titleObjs = entryAssembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
				if (titleObjs.Length > 0)
				{
					this.Text = ((AssemblyTitleAttribute) titleObjs[0]).Title;
				}
			}
			// 20 ms between steps; at 0.3 pixels per millisecond a full 80-pixel change takes
			// about 267 ms.
			bannerTimer.Interval = 20;
			bannerTimer.Tick += new EventHandler(bannerTimer_Tick);
			bannerPictureBox.TabStop = false;
			LogoPictureBox.TabStop = false;
			ProgressBarAction.AutoSize = false;
			StatusStrip.Renderer = new DefaultRenderer();
		}

		/// <summary>
		/// System renderer whose background step does nothing; the constructor installs it on
		/// StatusStrip.
		/// </summary>
		private class DefaultRenderer : ToolStripSystemRenderer
		{
			public DefaultRenderer()
			{
			}
			
			protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
			{
				// Do not recolor background
			}
		}

		/// <summary>
		/// Replaces the picture in the collapsible logo pane and is shown in the designer's
		/// Appearance category.
		/// </summary>
		[Category("Appearance")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public Image LogoImage
		{
			get { return LogoPictureBox.Image; }
			set { LogoPictureBox.Image = value; }
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// Only Normal-state sizes are kept, so maximizing or minimizing does not overwrite the
			// bounds that GetState saves and RestoreState brings back; OnMove follows the same
			// rule for the location.
			if (WindowState == FormWindowState.Normal)
			{
				storedWindowSize = Size;
			}
		}

		protected override void OnMove(EventArgs e)
		{
			base.OnMove(e);
            if (WindowState == FormWindowState.Normal)
			{
				storedWindowLocation = Location;
			}
		}

		/// <summary>
		/// Wired to the banner panel, the banner picture and the logo, so a click on any of them
		/// toggles the logo pane.
		/// </summary>
		void bannerPanel_Click(object sender, EventArgs e)
		{
			BannerVisible = !BannerVisible;
		}

		protected virtual Boolean BannerVisible
		{
		    get { return showBanner; }
		    set
		    {
		        showBanner = value;
		        
		        // A collapse request during a running expansion needs no restart: the running
		        // timer reads BannerVisible on its next tick and reverses direction.
		        if ((showBanner && BannerCurrentHeight != BannerMaxHeight) ||
		            (!showBanner && BannerCurrentHeight != 0 && !bannerTimer.Enabled))
		        {
		            // if the banner has to be expanded, or it has to be closed while it is not
		            // collapsed yet and the timer is not running, restart the timer
		            this.lastBannerTimerTick = DateTime.Now;
		            bannerTimer.Start();
		        }
		        
		    }
		}

		void bannerTimer_Tick(object sender, EventArgs e)
		{
		    DateTime thisTick = DateTime.Now;
		    // Pixels to move this step are the elapsed milliseconds times 0.3; for example, a 20
		    // ms gap gives 6 pixels and a 50 ms gap gives 15.
		    double cycleLength
		        = (thisTick - this.lastBannerTimerTick).TotalMilliseconds * 300.0 / 1000;
		    this.lastBannerTimerTick = thisTick;

		    if (BannerVisible) 
            {
				BannerCurrentHeight += cycleLength;
                // Clamping and stopping here makes the last step land exactly on 80 or 0 even when
                // the elapsed time overshoots.
                if (BannerCurrentHeight >= BannerMaxHeight) 
                {
					BannerCurrentHeight = BannerMaxHeight;
					MainSplitContainer.SplitterDistance = BannerMaxHeight;
					bannerTimer.Stop();
				} 
                else 
                {
					MainSplitContainer.SplitterDistance = (int)BannerCurrentHeight;
				}
			} 
            else 
            {
				BannerCurrentHeight -= cycleLength;
				if (BannerCurrentHeight <= 0.0) 
                {
					BannerCurrentHeight = 0.0;
					MainSplitContainer.SplitterDistance = 0;
					bannerTimer.Stop();
				} 
                else 
                {
					MainSplitContainer.SplitterDistance = (int)BannerCurrentHeight;
				}
			}
		}

		void ActionLabel_TextChanged(object sender, EventArgs e)
		{
			Assembly entryAssembly = Assembly.GetEntryAssembly();
			if (ActionLabel.Text == String.Empty && entryAssembly != null)
			{
				object[] attributes;
				
				attributes = entryAssembly.GetCustomAttributes(typeof(AssemblyVersionAttribute), false);
				if (attributes.Length > 0)
				{
					VersionLabel.Text = ((AssemblyVersionAttribute)attributes[0]).Version;
				}
				else
				{
					attributes = entryAssembly.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
					if (attributes.Length > 0)
					{
						VersionLabel.Text = ((AssemblyFileVersionAttribute) attributes[0]).Version;
					}
					else
					{
						VersionLabel.Text = String.Empty;
						VersionLabel.Visible = false;
						VersionCaptionLabelPlaceholder.Visible = false;
					}
				}
				
				attributes = entryAssembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
				if (attributes.Length > 0)
				{
					// Setting the text re-enters this handler with non-empty text, which hides
					// LinkLabel; the assignment below runs after that nested call, so the link
					// ends up visible. Keep that order.
					ActionLabel.Text = ((AssemblyCopyrightAttribute) attributes[0]).Copyright + " ";
				}
				else
				{
					ActionLabel.Text = String.Empty;
				}
				
				LinkLabel.Visible = true;
			}
			else
			{
				// Any other text is an action message, and the link stays hidden while it shows.
				LinkLabel.Visible = false;
			}
		}

		void LinkLabel_Click(object sender, EventArgs e)
		{
			// Launched on a pool thread so starting the browser through the shell does not block
			// the UI thread; exceptions from the launch are discarded.
			ThreadPool.QueueUserWorkItem(state =>
			{
				try
				{
					Process.Start(new ProcessStartInfo("https://www.vendor.example/") { UseShellExecute = true });
				}
				catch (Exception)
				{
				}
			}, null);
		}

		void ProgressBarAction_VisibleChanged(object sender, EventArgs e)
		{
			// The version text and its caption are hidden while the progress bar shows, and come
			// back afterward only if a version string exists.
			VersionLabel.Visible = !ProgressBarAction.Visible && VersionLabel.Text.Length > 0;
			VersionCaptionLabelPlaceholder.Visible = !ProgressBarAction.Visible && VersionLabel.Text.Length > 0;
			int maxAllowedSize = ProgressBarAction.Visible ? ProgressBarAction.Width : 0;
			maxAllowedSize += DisplayStateLabel.Visible ? DisplayStateLabel.Width : 0;
			maxAllowedSize += VersionLabel.Visible ? VersionLabel.Width : 0;
			maxAllowedSize += VersionCaptionLabelPlaceholder.Visible ? VersionCaptionLabelPlaceholder.Width : 0;
			// Worked example: at a form width of 769 with the bar (140) and DisplayStateLabel
			// (427) visible, 567 becomes min(269, 567) = 269.
			maxAllowedSize = Math.Min(Size.Width * 35 / 100, maxAllowedSize); // 35% max covered with progressbar and displaystate label
			ProgressBarAction.Width = maxAllowedSize;
		}

		/// <summary>
		/// Create a csv-formattable resume of this window's state, e.g. for later restoring.
		/// </summary>
		public String GetState()
		{
			// Fields in order are the format version and the window state token, then X, Y, width
			// and height when both normal bounds are known, giving two or six fields.
			List<String> ret = new List<String>();
			ret.Add(VERSION_STR);
			if (WindowState == FormWindowState.Maximized)
			{
				ret.Add(WINDOW_STATE_MAXIMIZED);
			}
			else
			{
				ret.Add(WINDOW_STATE_NORMAL);
			}
			if (storedWindowLocation != null && storedWindowSize != null)
			{
				ret.Add(storedWindowLocation.Value.X.ToString());
				ret.Add(storedWindowLocation.Value.Y.ToString());
				ret.Add(storedWindowSize.Value.Width.ToString());
				ret.Add(storedWindowSize.Value.Height.ToString());
			}
			
			return String.Join(STATE_SEPARATOR, ret.ToArray());
		}

		/// <summary>
		/// Restore a window state that was created via GetState() in an earlier run. Called after the window
		/// has been initialized (i.e. in Form_Load or in the constructor after the call to InitializeComponent()).
		/// Returns true if restore was successful.
		/// </summary>
		public Boolean RestoreState(String state)
		{
			if (String.IsNullOrEmpty(state))
			{
				return false;
			}
			
			// Fields are trimmed and upper-cased before comparison; counts of three to five pass
			// this check, but only exactly six restores geometry.
			String[] splitState = state.Split(new char[] { ',' }).Select(s => { return s.Trim().ToUpper(); }).ToArray();
			if (splitState.Length < 2 || splitState.Length > 6)
			{
				return false;
			}
			
			if (splitState[0] != VERSION_STR)
			{
				return false;
			}
			
			// Any non-integer field rejects the whole state before anything on the window changes.
			if (splitState.Length == 6)
			{
				Int32 x, y, width, height;
				if (!Int32.TryParse(splitState[2], out x))
				{
					return false;
				}
				if (!Int32.TryParse(splitState[3], out y))
				{
					return false;
				}
				if (!Int32.TryParse(splitState[4], out width))
				{
					return false;
				}
				if (!Int32.TryParse(splitState[5], out height))
				{
					return false;
				}
				
				// we stored the window as normal window at specific position and now we can be sure we will 
				// restore the window as normal window to the specific position and size. Hence, we have to set
				// the window state to normal, mainly to teardown a window that has been maximized when the 
				// state was stored.
				this.WindowState = FormWindowState.Normal;

				// sanity check the location: if the window does not sufficiently overlap any screen area, keep the current location.
				if (Screen.AllScreens.Any(screen =>
				                          	{
				                          		// The location is applied only if the saved
				                          		// rectangle overlaps some screen's working area by
				                          		// more than 100 pixels both ways; for example, x =
				                          		// -700 with width 800 on a screen starting at 0
				                          		// overlaps only 100 wide, so the current location is
				                          		// kept.
				                          		Rectangle windowArea = new Rectangle(x, y, width, height);
				                          		windowArea.Intersect(screen.WorkingArea);
				                          		return windowArea.Width > 100 && windowArea.Height > 100;
				                          	}))
				{
					storedWindowLocation = Location = new Point(x, y);
				}
				
			    // The size is applied even when the location was rejected.
			    Size size = new Size(width, height);
			    Size = size;
			    this.storedWindowSize = size;
			}
			
			// this must come after storing windowsize and windowlocation in format version 1 to ensure restoring the normal window size
			if (splitState[1] == WINDOW_STATE_MAXIMIZED)
			{
				WindowState = FormWindowState.Maximized;
			}

			return true;
		}

		/// <summary>
		/// Disposes the designer component container when present, then lets the base form dispose
		/// its controls.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the layout: a DoubleBufferPanel fills the form and holds a one-column table with
		/// an auto-height banner row, a 100% row for the split container and an auto-height status
		/// row. Panel1MinSize 0 lets the logo pane collapse fully, FixedPanel.Panel1 keeps its
		/// height when the form resizes, and IsSplitterFixed stops users from dragging it.
		/// </summary>
		private void InitializeComponent()
		{
			this.backgroundPanel = new MelnoTec.Common.GUI.DoubleBufferPanel();
			this.mainTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.StatusStrip = new System.Windows.Forms.StatusStrip();
			this.ActionLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.LinkLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.DisplayStateLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.ProgressBarAction = new System.Windows.Forms.ToolStripProgressBar();
			this.VersionCaptionLabelPlaceholder = new System.Windows.Forms.ToolStripStatusLabel();
			this.VersionLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.bannerPanel = new System.Windows.Forms.Panel();
			this.bannerPictureBox = new System.Windows.Forms.PictureBox();
			this.MainSplitContainer = new System.Windows.Forms.SplitContainer();
			this.LogoPictureBox = new System.Windows.Forms.PictureBox();
			this.mainPanel = new System.Windows.Forms.Panel();
			this.backgroundPanel.SuspendLayout();
			this.mainTableLayoutPanel.SuspendLayout();
			this.StatusStrip.SuspendLayout();
			this.bannerPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.bannerPictureBox)).BeginInit();
			this.MainSplitContainer.Panel1.SuspendLayout();
			this.MainSplitContainer.Panel2.SuspendLayout();
			this.MainSplitContainer.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.LogoPictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// backgroundPanel
			// 
			this.backgroundPanel.Controls.Add(this.mainTableLayoutPanel);
			this.backgroundPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.backgroundPanel.Location = new System.Drawing.Point(0, 0);
			this.backgroundPanel.Name = "backgroundPanel";
			this.backgroundPanel.Size = new System.Drawing.Size(769, 482);
			this.backgroundPanel.TabIndex = 0;
			// 
			// mainTableLayoutPanel
			// 
			this.mainTableLayoutPanel.ColumnCount = 1;
			this.mainTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.mainTableLayoutPanel.Controls.Add(this.StatusStrip, 0, 2);
			this.mainTableLayoutPanel.Controls.Add(this.bannerPanel, 0, 0);
			this.mainTableLayoutPanel.Controls.Add(this.MainSplitContainer, 0, 1);
			this.mainTableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mainTableLayoutPanel.Location = new System.Drawing.Point(0, 0);
			this.mainTableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
			this.mainTableLayoutPanel.Name = "mainTableLayoutPanel";
			this.mainTableLayoutPanel.RowCount = 3;
			this.mainTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.mainTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.mainTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.mainTableLayoutPanel.Size = new System.Drawing.Size(769, 482);
			this.mainTableLayoutPanel.TabIndex = 4;
			// 
			// StatusStrip
			// 
			this.StatusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.ActionLabel,
				this.LinkLabel,
				this.DisplayStateLabel,
				this.ProgressBarAction,
				this.VersionCaptionLabelPlaceholder,
				this.VersionLabel});
			this.StatusStrip.Location = new System.Drawing.Point(0, 460);
			this.StatusStrip.Name = "StatusStrip";
			this.StatusStrip.Size = new System.Drawing.Size(769, 22);
			this.StatusStrip.TabIndex = 0;
			this.StatusStrip.Text = "StatusStrip";
			// 
			// ActionLabel
			// 
			this.ActionLabel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.ActionLabel.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
			this.ActionLabel.Name = "ActionLabel";
			this.ActionLabel.Size = new System.Drawing.Size(76, 17);
			this.ActionLabel.Text = "ActionLabel";
			this.ActionLabel.TextChanged += new System.EventHandler(this.ActionLabel_TextChanged);
			// 
			// LinkLabel
			// 
			this.LinkLabel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.LinkLabel.IsLink = true;
			this.LinkLabel.LinkBehavior = System.Windows.Forms.LinkBehavior.NeverUnderline;
			this.LinkLabel.Name = "LinkLabel";
			this.LinkLabel.Size = new System.Drawing.Size(131, 17);
			this.LinkLabel.Text = "www.vendor.example";
			this.LinkLabel.VisitedLinkColor = System.Drawing.Color.Blue;
			this.LinkLabel.Click += new System.EventHandler(this.LinkLabel_Click);
			// 
			// DisplayStateLabel
			// 
			this.DisplayStateLabel.Name = "DisplayStateLabel";
			this.DisplayStateLabel.Size = new System.Drawing.Size(427, 17);
			this.DisplayStateLabel.Spring = true;
			// 
			// ProgressBarAction
			// 
			this.ProgressBarAction.Name = "ProgressBarAction";
			this.ProgressBarAction.Size = new System.Drawing.Size(140, 16);
			this.ProgressBarAction.Visible = false;
			this.ProgressBarAction.VisibleChanged += new System.EventHandler(this.ProgressBarAction_VisibleChanged);
			// 
			// VersionCaptionLabelPlaceholder
			// 
			this.VersionCaptionLabelPlaceholder.Name = "VersionCaptionLabelPlaceholder";
			this.VersionCaptionLabelPlaceholder.Size = new System.Drawing.Size(49, 17);
			this.VersionCaptionLabelPlaceholder.Text = "Version:";
			// 
			// VersionLabel
			// 
			this.VersionLabel.Name = "VersionLabel";
			this.VersionLabel.Size = new System.Drawing.Size(71, 17);
			this.VersionLabel.Text = "0.0.0.0";
			// 
			// bannerPanel
			// 
			this.bannerPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.bannerPanel.BackColor = System.Drawing.Color.Black;
			this.bannerPanel.Controls.Add(this.bannerPictureBox);
			this.bannerPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.bannerPanel.Location = new System.Drawing.Point(0, 0);
			this.bannerPanel.Margin = new System.Windows.Forms.Padding(0);
			this.bannerPanel.MaximumSize = new System.Drawing.Size(32000, 16);
			this.bannerPanel.MinimumSize = new System.Drawing.Size(0, 16);
			this.bannerPanel.Name = "bannerPanel";
			this.bannerPanel.Size = new System.Drawing.Size(769, 16);
			this.bannerPanel.TabIndex = 2;
			this.bannerPanel.Click += new System.EventHandler(this.bannerPanel_Click);
			// 
			// bannerPictureBox
			// 
			this.bannerPictureBox.Image = global::MelnoTec.Common.GUI.Properties.Resources.banner;
			this.bannerPictureBox.Location = new System.Drawing.Point(0, 0);
			this.bannerPictureBox.Margin = new System.Windows.Forms.Padding(0);
			this.bannerPictureBox.Name = "bannerPictureBox";
			this.bannerPictureBox.Size = new System.Drawing.Size(760, 16);
			this.bannerPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.bannerPictureBox.TabIndex = 1;
			this.bannerPictureBox.TabStop = false;
			this.bannerPictureBox.Click += new System.EventHandler(this.bannerPanel_Click);
			// 
			// MainSplitContainer
			// 
			this.MainSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.MainSplitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.MainSplitContainer.IsSplitterFixed = true;
			this.MainSplitContainer.Location = new System.Drawing.Point(0, 16);
			this.MainSplitContainer.Margin = new System.Windows.Forms.Padding(0);
			this.MainSplitContainer.Name = "MainSplitContainer";
			this.MainSplitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// MainSplitContainer.Panel1
			// 
			this.MainSplitContainer.Panel1.BackColor = System.Drawing.Color.White;
			this.MainSplitContainer.Panel1.Controls.Add(this.LogoPictureBox);
			this.MainSplitContainer.Panel1MinSize = 0;
			// 
			// MainSplitContainer.Panel2
			// 
			this.MainSplitContainer.Panel2.Controls.Add(this.mainPanel);
			this.MainSplitContainer.Size = new System.Drawing.Size(769, 444);
			this.MainSplitContainer.SplitterDistance = 80;
			this.MainSplitContainer.SplitterWidth = 1;
			this.MainSplitContainer.TabIndex = 4;
			this.MainSplitContainer.TabStop = false;
			// 
			// LogoPictureBox
			// 
			this.LogoPictureBox.BackColor = System.Drawing.Color.White;
			this.LogoPictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.LogoPictureBox.Image = global::MelnoTec.Common.GUI.Properties.Resources.logo;
			this.LogoPictureBox.Location = new System.Drawing.Point(0, 0);
			this.LogoPictureBox.Margin = new System.Windows.Forms.Padding(0);
			this.LogoPictureBox.Name = "LogoPictureBox";
			this.LogoPictureBox.Size = new System.Drawing.Size(769, 80);
			this.LogoPictureBox.TabIndex = 0;
			this.LogoPictureBox.TabStop = false;
			this.LogoPictureBox.Click += new System.EventHandler(this.bannerPanel_Click);
			// 
			// mainPanel
			// 
			this.mainPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mainPanel.Location = new System.Drawing.Point(0, 0);
			this.mainPanel.Margin = new System.Windows.Forms.Padding(0);
			this.mainPanel.Name = "mainPanel";
			this.mainPanel.Padding = new System.Windows.Forms.Padding(3, 3, 0, 0);
			this.mainPanel.Size = new System.Drawing.Size(769, 363);
			this.mainPanel.TabIndex = 0;
			// 
			// RenlarelMainAppForm
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.ClientSize = new System.Drawing.Size(769, 482);
			this.Controls.Add(this.backgroundPanel);
			this.Name = "RenlarelMainAppForm";
			this.Text = "RenlarelMainAppForm";
			this.backgroundPanel.ResumeLayout(false);
			this.mainTableLayoutPanel.ResumeLayout(false);
			this.mainTableLayoutPanel.PerformLayout();
			this.StatusStrip.ResumeLayout(false);
			this.StatusStrip.PerformLayout();
			this.bannerPanel.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.bannerPictureBox)).EndInit();
			this.MainSplitContainer.Panel1.ResumeLayout(false);
			this.MainSplitContainer.Panel2.ResumeLayout(false);
			this.MainSplitContainer.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.LogoPictureBox)).EndInit();
			this.ResumeLayout(false);
		}
	}
}
