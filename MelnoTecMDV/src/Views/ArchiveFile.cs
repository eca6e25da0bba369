/*
 * A WPF dialog that marks one or more DMS files as archived, each with its own expiration date.
 * The constructor sorts the files by name and sets up three date arrays that share that order:
 * archive date (end of today), last-modified date and expiration date. The time span combo box,
 * the custom year/month/day spins, the custom date editor and the keep-date checkbox all recompute
 * expirationDate, and IsValid requires every date to be tomorrow or later. ValidateAndShow checks
 * permissions and versions before the dialog is shown. While it is open, session loss and item
 * change notifications can close it with false. The archive button archives each file with its
 * date inside a progress job and then closes with true.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.Windows.Threading;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using DevExpress.Xpf.Editors;

using MelnoTec.DMS.Connection.Types;

using MelnoTec.Common.GUI;
using MelnoTec.SME.GUI.Progress;
using DevExpress.Xpf.Core;

using System.ComponentModel;

using tr = MelnoTec.Common.tr;
using MelnoTec.DMS.Connection;
using Permissions = MelnoTec.DMS.Connection.DMSPermissions;

namespace TorroNix.Views {
    /// <summary>
    /// Interaction logic for ArchiveFile.xaml
    /// </summary>
    internal partial class ArchiveFile : ThemedWindow, INotifyPropertyChanged {
        /// <summary>
        /// Every raise in this class goes through OnPropertyChanged, and each call passes the name
        /// "expirationDateErrorMsg".
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private SystemConnection connection;
        /// <summary>
        /// Sorted by name in the constructor; index i in archiveDate, lastModified and
        /// expirationDate always refers to files[i].
        /// </summary>
        private MelnoTec.DMS.Connection.Types.FileDataInfo[] files;
        /// <summary>
        /// Speichert für jedes Element des files Arrays den individuellen Archivierungszeitpunkt.
        /// </summary>
        private DateTime[] archiveDate;
        /// <summary>
        /// Speichert für jedes Element des files Arrays den Zeitpunkt der letzten Änderung.
        /// </summary>
        private DateTime[] lastModified;
        /// <summary>
        /// Speichert für jedes Element des files Arrays den individuellen Stichtag, der zu Sichtbarkeitentfernen führt.
        /// </summary>
        private DateTime[] expirationDate;

        /// <summary>
        /// Wörterbuch aus msprecified namen und timespanobjekten
        /// </summary>
        private Dictionary<string, ArchiveTimespan> predefinedTimeSpans = new Dictionary<string, ArchiveTimespan>();
        /// <summary>
        /// Prefix of expirationDateDisplay; the date, or the text below, is appended after a space.
        /// </summary>
        private readonly string expirationDateText = tr._("Löschung/Unsichtbar am:");
        /// <summary>
        /// Shown instead of a date when the files' expiration dates are not all equal.
        /// </summary>
        private readonly string differentExpirationDateText = tr._("Individuell");
        private readonly IParentWindow parentWindow;

        /// <summary>
        /// Set in archiveDlg_Closing; VerifyFilesExist stops its file loop once it is true.
        /// </summary>
        private bool mustDispose;

        /// <summary>
        /// Keeps the custom date while custom date mode is off, so turning the mode back on can
        /// restore it if it is still after today.
        /// </summary>
        private DateTime? saveDateTime = null;

        /// <summary>
        /// keepDate controls whether the keep-date checkbox is shown and whether lastModified is
        /// loaded from the server.
        /// </summary>
        public ArchiveFile(SystemConnection connection, MelnoTec.DMS.Connection.Types.FileDataInfo[] info, bool keepDate = false) {
            InitializeComponent();
            this.parentWindow = new WpfParentWindow(this);
            this.connection = connection;

            // Case-insensitive order; the name list, the per-file arrays and the archive loop all
            // follow it.
            this.files = info.OrderBy(c => c.Name, StringComparer.InvariantCultureIgnoreCase).ToArray();


            //Datetime at 23:59:59 of today to disable all dates before tomorrow
            archiveDate = Enumerable.Repeat<DateTime>(DateTime.Today.AddDays(1).AddSeconds(-1), info.Length).ToArray();
            // Today is before tomorrow, so IsValid is false until a time span or custom date sets
            // later dates.
            expirationDate = Enumerable.Repeat<DateTime>(DateTime.Today, info.Length).ToArray();

            // Default used when keepDate is false; with keepDate it is replaced below.
            lastModified = Enumerable.Repeat<DateTime>(DateTime.Today, info.Length).ToArray();

            nameLabel.Text = string.Join("\n", this.files.Select(c => c.Name));
            // tr.P_ picks the singular or plural form from the file count.
            dateiLabel.Content = tr.P_("{1} Datei", "{1} Dateien", this.files.Length);
            // Chosen once by file count and never changed afterwards.
            expirationDateErrorMsg = tr.P_("Das angegebene Verfallsdatum liegt in der Vergangenheit", "Die angegebenen Verfallsdaten liegen in der Vergangenheit", files.Length);

            if (!keepDate) {
                //Vergangenheitsdaten müssen hier nicht geholt werden
                checkKeepDate.Visibility = Visibility.Collapsed;
                checkKeepDateLabel.Visibility = Visibility.Collapsed;
            } else {
                // One version key "Id@MaxVersion" is requested per sorted file, and the result is
                // read by position, so lastModified[i] belongs to files[i]. Without keepDate,
                // lastModified stays at today.
                lastModified = connection.GetVersions(files.Select(c => c.Id + "@" + c.MaxVersion).ToArray(), session: false).Select(c => c.Created).ToArray();
            }

            var conf = this.connection.Configuration;

            // With no server spans the combo box holds only the custom entry, and only if the user
            // may edit archive dates.
            if (conf.ArchiveTimespans != null)
                foreach (var sp in conf.ArchiveTimespans) {
                    // Dictionary.Add throws on a duplicate span name.
                    predefinedTimeSpans.Add(sp.Name, sp);
                    comboBoxTimeSpan.Items.Add(sp.Name);
                }

            if (Helper.HasPermission(conf, Permissions.FilesArchiveEdit)) {
                // A null value marks the custom entry; comboBoxTimeSpanTextChanged and
                // performChangedBackend test for null to tell it apart from server spans.
                predefinedTimeSpans.Add(tr._("Individuell"), null);
                comboBoxTimeSpan.Items.Add(tr._("Individuell"));
                groupBoxCustom.Visibility = Visibility.Visible;

            } else { // benutzer hat keine Berechtigung für benutzerdefinierte Archivierungsdaten

                groupBoxCustom.Visibility = Visibility.Collapsed;
                enableCustomTimespanButton.Visibility = Visibility.Collapsed;
                enableCustomDateButton.Visibility = Visibility.Collapsed;
                customDateBox.Visibility = Visibility.Collapsed;
            }



            // With no entries at all, nothing is selected and expirationDate stays at today, so
            // archiving is refused.
            if (this.predefinedTimeSpans.Count > 0) {
                comboBoxTimeSpan.SelectedIndex = 0;
                groupBoxCustom.IsEnabled = false;
                // Computes the initial expiration dates for the first entry.
                comboBoxTimeSpanTextChanged();
            }
            //frontend updaten
            OnPropertyChanged("expirationDateErrorMsg");
        }

        /// <summary>
        /// Owner used for the error boxes and the progress job opened from this dialog.
        /// </summary>
        IParentWindow IParentWindow() {
            return parentWindow;
        }

        private void OnPropertyChanged(string info) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        /// <summary>
        /// Setzt den Rückgabewert des Dialogs, sofern noch keiner gesetzt ist
        /// </summary>
        private void doneDialog(bool o) {
            // The first result wins; later calls, such as cancel after a connection error, are
            // ignored.
            if (!this.DialogResult.HasValue)
                this.DialogResult = o;
        }

        /// <summary>
        /// Example: on 10 March the limit is 11 March 00:00, so any expiration of 10 March fails; a
        /// null array also fails.
        /// </summary>
        public bool IsValid {
            get {
                var date = DateTime.Today.AddDays(1);
                if (expirationDate == null || expirationDate.Any(c => c < date))
                    return false;
                return true;
            }
        }

        string expirationDateErrorMsg; //kann sich zur Laufzeit nicht verändern, muss nicht als DependecyProperty verwaltet werden.

        /// <summary>
        /// Returns false without showing the dialog when a check fails; otherwise the parent hosts
        /// it, or it opens modal with no owner.
        /// </summary>
        public System.Nullable<bool> ValidateAndShow(IParentWindow parentWnd) {
            var ownerWindow = parentWnd;

            // Feststellen, ob Archivieren darf (Datei muss im letzten Abschnitt sein)
            var conf = connection.Configuration;

            // Without edit permission the user can only pick server spans, so an empty list leaves
            // nothing to choose.
            if (!Helper.HasPermission(conf, Permissions.FilesArchiveEdit)) {
                if (conf.ArchiveTimespans == null || conf.ArchiveTimespans.Length == 0) {
                    Message.ErrorBox(ownerWindow, tr._("Archivierungsfristen konnten nicht von Server geholt werden"));
                    return false;
                }
            }
            foreach (var file in files) {
                // The first file not on its last version aborts with an error naming it.
                if (!file.OnLastVersion) {
                    Message.ErrorBox(ownerWindow, tr._("{0} ist nicht die letzte Datei in seinem Abschnitt.", file.Name));
                    return false;
                }
            }
            if (ownerWindow != null) {
                this.Closing += delegate (object o, CancelEventArgs e) {
                    // Brings the owner back to the foreground when this dialog closes.
                    Win32.SetForegroundWindow(ownerWindow.Handle);
                };
            }

            if (ownerWindow != null) {
                return ownerWindow.HostDialog(this);
            }
            return this.ShowDialog(IntPtr.Zero);
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e) {
            doneDialog(false);
        }

        private void archiveDlg_Loaded(object sender, RoutedEventArgs e) {
            // Both handlers are removed again in archiveDlg_Closing.
            connection.SessionLost += lostConnection;
            connection.ItemNotifications += Connection_ItemNotifications;

        }

        private void Connection_ItemNotifications(object sender, DMSItemNotificationEventArgs e) {
            // Only Changed notifications are checked; other notification types are ignored.
            VerifyFilesExist(e.Notifications.Where(c => c.Type == MelnoTec.DMS.Connection.DMSItemNotification.NotificationType.Changed));
        }


        private void lostConnection(object sender, SessionLostEventArgs e) {
            //eventhandler nicht in dispatcherthread
            if (!Dispatcher.CheckAccess()) {
                // The handler can run off the UI thread, so it posts itself to the dispatcher and
                // returns.
                Dispatcher.BeginInvoke(new EventHandler<SessionLostEventArgs>(lostConnection), sender, e);
                return;
            }
            // Unsubscribes before setting DialogResult, which closes the dialog.
            connection.SessionLost -= lostConnection;
            this.DialogResult = false;
        }

        /// <summary>
        /// Prüft, ob der Client für die Dateien in files archivieren kann.
        /// </summary>
        private void VerifyFilesExist(IEnumerable<MelnoTec.DMS.Connection.DMSItemNotification> notifications) {
            if (notifications == null || !notifications.Any())
                return;

            FileSystemEntry[] entries;
            bool error;

            try {
                // Keeps only the IDs of files shown in this dialog; notifications for other items
                // end the check here.
                var itemIds = notifications.Select(c => c.ItemId).Where(FilesContains).ToArray();
                if (itemIds == null || !itemIds.Any())
                    return;

                entries = connection.GetEntries(itemIds).ToArray();
            } catch (Exception ex) {
                // The error box and the false result are posted to the dispatcher only when this
                // runs off the UI thread.
                Logging.WriteException(ex);
                if (!Dispatcher.CheckAccess()) {
                    Dispatcher.BeginInvoke(new Action(() => {
                        Message.ErrorBox(IParentWindow(), tr._("Die Markierung als archiviert konnte für die ausgewählte Datei nicht gesetzt werden. Die Verbindung zum Server ist möglicherweise unterbrochen."));
                        doneDialog(false);
                    }));
                }
                return;
            }

            error = false;
            foreach (var file in files) {
                var entry = entries.FirstOrDefault(c => c.Id == file.Id);
                if (entry != null) {
                    //file still exists
                    try {
                        // An entry counts as failed when it has no lock or its lock flags do not
                        // include LockFlags.Other.
                        if (entry.Lock == null || (entry.Lock.Flags & MelnoTec.DMS.Connection.Types.LockFlags.Other) == 0) {
                            error = true;
                            // Unsubscribing stops later notifications from raising the same error
                            // again.
                            connection.ItemNotifications -= Connection_ItemNotifications;
                            if (!Dispatcher.CheckAccess()) {
                                Dispatcher.BeginInvoke(new Action(() => {
                                    Message.ErrorBox(IParentWindow(), tr._("{0} konnte nicht exklusiv gesperrt werden. Möglicherweise wird diese Datei von einem anderen Nutzer bearbeitet.", file.Name));
                                    doneDialog(false);
                                }));
                            }
                        }
                    } catch (Exception) {
                        // An exception while reading the lock is reported as the item no longer
                        // existing.
                        error = true;
                        connection.ItemNotifications -= Connection_ItemNotifications;
                        if (!Dispatcher.CheckAccess()) {
                            Dispatcher.BeginInvoke(new Action(() => {
                                Message.ErrorBox(IParentWindow(), tr._("Der Ordner oder die Datei {0} existiert nicht mehr", file.Name));
                                doneDialog(false);
                            }));
                        }
                    }
                    // Only the first failing file is reported, and the loop also ends once the
                    // dialog is closing.
                    if (mustDispose || error)
                        break;
                }
            }
        }

        private void archiveDlg_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            // Undoes the subscriptions from archiveDlg_Loaded.
            connection.ItemNotifications -= Connection_ItemNotifications;
            connection.SessionLost -= lostConnection;
            mustDispose = true;
        }


        private void boxTimeSpan_DropDownClosed(object sender, EventArgs e) {
            // Recomputes when the user closes the drop-down list.
            comboBoxTimeSpanTextChanged();
        }

        private void expirationDatetime_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e) {

            var spin = sender as DevExpress.Xpf.Editors.SpinEdit;
            // Spins inside the disabled custom group are ignored, so resetting them to zero for a
            // server span does not recompute.
            if (spin != null && spin.IsEnabled) {
                performChangedBackend();
            }
            OnPropertyChanged("expirationDateErrorMsg");
        }

        private void comboBoxTimeSpanTextChanged() {
            if (!comboBoxTimeSpan.IsEnabled) {
                return;
            }
            try {
                var selectedSpan = comboBoxTimeSpan.Text;
                // Unknown text returns early, but the finally block still runs
                // performChangedBackend, which sets every date to now and makes the dates invalid.
                if (!this.predefinedTimeSpans.ContainsKey(selectedSpan)) {
                    return;
                }
                if (!this.predefinedTimeSpans.ContainsKey(selectedSpan)
                    || this.predefinedTimeSpans[selectedSpan] != null) {
                    // A server span fixes the period, so the custom spins are zeroed and disabled.
                    groupBoxCustom.IsEnabled = false;
                    upDownYears.EditValue = 0;
                    upDownMonths.EditValue = 0;
                    upDownDays.EditValue = 0;
                } else { //eigenes
                    // The custom entry starts with a period of 10 years, which the user can then
                    // edit.
                    groupBoxCustom.IsEnabled = true;
                    upDownYears.Value = 10;
                    upDownMonths.Value = 0;
                    upDownDays.Value = 0;
                }
            } finally {
                //Datum mathematik
                performChangedBackend();
                OnPropertyChanged("expirationDateErrorMsg");
            }
        }

        /// <summary>
        /// Picks one of three sources: no valid selection, a server span, or the custom spins. It
        /// writes one expiration date per file and then refreshes the label.
        /// </summary>
        private void performChangedBackend() {
            var selectedSpan = comboBoxTimeSpan.Text;

            //Datum mathematik
            if (string.IsNullOrWhiteSpace(selectedSpan) || !this.predefinedTimeSpans.ContainsKey(selectedSpan)) {
                // change all dates to today to disable them
                expirationDate = Enumerable.Repeat<DateTime>(DateTime.Now, files.Length).ToArray();

            } else if (this.predefinedTimeSpans.ContainsKey(selectedSpan)
                  && this.predefinedTimeSpans[selectedSpan] != null) { //archive date plus spantimeperiod equals expirationdate for each element
                ArchiveTimespan sp = this.predefinedTimeSpans[selectedSpan];

                for (Int32 i = 0; i < files.Length; i++) {
                    // Each file keeps its own base date, for example the end of its last-modified
                    // day when keep-date is on.
                    DateTime archiveDate = this.archiveDate[i];// ignore time (set to 23:59:59)
                    expirationDate[i] = calcExpirationDate(archiveDate, sp.Years, sp.Months, sp.Days);
                }

            } else { //custom
                // An empty spin counts as zero.
                Int32 years = Convert.ToInt32(upDownYears.EditValue ?? 0);
                Int32 months = Convert.ToInt32(upDownMonths.EditValue ?? 0);
                Int32 days = Convert.ToInt32(upDownDays.EditValue ?? 0);

                for (Int32 i = 0; i < files.Length; i++) {
                    DateTime archiveDate = this.archiveDate[i];
                    expirationDate[i] = calcExpirationDate(archiveDate, years, months, days);
                }
            }
            reloadExpirationDateDisplay();
        }

        private void reloadExpirationDateDisplay() {
            String expirationTextContent = String.Empty;

            // Outside custom time span mode the label shows only the prefix, and the span error
            // text is not updated.
            if (enableCustomTimespanButton.IsChecked.GetValueOrDefault()) {
                // For example, keep-date with files changed on different days gives different
                // dates, and the label shows the individual text.
                expirationTextContent = expirationDate.Distinct().Count() > 1 ? differentExpirationDateText : expirationDate[0].ToShortDateString();

                if (!IsValid) {
                    spanExpirationDateErrorDisplay.Text = expirationDateErrorMsg;
                } else {
                    spanExpirationDateErrorDisplay.Text = string.Empty;
                }

            }
            expirationDateDisplay.Content = expirationDateText + ' ' + expirationTextContent;

            OnPropertyChanged("expirationDateErrorMsg");
        }

        private void customDateFinalized(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e) {

            var dateEdit = sender as DevExpress.Xpf.Editors.DateEdit;
            // Only reacts while the date editor is enabled.
            if (dateEdit != null && dateEdit.IsEnabled) {
                performChangedFEDate();

            }
        }

        /// <summary>
        /// Bei Enter im Datumsfeld wird der Fokus auf das nächste Element verschoben.
        /// </summary>
        private void datePatternKeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                e.Handled = true;
            }
        }

        /// <summary>
        /// Applies the custom date from the date editor to every file when custom date mode is on.
        /// When the mode is off, it stores the current date and clears the editor.
        /// </summary>
        private void performChangedFEDate() {
            bool useAsError = false;
            DateTime selDate = DateTime.Today;

            if (enableCustomDateButton.IsChecked.GetValueOrDefault()) {

                // A stored date later than today is put back into the editor and cleared from
                // storage; no dates are recalculated in this call.
                if (saveDateTime != null && saveDateTime > DateTime.Today) {
                    // Checking if there was a date selected and it survived the buttonclicks
                    customArchiveDate.EditValue = saveDateTime;
                    saveDateTime = null;
                    return;
                    
                } else if (customArchiveDate.EditValue != null && customArchiveDate.EditValue is DateTime datetime) {
                    useAsError = true;
                    selDate = datetime;
                }
            } else {
                // saving date for later use
                if (customArchiveDate.EditValue != null && customArchiveDate.EditValue is DateTime datetime) {
                    // The date is kept so it can be restored when custom date mode is turned on
                    // again.
                    saveDateTime = datetime;
                }
                customArchiveDate.Clear();
                // Leaves expirationDate as the time span code last set it.
                return;
            }
            // All files get the same date, with the time dropped.
            expirationDate = Enumerable.Repeat<DateTime>(selDate.Date, files.Length).ToArray();

            // The error shows only when a date was actually picked; with an empty editor the dates
            // stay at today, and no message appears.
            if (!IsValid & useAsError) {
                dateExpirationDateErrorDisplay.Text = expirationDateErrorMsg;
            } else {
                dateExpirationDateErrorDisplay.Text = string.Empty;
            }

            OnPropertyChanged("expirationDateErrorMsg");
        }

        private void enableTimespanSelection(object sender, DependencyPropertyChangedEventArgs e) {

            // Runs in this order so that a date from custom date mode, when one is set, replaces
            // the dates computed from the time span.
            performChangedBackend();
            performChangedFEDate();

        }

        /// <summary>
        /// Adds days, then months, then years, and drops the time. Example: 30 Jan plus 1 day gives
        /// 31 Jan, and plus 1 month gives 28 Feb in a non-leap year; adding the month first would
        /// give 28 Feb plus 1 day, which is 1 Mar.
        /// </summary>
        DateTime calcExpirationDate(DateTime dt, int years, int months, int days) {
            // die reihenfolge in der die Methoden hier aufgerufen werden ist wichtig 
            // sonst verschieben sich die Monate wg. unterschiedlich vieler tage im monat

            DateTime dtexp = dt.AddDays(days);
            dtexp = dtexp.AddMonths(months);
            dtexp = dtexp.AddYears(years);
            return dtexp.Date;

        }


        private void checkKeepDate_CheckChanged(object sender, RoutedEventArgs e) {
            var box = sender as CheckBox;

            if (box != null) {
                if (box.IsChecked.GetValueOrDefault()) {
                    for (Int32 i = 0; i < files.Length; i++) {
                        // Example: a file last modified 5 May 14:12 gets an archive date of 5 May
                        // 23:59:59; the time is dropped again when expiration dates are computed.
                        archiveDate[i] = lastModified[i].Date.AddDays(1).AddSeconds(-1);
                    }

                } else {
                    for (Int32 i = 0; i < files.Length; i++) {
                        // Back to the end of today for every file, as set in the constructor.
                        archiveDate[i] = DateTime.Today.AddDays(1).AddSeconds(-1);
                    }
                }

                // Expiration dates are recomputed from the new archive dates only in custom time
                // span mode.
                if (enableCustomTimespanButton.IsChecked.GetValueOrDefault()) {
                    performChangedBackend();
                }
                OnPropertyChanged("expirationDateErrorMsg");
            }
        }

        /// <summary>
        /// Makes the labels act as click targets for their radio buttons and checkbox.
        /// </summary>
        private void actionEnableTimespanOrDate(object sender, MouseButtonEventArgs e) {
            var label = sender as Label;
            if (label != null) {
                switch (label.Name) {
                    case "customDateLabel":
                        enableCustomDateButton.IsChecked = true;
                        break;
                    case "customTimespanLabel":
                        enableCustomTimespanButton.IsChecked = true;
                        break;
                    case "checkKeepDateLabel":
                        // A disabled label must not toggle the checkbox.
                        if (!label.IsEnabled) {
                            //do nothing
                            break;
                        }
                        // Flips true and false; an indeterminate checkbox stays null.
                        checkKeepDate.IsChecked = (checkKeepDate.IsChecked == null ? (bool?)null : !(bool)checkKeepDate.IsChecked);
                        break;
                    default:
                        break;
                }
            }
        }

        private void archiveButton_Click(object sender, RoutedEventArgs e) {
            // Checks again before archiving, because each input path can leave dates that are too
            // early.
            if (!IsValid) {
                Message.ErrorBox(IParentWindow(), tr._("Das angegebene Verfallsdatum liegt in der Vergangenheit."));
                return;
            }
            // Passed to every ArchiveFile call, so it applies to all files alike.
            bool keepDate = checkKeepDate.IsChecked.GetValueOrDefault();

            // progressbar um archivieren zu fenster
            Action<IProgressParentWindow> parameter = delegate (IProgressParentWindow progress) {
                // Server updates are held back until the using block ends, which is after the last
                // file.
                using (connection.RequestDelayedUpdates()) {
                    // Example: 4 files give 25 each; the status reads 0, 25, 50 and 75 before each
                    // file, then 100 when done.
                    double percentEach = 100D / files.Length;

                    for (Int32 i = 0; i < files.Length; i++) {
                        progress.Progress.Status(percentEach * i, tr._("Datei '{0}' archivieren...", files[i].Name));
                        // Uses the expiration date at the same index as the file.
                        connection.ArchiveFile(files[i].Id,  this.expirationDate[i], keepDate);

                    }
                }
                progress.Progress.Status(100, tr._("Archivierung abgeschlossen."), true);
            };

            try {
                ProgressWrapper.RunJob(IParentWindow(), tr._("Dateien archivieren..."),
                        parameter, ProgressWindow.Options.ProgressBarOnly);
            } catch (Exception ex) {
                // A lost session, directly or wrapped in a ContainerException, shows no error
                // here, and the dialog is not closed with true.
                if (ex is DMSSessionLostException || (ex is ContainerException && ex.InnerException is DMSSessionLostException)) {
                    return;
                }
                Message.Error(IParentWindow(), 60, ex, null, tr._("Fehler beim Zurücksetzen des Archiv-Status:\n\n{0}", ex.Unwrap().Message));
                return;
            }

            // Reached only when the job finished without an exception.
            doneDialog(true);
        }

        /// <summary>
        /// Linear search by ID over the files of this dialog; VerifyFilesExist uses it as a filter.
        /// </summary>
        private bool FilesContains(string itemId) {
            var cur = itemId;
            return files.Any(c => c.Id == cur);
        }
    }
}
