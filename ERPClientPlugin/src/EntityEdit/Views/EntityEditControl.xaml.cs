/*
 * A user control that hosts the entity edit area. It takes keyboard focus once it is loaded, and
 * whenever its size changes it reports the width of its inner content control to an
 * EntityEditModel data context.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using DevExpress.Xpf.Docking.Base;
using DevExpress.Xpf.Ribbon;
using static MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models.EntityEditModel;
using GridColumn = DevExpress.Xpf.Grid.GridColumn;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Views {
  /// <summary>
  /// Interaction logic for EntityEditControl.xaml
  /// </summary>
  internal partial class EntityEditControl : UserControl {
    public EntityEditControl() {
      // Builds the element tree from XAML, so contentCtrl exists only after this call.
      InitializeComponent();
    }

    #region Private Functions

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      // Taking focus on load lets keyboard input reach the editor without a click first.
      Focus();
    }

    /// <summary>
    /// Passes the edit area's width, not this control's, to the model.
    /// </summary>
    private void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
      // A null or non-EntityEditModel context is ignored, so no width is reported.
      if (DataContext is EntityEditModel model)
      {
        model.DialogWidth = contentCtrl.ActualWidth;
      }
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
    }
    #endregion
  }
}
