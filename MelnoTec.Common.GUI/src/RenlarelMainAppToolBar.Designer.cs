using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace MelnoTec.Common.GUI
{
	public class RenlarelMainAppToolBar : ToolStrip
	{
		private ToolStripButton btnClose = new ToolStripButton();

		/// <summary>
		/// The scaling factor that is calculated on resizing
		/// </summary>
		private SizeF scalingFactor = new SizeF(1, 1);

		private UInt32 minimumItemWidth = 72;
		
		private EventHandler itemsUpdated;
		
		/// <summary>
		/// This event is raised whenever the toolstrip items were updated in a way that
		/// would justify changing the toolbutton width, e.g. when InitLayout or
		/// ScaleControl are called. This is for other parts of the app using the toolbutton
		/// width to sync to the toolstrip width.
		/// </summary>
		public event EventHandler ItemsUpdated
		{
			add
			{
				EventHandler eh = itemsUpdated;
				while (true)
				{
					EventHandler comparand = eh;
					EventHandler combined = (EventHandler)Delegate.Combine(comparand, value);
					eh = Interlocked.CompareExchange(ref itemsUpdated, combined, comparand);
					if (ReferenceEquals(eh, comparand))
						break;
				}
			}
			
			remove
			{
				EventHandler eh = itemsUpdated;
				while (true)
				{
					EventHandler comparand = eh;
					EventHandler remaining = (EventHandler)Delegate.Remove(comparand, value);
					eh = Interlocked.CompareExchange(ref itemsUpdated, remaining, comparand);
					if (ReferenceEquals(eh, comparand))
						break;
				}
			}
		}

		public RenlarelMainAppToolBar()
		{
			this.btnClose = new System.Windows.Forms.ToolStripButton();

			this.btnClose.Image = global::MelnoTec.Common.GUI.Properties.Resources.tb_close;
			this.btnClose.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.SizeToFit;
			this.btnClose.Text = global::MelnoTec.Common.GUI.Properties.Resources.e_Close;
			this.btnClose.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.ImageAndText;
			this.btnClose.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.btnClose.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			Items.Add(this.btnClose);

			this.Padding = new System.Windows.Forms.Padding(3, 0, 2, 0);
			this.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden; // Do not show drag handler on left side
			this.ImageScalingSize = new System.Drawing.Size(32, 32); // Force toolstrip to not take the dpi value into account
			this.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.TabStop = false;

			this.MinimumSize = new System.Drawing.Size(0, 60);
			this.Size = new System.Drawing.Size(this.Width, 60); // Set the control height
		}

		[Category("Behavior")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public bool ShowCloseButton
		{
			get
			{
				return Items.Contains(btnClose);
			}
			set
			{
				if (value && !Items.Contains(btnClose))
				{
					Items.Add(btnClose);
				}
				else if (!value)
				{
					Items.Remove(btnClose);
				}
			}
		}

		[Category("Behavior")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(72)]
		public UInt32 MinimalItemWidth
		{
		    get { return minimumItemWidth; }
		    
		    set
		    {
		        minimumItemWidth = value;
		        
		        // This method and all methods accessed from it rely on a real Graphics object,
		        // which isn't available within the designer's process. In that case, just
		        // OMIT this as it is useless anyway.
		        if (DesignMode) return;

		        RecalculateItemSizes();
		    }
		}
		
		/// <summary>
		/// Scaling factors that has been calculated by the toolstrip as consequence of DPI scaling as value
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public SizeF ScalingFactor
		{
			get { return scalingFactor; }
		}

		/// <summary>
		/// Calculates the buttons widths again
		/// </summary>
		protected override void InitLayout()
		{
			base.InitLayout();

            // This method and all methods accessed from it rely on a real Graphics object,
            // which isn't available within the designer's process. In that case, just
            // OMIT this as it is useless anyway.
            if (DesignMode) return;

            RecalculateItemSizes();
		}

        private void RecalculateItemSizes()
        {
			int minimumTotalItemWidth = (int)(minimumItemWidth * scalingFactor.Width);
			foreach (object item in Items)
			{
				// Rescale ToolStripButtons (including the close button)
				ToolStripButton itemButton = item as ToolStripButton;
				if (itemButton != null)
				{
					itemButton.AutoSize = true; // Enable auto size to get the native button width
					int width = Math.Max(minimumTotalItemWidth, (int)(itemButton.Width * scalingFactor.Width)); // Multiply native width with dpi factor, but at least minimum width
					int height = (int)(itemButton.Height * scalingFactor.Height); // The toolbar height itself does not change
					itemButton.AutoSize = false; // Dissable auto size to apply the new width
					itemButton.Width = width;
					itemButton.Height = height;
				}

				// Rescale drop down buttons in toolstrip
				ToolStripDropDownButton dropDownButton = item as ToolStripDropDownButton;
				if (dropDownButton != null)
				{
					dropDownButton.AutoSize = true; // Enable auto size to get the native button width
					int width = Math.Max(minimumTotalItemWidth, (int)(dropDownButton.Width * scalingFactor.Width)); // Multiply native width with dpi factor, but at least minimum width
					int height = (int)(dropDownButton.Height * scalingFactor.Height); // The toolbar height itself does not change
					dropDownButton.AutoSize = false; // Dissable auto size to apply the new width
					dropDownButton.Width = width;
					dropDownButton.Height = height;
				}
			}

            // Always raise the event, even if nothing changed -- in the absence of other ways to predict
            // whether it'd be necessary, it's better to unnecessarily raise it
			EventHandlerExt.Raise(itemsUpdated, this);
        }
        
        /// <summary>
        /// Raise the ItemsUpdated event as if InitLayout or ScaleControl had been called. Can be used
        /// if the application adds or removes or modifies tool strip items.
        /// </summary>
        public void RaiseItemsUpdated()
        {
			EventHandlerExt.Raise(itemsUpdated, this);
        }

		/// <summary>
		/// Called if dpi changed -> recalculate scaling factor and toolstrip item sizes
		/// </summary>
		protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
		{
			// Recalculate the current scaling factor
			base.ScaleControl(factor, specified);
			scalingFactor = factor;
			ImageScalingSize = new Size((int)(32 * scalingFactor.Width), (int)(32 * scalingFactor.Height));
			RecalculateItemSizes();
		}

		private void btnClose_Click(object sender, EventArgs e)
		{
			if (FindForm() != null)
			{
				FindForm().Close();
			}
		}
	}
}
