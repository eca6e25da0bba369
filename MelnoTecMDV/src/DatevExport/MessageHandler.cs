/*
 * View model of the export progress window. It implements IMessageHandler so export code can
 * report status text, progress and protocol entries. SetMessage, AddProtocolEntries and
 * SetProgress queue their updates with BeginInvoke on the helper service's dispatcher, so the
 * bound properties and EntryList change only on that thread even when called from elsewhere.
 * ShowMessage instead uses a blocking Invoke. The Close and CopyToClipboard commands are enabled
 * by CanClose and CanCopyToClipboard, which depend on IsFinished and on EntryList having entries.
 */
using MelnoTec.Common;
using MelnoTec.Common.Base.CSV;
using MelnoTec.Common.WPF;
using MelnoTec.DATEVconnect;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.SME.GUI;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using TypeWrapper = MelnoTec.DATEVconnect.TypeWrapper;

namespace TorroNix.DatevExport
{
    class MessageHandler : ViewModelBase, IMessageHandler
    {
        /// <summary>
        /// Changed only on the dispatcher thread; the copy command reads it to build the clipboard
        /// text.
        /// </summary>
        public ObservableCollection<TypeWrapper.ProtocolEntryWrapper> EntryList { get; } = new ObservableCollection<TypeWrapper.ProtocolEntryWrapper>();

        public MessageHandler()
        {
        }

        public double BigFontSize
        {
            get
            {
                return 16;
            }
        }

        public string StatusFontColor { get { return GetValue<string>("StatusFontColor"); } set { SetValue<string>(value, "StatusFontColor"); } }

        /// <summary>
        /// The getter returns the fixed text 'Nachricht' whatever value was set.
        /// </summary>
        public string Text { get { return "Nachricht"; } set { SetValue<string>(value, "Text"); } }

        /// <summary>
        /// CanClose returns this value, so the Close command stays disabled until export code sets
        /// it to true.
        /// </summary>
        public bool IsFinished { get; set; }

        public ISMEHelperService HelperService
        {
            get
            {
                return this.GetService<ISMEHelperService>();
            }
        }

        public string ProgressMessage { get { return GetValue<string>("ProgressMessage"); } set { SetValue<string>(value, "ProgressMessage"); } }

        public double ProgressValue { get { return GetValue<double>("ProgressValue"); } set { SetValue<double>(value, "ProgressValue"); } }

        /// <summary>
        /// Info shows blue and Exception red; Debug, Warning and any other type show gray.
        /// </summary>
        public void SetMessage(string s, MelnoTec.DATEVconnect.TypeWrapper.Type type = TypeWrapper.Type.Debug)
        {
            HelperService.ThreadDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                ProgressMessage = s;

                switch (type)
                {
                    case TypeWrapper.Type.Debug:
                        StatusFontColor = "Gray";
                        break;
                    case TypeWrapper.Type.Info:
                        StatusFontColor = "Blue";
                        break;
                    case TypeWrapper.Type.Warning:
                        StatusFontColor = "Gray";
                        break;
                    case TypeWrapper.Type.Exception:
                        StatusFontColor = "Red";
                        break;
                    default:
                        StatusFontColor = "Gray";
                        break;
                }
            }));
        }

        /// <summary>
        /// A null array is ignored; otherwise the entries are appended in order within one queued
        /// dispatcher call.
        /// </summary>
        public void AddProtocolEntries(params MelnoTec.DATEVconnect.TypeWrapper.ProtocolEntryWrapper[] entries)
        {
            if (entries != null)
            {
                HelperService.ThreadDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    foreach (var entry in entries)
                    {
                        EntryList.Add(entry);
                    }
                }));
            }
        }

        public void ShowMessage(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return;
            }

            // Off the dispatcher thread, the method re-enters itself synchronously on that thread,
            // so the error box is raised on the UI thread and the caller waits until that call
            // returns.
            if (HelperService?.ThreadDispatcher.CheckAccess() == false)
            {
                HelperService.ThreadDispatcher.Invoke(new Action(() =>
                {
                    ShowMessage(s);
                }));
                return;
            }

            HelperService.ShowMessage(s, tr._("Fehler"), MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None);
        }

        public bool CanCopyToClipboard()
        {
            return EntryList.Any();
        }

        [Command]
        public void CopyToClipboard()
        {
            // Builds tab-separated text with a translated header row and CRLF line ends. Each
            // field goes through CSVHelper.GetCSVString with a tab separator and a double-quote
            // character, and the time uses the pattern dd.MM.yyyy HH:mm:ss.
            string output = tr._("Typ\tZeitstempel\tDatei\tNachricht\tAktion") + "\r\n";

            foreach (var msg in EntryList)
            {
                var line = new List<string>();
                line.Add(CSVHelper.GetCSVString(msg.Type.ToString(), '\t', '"'));
                line.Add(CSVHelper.GetCSVString(msg.Time.ToString("dd.MM.yyyy HH:mm:ss"), '\t', '"'));
                line.Add(CSVHelper.GetCSVString(msg.FileName, '\t', '"'));
                line.Add(CSVHelper.GetCSVString(msg.Text, '\t', '"'));
                line.Add(CSVHelper.GetCSVString(msg.Context, '\t', '"'));
                output += string.Join("\t", line) + "\r\n";
            }

            Clipboard.SetText(output);
        }

        public bool CanClose()
        {
            return IsFinished;
        }

        [Command]
        public void Close()
        {
            HelperService.CloseWindow();
        }

        /// <summary>
        /// Each export gets an equal share of 100 percent: finished exports count fully and the
        /// current one adds progressFactor of its share. For example, maxExports 4,
        /// currentExportNumber 1 and progressFactor 0.5 give 25*1 + 25*0.5 = 37.5, so
        /// currentExportNumber counts from zero. A maxExports of 0 gives infinity or NaN rather
        /// than an exception.
        /// </summary>
        public void SetProgress(double progressFactor, int currentExportNumber, int maxExports)
        {
            HelperService.ThreadDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                ProgressValue = (100.0 / maxExports * currentExportNumber) + ((100.0 / maxExports) * progressFactor);
            }));
        }
    }

}
