/*
 * Wraps either a single checkout or a checkout group as a bindable list entry, exposing display
 * text, icons, timestamps and warning visuals derived from the wrapped checkouts. Both
 * constructors capture the checkouts into an array and subscribe to each one's CheckoutChanged
 * event. On a change, the entry re-announces its state-dependent properties through
 * PropertyChanged so bound views read them again. Most getters compute their values from that
 * array on every read instead of caching, so raising the property names is enough to refresh them.
 * When the group field is set, Name, SubNames and LocalFile switch to group-oriented output.
 */
using TorroNix.Properties;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ComponentModel;
using System.IO;
using static TorroNix.MainActions;
using System.Collections.Generic;
using System.Windows.Media;
using MelnoTec.Common;

namespace TorroNix
{
    public class CheckoutInfoEntry :  INotifyPropertyChanged
    {
        /// <summary>
        /// Selection state of the entry only; it is independent of the checkouts and not raised by
        /// checkout change notifications.
        /// </summary>
        private bool _checked;
        private Checkout[] checkouts;

        //Wenn es ein CheckoutGroup-Eintrag ist
        private CheckoutGroup checkoutGroup;
        public event PropertyChangedEventHandler PropertyChanged;

        internal CheckoutInfoEntry(Checkout c)
        {
            // A single checkout becomes a one-element array so every getter can treat both kinds
            // of entry the same way through Checkouts.
            this.checkouts = new Checkout[] { c };
            // Only display values that depend on the checkout state are re-announced, including the
            // warning properties; Name is not raised here.
            c.CheckoutChanged += new EventHandler(OnCheckoutChanged);
        }

        internal CheckoutInfoEntry(CheckoutGroup cg)
        {
            checkoutGroup = cg;
            // ToArray takes a snapshot of the group's checkouts, so checkouts added to the group
            // later are neither listed nor subscribed by this entry.
            checkouts = cg.Checkouts.ToArray();

            foreach (Checkout ch in Checkouts)
            {
                ch.CheckoutChanged += new EventHandler(OnCheckoutChanged);
            }
        }

