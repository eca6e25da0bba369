/*
 * Hosts a rich-text mail editor window. LoadDocument fills the editor from an MHT stream. Closing
 * is decided by the MailMessageViewModel in DataContext. Clicking an address hyperlink hands its
 * URL to the operating system's shell instead of letting the editor navigate.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.ERP.Models.Mail;
using DevExpress.Xpf.Editors;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs.Mail
{
  /// <summary>
  /// Interaction logic for NewMailMessageWindow.xaml
  /// </summary>
  public partial class NewMailMessageWindow : Window
  {
    public NewMailMessageWindow()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Reads the stream as MHT, so the caller has to supply MHT content.
    /// </summary>
    public void LoadDocument(Stream str)
    {
      richEdit.LoadDocument(str, DevExpress.XtraRichEdit.DocumentFormat.Mht, true);
    }


    /// <summary>
    /// AskForClose returning false cancels the close. Any exception is only logged, so the window
    /// still closes.
    /// </summary>
    private void Window_Closing(Object sender, System.ComponentModel.CancelEventArgs e)
    {
      try
      {
        if(this.DataContext is MailMessageViewModel)
          e.Cancel = !(this.DataContext as MailMessageViewModel).AskForClose();
      }
      catch(Exception ex)
      {
        Logging.WriteException(ex);
      }
    }


    private void emailAddressToEdit_RequestNavigation(Object sender, HyperlinkEditRequestNavigationEventArgs e)
    {
      // Marked handled first, so the editor never navigates on its own, even when the URL is empty
      // or opening it fails.
      e.Handled = true;
      if(string.IsNullOrEmpty(e.NavigationUrl))
        return;
      try
      {
        // Process.Start passes the URL to the shell, which opens whatever program is registered
        // for that scheme.
        Process.Start(e.NavigationUrl);
      }
      catch(Exception ex)
      {
        Logging.WriteException(ex);
        Message.ErrorBox(sender as FrameworkElement, tr._("Fehler beim Oeffnen einer E-Mail: {0}", ex.Unwrap().Message), tr._("Fehler"));
      }
    }
  }
}
