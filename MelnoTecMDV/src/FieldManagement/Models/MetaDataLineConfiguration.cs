/*
 * Edits the configuration of a single-line metadata field, held as one string of the form
 * mask|length. The constructor parses it into either mask mode or length mode, and the bound
 * properties switch between the two. GetConfig writes the chosen mode back in the same form, and
 * the starting values are kept so HasChanges can report edits.
 */
using TorroNix.Views;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using System;
using System.Globalization;
using System.Windows;
using static MelnoTec.Common.tr;

namespace TorroNix.FieldManagement.Models
{
    internal class MetaDataLineConfiguration : ViewModelBase, IConfigModel
    {
        private readonly int DefaultLength = 10;
        private IParentWindow m_ParentWindow;
        private string m_InitialMask;
        private int m_InitialLength;

        public MetaDataLineConfiguration(IParentWindow parentWindow, bool isReadOnly, string config)
        {
            IsReadOnly = isReadOnly;
            m_ParentWindow = parentWindow;

            // These are the defaults when the string is empty or lacks a usable part: no mask and
            // a length of 10.
            Mask = null;
            Length = DefaultLength;

            if (!string.IsNullOrEmpty(config))
            {
                // The last '|' splits the string, so a mask may itself contain '|'; without any
                // '|' the defaults stay. For example, "AA-99|0" gives Mask "AA-99", and "|25"
                // gives Length 25.
                int pos = config.LastIndexOf('|');
                if (pos >= 0)
                {
                    if (pos > 0)
                        Mask = config.Substring(0, pos);

                    // A trailing '|' or a non-numeric tail keeps the default length, so "|x"
                    // yields 10.
                    if (pos < config.Length - 1)
                    {
                        int length;
                        if (int.TryParse(config.Substring(pos + 1), out length))
                            Length = length;
                    }
                }
            }

            // Any mask selects mask mode and forces Length to 0; without a mask, Mask becomes
            // empty instead of null.
            if (string.IsNullOrEmpty(Mask))
            {
                UseMask = false;
                Mask = string.Empty;
            }
            else
            {
                UseMask = true;
                Length = 0;
            }

            // Taken after this normalization, so HasChanges compares with what the dialog first
            // showed, not with the raw string.
            m_InitialMask = Mask;
            m_InitialLength = Length;
        }

        public IHelperService HelperService
        {
            get { return this.GetService<IHelperService>(); }
        }

        #region Properties --> Done

        public string Mask
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }
        public int Length
        {
            get { return GetValue<int>(); }
            set { SetValue(value); }
        }
        public bool UseMask
        {
            get { return GetValue<bool>(); }
            set
            {
                // Exactly one editor is enabled in each mode; both still read as disabled while
                // IsReadOnly is true.
                SetValue(value);
                EnableMask = value;
                EnableLength = !value;
            }
        }
        public bool IsReadOnly
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public bool EnableMask
        {
            get { return GetValue<bool>() && !IsReadOnly; }
            set { SetValue(value); }
        }
        public bool EnableLength
        {
            get { return GetValue<bool>() && !IsReadOnly; }
            set { SetValue(value); }
        }
        public int MaxLength
        {
            get { return (IsReadOnly ? 256 : 128); }
        }
        public bool ShowMaskError
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
        public CultureInfo CurrentCulture
        {
            get { return TranslationManager.CurrentCulture; }
        }
        /// <summary>
        /// returns True if a mask is set or the length is positive
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (UseMask)
                    return !string.IsNullOrEmpty(Mask);
                else
                    return (Length > 0);
            }
        }
        /// <summary>
        /// Returns true if changes on dialog has been done
        /// </summary>
        public bool HasChanges
        {
            get
            {
                // Only the active mode's value is compared with its starting value.
                if (UseMask)
                    return (Mask != m_InitialMask);
                else
                    return (Length != m_InitialLength);
            }
        }
        #endregion //Properties

        public int DefaultHeight
        {
            get { return 120; }
        }
        public string GetConfig()
        {
            // Mask mode writes "mask|0" and length mode writes "|length" (Length 25 gives "|25");
            // the constructor reads both back into the same mode.
            if (UseMask)
                return Mask + "|0";
            else
                return "|" + Length.ToString(); ;
        }

        //  Dialog for help
        private static ShowHtml s_HelpDialog;
        #region Command
        [Command]
        public void ShowHelp()
        {
            // All instances share one help window through the static field. The first call creates
            // and shows it, and later calls restore it from minimized and bring it forward.
            if (s_HelpDialog == null)
            {
                s_HelpDialog = new ShowHtml()
                {
                    Title = _("Explanation for mask edit for Meta Data"),
                    HTMLResourceName = "DMSManager.MetaDataLineMask.html",
                    Height = 680
                };
                s_HelpDialog.Owner = HelperService?.CurrentWindow;
                s_HelpDialog.Show();
                s_HelpDialog.Closed += helpDialog_Closed;
            }
            if (s_HelpDialog.WindowState == WindowState.Minimized)
                s_HelpDialog.WindowState = WindowState.Normal;

            s_HelpDialog.Activate();
        }
        private void helpDialog_Closed(object sender, EventArgs e)
        {
            // Forgetting the closed window makes the next ShowHelp create a new one.
            s_HelpDialog = null;
        }

        public bool CanShowHelp()
        {
            // Help is available only in mask mode and when not read-only, because EnableMask
            // covers both.
            return EnableMask;
        }
        #endregion //Command for dialog
    }
}
