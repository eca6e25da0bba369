/*
 * Shows a modal dialog that asks for a second login factor and returns the entered code. The
 * dialog is bound to an AskTwoFactorModel, and that model's Result and Code are read after the
 * window closes.
 */
using System.Windows;
using TorroNix.Models;
using DevExpress.Xpf.Core;
using static MelnoTec.Common.Logging;

namespace TorroNix.Views;

/// <summary>
///     Interaktionslogik für AskTwoFactor.xaml
/// </summary>
public partial class AskTwoFactor
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="AskTwoFactor" /> class.
    /// </summary>
    public AskTwoFactor()
    {
        InitializeComponent();
    }

    internal static bool GetSecondFactor(MelnoTec.DMS.ClientPlugin.API.IParentWindow parent, TorroNix.SystemConnection connection, out string code)
    {
        // The code stays null on every path that returns false.
        code = null;
        var model = new AskTwoFactorModel();
        // The option to trust the device is turned off and cannot be enabled, and the code starts
        // out empty.
        model.TrustDevice = model.CanTrustDevice = false;
        model.Code = string.Empty;
        var loginForm = new AskTwoFactor
        {
            DataContext = model
        };
        // With no parent window, the dialog runs as its own modal window centred on screen;
        // otherwise the parent hosts it.
        if (parent == null)
        {
            loginForm.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            loginForm.ShowDialog();
        }
        else
        {
            parent.HostDialog(loginForm);
        }

        if (!model.Result)
        {
            return false;
        }

        code = model.Code;
        return true;
    }
}
