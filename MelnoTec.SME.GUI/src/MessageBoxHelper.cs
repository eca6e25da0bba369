/*
 * Extension methods that turn WPF message box buttons and images into their Windows Forms
 * counterparts, and a Windows Forms dialog result back into a WPF result. With them, a message box
 * described in WPF terms can be shown through Windows Forms and its answer read in WPF terms
 * again.
 */
using System.Windows;
using System.Windows.Forms;

namespace MelnoTec.SME.GUI
{
    public static class MessageBoxHelper
    {
        public static MessageBoxButtons ToForms(this MessageBoxButton button)
        {
            switch (button)
            {
                // A value not listed falls through to the OK case and yields OK.
                default:
                case MessageBoxButton.OK:
                    return MessageBoxButtons.OK;
                case MessageBoxButton.OKCancel:
                    return MessageBoxButtons.OKCancel;
                case MessageBoxButton.YesNo:
                    return MessageBoxButtons.YesNo;
                case MessageBoxButton.YesNoCancel:
                    return MessageBoxButtons.YesNoCancel;
            }
        }

        public static MessageBoxIcon ToForms(this MessageBoxImage image)
        {
            switch (image)
            {
                case MessageBoxImage.Hand:
                    return MessageBoxIcon.Hand;
                case MessageBoxImage.Asterisk:
                    return MessageBoxIcon.Asterisk;
                // Unlisted images map to None. WPF's Error, Stop, Warning and Information share
                // numeric values with Hand, Exclamation and Asterisk, so those labels cover them
                // too.
                default:
                case MessageBoxImage.None:
                    return MessageBoxIcon.None;
                case MessageBoxImage.Question:
                    return MessageBoxIcon.Question;
                case MessageBoxImage.Exclamation:
                    return MessageBoxIcon.Exclamation;
            }
        }

        public static MessageBoxResult ToWpf(this DialogResult res)
        {
            switch (res)
            {
                // WPF results have no Abort, Retry or Ignore. Abort, Retry and any unlisted value
                // therefore become Cancel, and Ignore becomes None.
                default:
                case DialogResult.Abort:
                    return MessageBoxResult.Cancel;
                case DialogResult.Cancel:
                    return MessageBoxResult.Cancel;
                case DialogResult.Ignore:
                    return MessageBoxResult.None;
                case DialogResult.No:
                    return MessageBoxResult.No;
                case DialogResult.None:
                    return MessageBoxResult.None;
                case DialogResult.OK:
                    return MessageBoxResult.OK;
                case DialogResult.Retry:
                    return MessageBoxResult.Cancel;
                case DialogResult.Yes:
                    return MessageBoxResult.Yes;
            }
        }
    }
}
