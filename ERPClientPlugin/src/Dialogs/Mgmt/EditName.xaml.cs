/*
 * Window for entering a name. Keyboard focus is placed in the name editor as soon as the root grid
 * has loaded, so the user can type right away.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MelnoTec.Common.WPF;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs.Mgmt
{
  /// <summary>
  /// Interaction logic for EditName.xaml
  /// </summary>
  partial class EditName : Window
  {
    public EditName()
    {
      InitializeComponent();
    }

    private void Window_Loaded(Object sender, RoutedEventArgs e)
    {
    }

    private void GridRoot_Loaded(Object sender, RoutedEventArgs e)
    {
      Keyboard.Focus(nameEdit);
    }
  }
}
