/*
 * Preview window whose size is limited while its content is first laid out. The constructor
 * measures the parent window through its handle and caps this window at 90 percent of that size,
 * with a fixed starting width of 550. Once the content has rendered, the window stops sizing to
 * its content and the caps are lifted, so the user can resize it freely.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit;
using MelnoTec.DMS.ClientPlugin.ERP.Models;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs.Mgmt
{
  /// <summary>
  /// Interaction logic for DialogPreviewDialog.xaml
  /// </summary>
  public partial class DialogPreviewDialog : System.Windows.Window
  {
    /// <summary>
    /// Keeps the caps computed in the constructor. The MaxWidth and MaxHeight properties are later
    /// reset to infinity.
    /// </summary>
    private double maxWidth;
    private double maxHeight;
    public DialogPreviewDialog(IParentWindow pwin, bool isFullScreen)
      : base()
    {
      InitializeComponent();
      double pwidth;
      double pheight;
      this.GetWindowSize(pwin.Handle, out pwidth, out pheight);
      this.maxHeight = pwidth * 0.9;
      this.MaxHeight = maxHeight;
      this.maxWidth = pheight * 0.9;
      this.MaxWidth = maxWidth;
      // MinWidth and Width are both 550, so the window never starts narrower than 550.
      this.MinWidth = 550;
      this.Width = 550;
    }

    /// <summary>
    /// Runs after the first render. Switching to manual sizing keeps later content changes from
    /// resizing the window.
    /// </summary>
    protected override void OnContentRendered(EventArgs e)
    {
      base.OnContentRendered(e);

      if(SizeToContent != SizeToContent.Manual)
      {
        SizeToContent = SizeToContent.Manual;
      }
      this.MaxWidth = Double.PositiveInfinity;
      this.MaxHeight = Double.PositiveInfinity;
    }
    private void Close_Button_Click(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
    {
      Close();
    }

  }
}
