/*
 * Code-behind for the applications manager view; its constructor only loads the content defined in
 * XAML through InitializeComponent.
 */
using MelnoTec.BAF.Connection;
using DevExpress.DataProcessing;
using DevExpress.Xpf.Grid;
using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.BAF.Configuration;

/// <summary>
/// Interaction logic for ApplicationsManagerControl.xaml
/// </summary>
public partial class ApplicationsManagerControl : UserControl
{
    public ApplicationsManagerControl()
    {
        InitializeComponent();
    }
}
