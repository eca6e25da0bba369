using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Core;
using System.Windows.Controls;
using MelnoTec.Common;
using static MelnoTec.Common.Logging;

namespace TorroNix.Views;

/// <summary>
///     Interaktionslogik für DonationBox.xaml
/// </summary>
public partial class DonationBox : ThemedWindow
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="DonationBox" /> class.
    /// </summary>
    public DonationBox(string donationUrl)
    {
        InitializeComponent();
        // The URL must be set before any navigation; the images load after it.
        this._donationUrl = donationUrl;
        LoadQRCode();
        LoadLogo();
    }

    private readonly string _donationUrl;

    /// <summary>
    ///     Liefert die Spenden-URL.
    /// </summary>
    private string GetDonationUrl()
    {
        return _donationUrl;
    }

    private void LoadQRCode()
    {
        LoadSourceToImage(qrbox, "Icons/RenlarelLogoDonateQuad.png");
    }

    private void LoadLogo()
    {
        LoadSourceToImage(logobox, "Icons/MelveVoDonate.png");
    }

    /// <summary>
    /// A missing image resource is logged and the image stays empty, so the window still opens.
    /// </summary>
    private void LoadSourceToImage(Image control, string file)
    {
        try
        {
            control.Source = Helper.GetResourceFileAsImageSource(file, null);
        }
        catch (Exception exc)
        {
            WriteException(exc);
        }
    }

    private
    void OnGotoDonation(object sender, RoutedEventArgs rea)
    {
        Navigate();
    }

    private void OnGotoDonation(object sender, MouseButtonEventArgs e)
    {
        Navigate();
    }

    private void Navigate()
    {
        try
        {
            // The URL is passed to Process.Start with shell execution, so the shell opens it with the default handler;
            // any failure is logged and shown in an error box.
            Process.Start(new ProcessStartInfo(GetDonationUrl()) { UseShellExecute = true });
        }
        catch (Exception exc)
        {
            WriteException(exc);
            Message.ErrorBox(new WpfParentWindow(this), tr._("Der Service kann nicht gestartet werden. Details: {0}", exc.Unwrap().Message));
        }
    }
}
