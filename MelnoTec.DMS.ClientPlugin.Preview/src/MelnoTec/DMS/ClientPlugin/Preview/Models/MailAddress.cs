/*
 * Bindable view model for one e-mail address, built from a MimeKit address or from a plain name
 * and address pair, with a command that copies the address to the clipboard and a text form for
 * display.
 */
using System.Text.RegularExpressions;
using System.Linq.Expressions;
using DevExpress.Mvvm;
using MimeKit;
using MimeKit.Utils;
using System.Text;

namespace MelnoTec.DMS.ClientPlugin.Preview.Models;

    internal class MailAddress : ViewModelBase
    {
        public MailAddress(InternetAddress address)
        {
            Name = address.Name;
            // Group addresses keep only the name; Address stays unset, which leaves CopyCommand
            // disabled.
            if (address is MailboxAddress mb)
            {
                Address = (address as MailboxAddress).GetAddress(false);
                Regex regex = new Regex(@"^=\?.*\?=$");
                // An address that is a whole RFC 2047 encoded word, starting with =? and ending
                // with ?=, is decoded into readable text.
                if (regex.IsMatch(Address))
                {
                    string decodedText = Rfc2047.DecodeText( Encoding.ASCII.GetBytes((address as MailboxAddress).Address));
                    Address = decodedText;
                }
            }
            IsLast = false;
            CopyCommand = new DelegateCommand(DoCopy, CanCopy);
        }
        public MailAddress(string name, string addr)
        { 
            Name = name;
            Address = addr;
            IsLast = false;
            CopyCommand = new DelegateCommand(DoCopy, CanCopy);
        }


        public string Name
        {
            get => GetProperty<string>(() => Name);
            set => SetProperty<string>(() => Name, value);
        }

        public string Address
        {
            get => GetProperty<string>(() => Address);
            set => SetProperty(() => Address, value);
        }

        public bool IsLast
        {
            get => GetProperty(() => IsLast);
            set => SetProperty(() => IsLast, value);
        }

        public DelegateCommand CopyCommand { get; private set; }

        private bool CanCopy()
        {
            return !string.IsNullOrEmpty(Address);
        }

        private void DoCopy()
        {
            // Copies the address as text that stays on the clipboard after the application exits,
            // retrying up to 10 times 100 ms apart if the clipboard is busy.
            System.Windows.Forms.Clipboard.SetDataObject(Address, true, 10, 100);
        }

        public override string ToString()
        {
            // Gives Name <Address> when both are present, otherwise whichever one is non-empty,
            // and Address when neither is.
            if (string.IsNullOrEmpty(Name))
            {
                return Address;
            }
            else if (string.IsNullOrEmpty(Address))
            {
                return Name;
            }
            else
            {
                return Name + " <" + Address + ">";
            }
        }
    }
