using System.Diagnostics.CodeAnalysis;
using System.Windows;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;

namespace TorroNix.Views;

/// <summary>
/// Interaktionslogik für AskPassword.xaml
/// </summary>
[SuppressMessage("ReSharper", "ReturnTypeCanBeVoid")]
public partial class AskPassword : ThemedWindow
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="AskPassword" /> class.
    /// </summary>
    public AskPassword()
    {
        InitializeComponent();
    }

    /// <summary>
    ///     Selects text in the current edit control when it becomes loaded and ready to accept keyboard input.
    /// </summary>
    /// <param name="sender">An edit control.</param>
    /// <param name="e">The arguments of the event.</param>
    private void EditControl_Loaded(object sender, RoutedEventArgs e)
    {
        // Only a PasswordBoxEdit gets focus and selection; any other sender is ignored, so reusing
        // this handler on a different editor type does nothing.
        if (sender is PasswordBoxEdit textBox)
        {
            // Focus comes before SelectAll so the selection lands in the control that takes the
            // keyboard input and typing replaces the old text.
            textBox.Focus();
            // Select all text in the PasswordBoxEdit control.
            textBox.SelectAll();
        }
    }
}