        /// <summary>
        /// Runs for any wrapped checkout and re-announces each property whose getter reads checkout
        /// state. A new property derived from LastUpdate, LastModificationTime or
        /// WaitsForFileRelease must be added here, or the view keeps showing its old value.
        /// </summary>
        private void OnCheckoutChanged(object sender, EventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("Image"));
                PropertyChanged(this, new PropertyChangedEventArgs("ImageExtension"));
                PropertyChanged(this, new PropertyChangedEventArgs("IconName"));
                PropertyChanged(this, new PropertyChangedEventArgs("LastChange"));
                PropertyChanged(this, new PropertyChangedEventArgs("InWarningState"));
                PropertyChanged(this, new PropertyChangedEventArgs("ShowInfo"));
                PropertyChanged(this, new PropertyChangedEventArgs("ShowWarning"));
                PropertyChanged(this, new PropertyChangedEventArgs("WarningControl"));
            }
        }

        public bool Checked
        {
            get { return _checked; }
            // The event fires on every assignment, even when the value is unchanged.
            set { 
                _checked= value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Checked"));
                }
            }
        }

        public string Name
        {
            get
            {
                Checkout c = Checkouts[0];
                // For a group the label ends in " ..." to signal more documents. If the first
                // checkout is not the group's own item, the label comes from the group's path,
                // e.g. a LocalPath ending in \Plans gives "Plans ..."; otherwise the first item's
                // name is used.
                if (CheckoutGroup != null && Checkouts.Length > 0)
                {
                    if (c.Id != CheckoutGroup.Id)
                    {
                        return Path.GetFileName(checkoutGroup.LocalPath) + " ...";
                    }
                    else
                    {
                        return c.Item.Name + " ...";
                    }
                }
                return c.Item.Name;
            }
        }

        public String SubNames
        {
            get
            {
                if (checkoutGroup == null)
                {
                    return String.Empty;
                }
                // Joins the names of the members other than the group's own item with " ...", so
                // names A and B give "A ...B"; non-group entries yield an empty string.
                return String.Join(" ..." , Checkouts.Where(a=>a.Id != CheckoutGroup.Id).Select(a=>a.Item.Name).ToArray());
            }
        }

        public string Connection
        {
            get
            {
                // Uses the connection of the first checkout's parent for the whole entry; the text
                // only differs by whether that connection is a server or a database.
                if (checkouts[0].Parent.Connection.IsServerConnection)
                    return tr._("Verbunden mit Server '{0}'", checkouts[0].Parent.Connection.Name);
                else 
                    return tr._("Verbunden mit Datenbank '{0}'", checkouts[0].Parent.Connection.Name);

            }
        }

        public string LocalFile
        {
            get {
                // Groups show the group's path and single entries the checkout's local file, both
                // passed through Helper.DetectSpecialPath.
                if (CheckoutGroup != null)
                {
                    return Helper.DetectSpecialPath(this.CheckoutGroup.LocalPath);
                }
                return Helper.DetectSpecialPath(Checkouts[0].LocalFile); }
        }
        public string LastChange
        {
            get
            {
                // Shows the latest modification among all wrapped checkouts; with modifications at
                // 09:00 and 11:30 on the same day, 11:30 is displayed.
                DateTime maxValue = Checkouts.Select(a=>a.LastModificationTime).Max();
                return tr._( "({0} {1})" , maxValue.ToShortDateString(), maxValue.ToLongTimeString());                
            }
        }

        public bool InWarningState
        {
            // True when at least one checkout waits for file release or was modified after its
            // last update, so one such member puts the whole group in warning state.
            get { return Checkouts.Any(a=>a.WaitsForFileRelease || a.LastUpdate < a.LastModificationTime); }
        }

        public Visibility ShowInfo
        {
            // ShowInfo and ShowWarning are exact opposites, so only one of the two areas is
            // visible at a time.
            get { return (InWarningState)?Visibility.Collapsed:Visibility.Visible; }
        }

        public Visibility ShowWarning
        {
            get { return (InWarningState)?Visibility.Visible:Visibility.Collapsed; }
        }


        public UIElement WarningControl
        {
            
            get {
                // Builds a new TextBlock on each read, or returns null when no warning applies. In
                // both branches, waiting for file release takes priority over modification after
                // checkout.
                if (Checkouts.Length == 1)
                {
                    if (Checkouts[0].WaitsForFileRelease)
                    {
                        return new TextBlock()
                        {
                            TextWrapping = TextWrapping.Wrap,
                            Inlines = {
                                        tr._("Das Dokument wartet auf einen Wiedereintrag."),
                                        new Bold(new Run(tr._("Wiedereintragung durchführen.")))
                                    }
                        };

                    }
                    else if (Checkouts[0].LastUpdate < Checkouts[0].LastModificationTime)
                    {
                        return new TextBlock()
                        {
                            TextWrapping = TextWrapping.Wrap,
                            Inlines = { tr._("Dokument wurde nach dem Checkout geändert.") }
                        }; 
                    }
                }
                else if (Checkouts.Length > 1)
                {
                    TextBlock tb = new TextBlock();
                    tb.TextWrapping = TextWrapping.Wrap;                    
                    // The count decides the wording: one waiting document is named, and several
                    // are summarized, e.g. three waiting checkouts give the message with 3.
                    List<string> names = Checkouts.Where(a => a.WaitsForFileRelease).Select(a => a.Item.Name).ToList();
                    if (names.Count == 1)
                    {
                        tb.Inlines.Add(tr._("Das Dokument '{0}' wartet auf einen Wiedereintrag.", names[0]));
                        tb.Inlines.Add(new Bold(new Run(tr._("Wiedereintragung durchführen."))));
                        return tb;
                    }
                    if (names.Count > 1)
                    {
                        tb.Inlines.Add(tr._("Die Dokumente ({0} Stück) warten auf einen Wiedereintrag.", names.Count));
                        tb.Inlines.Add(new Bold(new Run(tr._("Wiedereintragung durchführen."))));
                        return tb;
                    }

                    // Reached only when no checkout waits for release; the modified-after-update
                    // condition is then worded the same way.
                    names = Checkouts.Where(a => a.LastUpdate < a.LastModificationTime).Select(a => a.Item.Name).ToList();
                    if (names.Count == 1)
                    {
                        tb.Inlines.Add(tr._("Das Dokument '{0}' wurde nach dem Checkout geändert.", names[0]));
                        return tb;
                    }
                    else if (names.Count > 1)
                    {
                        tb.Inlines.Add(tr._("{0} Dokumente wurden nach dem Checkout geändert.", names.Count));
                        return tb;
                    }                                        
                }

                // Also reached by a single checkout with no warning condition and by an empty
                // array.
                return null;
            }
        }

        public ImageSource Image
        {
            get
            {
                if (Checkouts == null || Checkouts.Length == 0)
                    return null;
                // The icon comes from the first checkout's file extension, so a group shows its
                // first member's icon.
                return IconWrapper.getSystemIconForExtension(Path.GetExtension(Checkouts[0].LocalFile));
            }
        }

        public String IconName
        {
            get {

                if (Checkouts == null || Checkouts.Length == 0)
                    return null;


                // One checkout uses no extra icon; two or more, which only the group constructor
                // can produce, get the link icon.
                if (Checkouts.Length == 1)
                {
                    return null;
                }
                return "TreeLinkIcon.png";
            }
        }

        internal Checkout[] Checkouts
        {
            get { return checkouts; }
            private set { checkouts= value; }
        }

        internal CheckoutGroup CheckoutGroup
        {
            get { return checkoutGroup; }
            private set { checkoutGroup = value; }
        }
    }
}
