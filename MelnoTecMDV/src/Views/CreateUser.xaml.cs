using System.Windows;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;

namespace TorroNix.Views;

/// <summary>
/// Interaktionslogik für CreateUser.xaml
/// </summary>
public partial class CreateUser
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="CreateUser"/> class.
    /// </summary>
    public CreateUser()
    {
        InitializeComponent();
    }

    #endregion

    private void ControlFocus_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is TextEdit txt)
        {
            txt.Focus();
        }
    }
}
