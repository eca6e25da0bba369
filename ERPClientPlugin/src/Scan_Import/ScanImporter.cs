/*
 * Lets the user pick one file in a folder of direct scans, hands its path to
 * Helper.MelveVo.ScanImport together with the action's display name, parent window and a scan
 * reference, and turns the returned result into a localized summary shown in a message box. Import
 * has to run before ERPConnection is read, because it is the only place that sets _addon.
 * SetWaitMessage and SetWaitSubMessage write into the one status object that every ProgressStatus
 * model wraps. Config reads the ScanImporter section while holding a shared lock.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF.Models;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Views;
using MelnoTec.DMS.ClientPlugin.ERP.Scan_Import;
using MelnoTec.DMS.Connection;
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Util.ScanImporter;
using MelnoTec.Scanning.ScanGui;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scan_Import
{
    /// <summary>
    /// This class works as the central unit to get our directscans imported
    /// </summary>
    internal class ScanImporter
    {
        private IParentWindow _parentWnd;
        /// <summary>
        /// Created once per importer; each ProgressStatus call builds a new model over this same
        /// status, so messages set here reach every model obtained from this instance.
        /// </summary>
        private WaitWindowStatus _waitWindowStatus;
        private int _viewId;
        private bool _isGlobal;
        private ERPViewAction _action;
        /// <summary>
        /// Stays null until Import is called, so reading ERPConnection earlier throws a
        /// NullReferenceException.
        /// </summary>
        private ConnectionAddon _addon;

        public ScanImporter(IParentWindow parentWnd, ERPViewAction action, bool isGlobal, int viewId = -1)
        {
            _waitWindowStatus = new WaitWindowStatus();
            _action = action;
            _isGlobal = isGlobal;
            // The view id defaults to -1 and is only used for the configuration fallback lookup of
            // the contract folder.
            _viewId = viewId;
            _parentWnd = parentWnd;
        }

        /// <summary>
        /// Allows access to the <see cref="WaitWindowProgressModel"/> class
        /// </summary>
        public IProgressStatus ProgressStatus => new WaitWindowProgressModel(_waitWindowStatus, _parentWnd);

        /// <summary>
        /// Allows access to the config of the addon
        /// </summary>
        public MelnoTec.Common.IConfig Config
        {
            get
            {
                // The section lookup holds Helper.ConfigLockObj, so it cannot overlap with other
                // code that locks the same object.
                lock (Helper.ConfigLockObj)
                {
                    return Helper.Config.GetSection("ScanImporter");
                }
            }
        }

        /// <summary>
        /// Returns the erp connection
        /// </summary>
        public ERPConnection ERPConnection => _addon.ERPConnection;

        /// <summary>
        /// Returns the erp viewAction
        /// </summary>
        public ERPViewAction ViewAction => _action;

        /// <summary>
        /// Sets the message shown in window header
        /// </summary>
        /// <param name="message">Message to show</param>
        public void SetWaitMessage(string message)
        {
            _waitWindowStatus.WaitMessage = message;
        }

        /// <summary>
        /// Sets the message shown below the waitImage
        /// </summary>
        /// <param name="message">Message to show</param>
        public void SetWaitSubMessage(string message)
        {
            _waitWindowStatus.WaitSubMessage = message;
        }

        /// <summary>
        /// Invoke the import process
        /// </summary>
        public void Import(ConnectionAddon addon)
        {
            // The addon is stored first, so ERPConnection works during and after this import.
            _addon = addon;
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = tr._("Verzeichnis mit DirectScans|*.*");
            dlg.Multiselect = false;
            dlg.CheckFileExists = true;

            // The folder is looked up by the DMS connection URI and the view id; it becomes the
            // start directory only if it is set and exists, otherwise the dialog keeps its own
            // default.
            var targetFolder = ConfigHelper.GetConfigurationFallback(addon.DmsConnection.URI.ToString(), _viewId,
                "ScanContractFolder");

            if (!string.IsNullOrEmpty(targetFolder) && System.IO.Directory.Exists(targetFolder))
            {
                dlg.InitialDirectory = targetFolder;
            }

            // ShowDialog returns a nullable bool; cancelling gives false or null, and then nothing
            // is imported and no message appears.
            if (dlg.ShowDialog() == true)
            {
                // ScanRefName is null when the connection's configuration infos contain
                // NO_SCANREF_PASS; otherwise it is "ERP_ACT_" plus the dialog reference, e.g. 42
                // gives "ERP_ACT_42". A missing Configuration or Infos counts as not containing
                // the flag.
                var result = Helper.MelveVo.ScanImport(new ScanImportRequest()
                {
                    ActionDisplayName = _action.DisplayName,
                    ParentWindow = _parentWnd,
                    FileName = dlg.FileName,
                    ScanRefName =
                        addon.DmsConnection.Configuration?.Infos?.Contains(MelnoTec.DMS.Connection.DMSConnection
                            .NO_SCANREF_PASS) ?? false
                            ? null
                            : "ERP_ACT_" + _action.DialogRef.ToString(),
                    RootConnection = addon.DmsConnection.URI?.ToString()
                });

                // A null result gives a null message, so no box is shown.
                var message = parseResult(result);
                if (!string.IsNullOrEmpty(message))
                {
                    _parentWnd.ShowMessage(message,
                    tr._("ERP-Schnnittstelle - Scaneinlesung"),
                    MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        private string parseResult(IScanImportResult result)
        {
            if (result == null)
            {
                return null;
            }

            // The total sums Count over all three groups, while invalidCount and failedCount below
            // count entries, not scans. Example: successful entries with counts 3 and 2 plus one
            // failed entry with count 1 give total 6, success 5 and failedCount 1.
            var totalCount = result.Sucessfull.Sum(o => o.Count) + result.Failed.Sum(o => o.Count) + result.Invalid.Sum(o => o.Count);
            var sucessCount = result.Sucessfull.Sum(o => o.Count);
            var invalidCount = result.Invalid.Count;
            var failedCount = result.Failed.Count;
            var messageTexts = new List<string>();

            // The summary line depends on the counts: none found, all processed (pluralized by the
            // total), or x of y processed. If nothing succeeded but the total is above zero, no
            // summary line is added and only the failure and invalid sections follow.
            if (sucessCount == 0 && totalCount == 0)
            {
                messageTexts.Add(tr._("In dem ausgewählten Ordner wurden keine Scans gefunden."));
            }
            else if (totalCount == sucessCount)
            {
                messageTexts.Add(tr.P_("Von insgesamt {0} gefunden Scans konnte {0} erfolgreich verarbeitet werden.", "Von insgesamt {0} gefunden Scans konnten {0} erfolgreich verarbeitet werden.", totalCount, new object[] { totalCount }));                
            }
            else if (sucessCount > 0)
            {
                messageTexts.Add(tr._("Von insgesamt {1} gefunden Scans konnten {0} erfolgreich verarbeitet werden.", new object[] { sucessCount, totalCount }));
            }

            if (sucessCount > 0)
            {
                // Per-type lines are sorted by name; an entry whose Count is 0 is reported as a
                // type with no successful scans.
                foreach (var entry in result.Sucessfull.OrderBy(o => o.Name))
                {
                    if (entry.Count == 0)
                    {
                        messageTexts.Add(tr._("Es wurden keine Scans des Typ {0} erfolgreich verarbeitet.", new object[] { entry.Name }));
                    }
                    else
                    {
                        messageTexts.Add(tr.P_("Es wurden {1} Scans des Typ {0} erfolgreich verarbeitet", "Es wurden {1} Scans des Typ {0} erfolgreich verarbeitet", entry.Count, new object[] { entry.Name, entry.Count }));
                    }                    
                }

                // The empty entry becomes a blank line that separates the success list from the
                // following sections.
                messageTexts.Add(string.Empty);
            }

            if (failedCount > 0)
            {
                messageTexts.Add(tr._("Die unten aufgeführten Scans wurden wegen folgender Fehler nicht verarbeitet: \n"));
                // A failed entry with Count 0 is listed by name and detail alone; otherwise its
                // count fills placeholder {3} and selects the plural form. A null detail is shown
                // as an empty string.
                foreach (var entry in result.Failed.OrderBy(o => o.Name))
                {
                    if (entry.Count == 0)
                    {
                        messageTexts.Add(tr._("{0} wegen folgendem Fehler: {1}", new object[] { entry.Name, entry.Detail ?? string.Empty }));
                    }
                    else
                    {
                        messageTexts.Add(tr.P_("Von Typ {0} konnte {3} nicht verarbeitet werden, da folgender Fehler auftrat: {1}", "Von Typ {0} konnten {3} nicht verarbeitet werden, da folgender Fehler auftrat: {1}", entry.Count, new object[] { entry.Name, entry.Detail ?? string.Empty, entry.Count, entry.Count }));
                    }
                    
                }
            }
            
            if (invalidCount > 0)
            {
                // The leading newline separates the invalid section from the failure list above
                // it.
                messageTexts.Add(tr._("\nFolgende Scans sind vorhanden, werden aber nicht importiert, da keine Zuordnung in den Profil vorliegt und keine Fallbacks vorhanden waren:\n"));
                foreach (var entry in result.Invalid.OrderBy(o => o.Name))
                {
                    if (entry.Count == 0)
                    {
                        messageTexts.Add(tr._("{0} ({1})", new object[] { entry.Name, entry.Detail ?? string.Empty }));
                    }
                    else
                    {
                        messageTexts.Add(tr.P_("Von Typ {0} konnte {3} nicht verarbeitet werden, da folgender Fehler auftrat: {1}", "Von Typ {0} konnten {3} nicht verarbeitet werden, da folgender Fehler auftrat: {1}", entry.Count, new object[] { entry.Name, entry.Detail ?? string.Empty, entry.Count, entry.Count }));
                    }
                }

                // This hint is added only when there are invalid entries, after their list.
                messageTexts.Add(tr._("Diese können beim Anlegen von Datensätzen manuell in die jeweiligen Felder kopiert werden."));
            }

            // Null is returned instead of an empty string; otherwise all lines are joined with
            // newlines into a single message text.
            if (!messageTexts.Any())
            {
                return null;
            }

            return string.Join("\n", messageTexts);
        }
    }
}
