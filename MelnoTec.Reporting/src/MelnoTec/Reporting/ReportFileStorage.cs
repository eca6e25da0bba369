/*
 * Implements the DevExpress report designer's storage so that reports are created, opened and
 * saved as local .cbr files picked through file dialogs. Open only chooses a path. Load then reads
 * that file through ReportObject.Load, and Save writes the designer's current report through
 * ReportObject.Save and returns the file path, which serves as the report ID. New reports and new
 * subreports are both plain ReportObject instances.
 */
using DevExpress.Mvvm;
using DevExpress.XtraReports.UI;
using DevExpress.Xpf.Reports.UserDesigner;
using System;
using System.Data;
using System.IO;
using System.Windows;
using MelnoTec.Common;

namespace MelnoTec.Reporting
{
    public class ReportFileStorage : IReportStorage
    {
        public ReportFileStorage()
        {

        }

        /// <summary>
        /// Logs the full exception first, then hands back only its message.
        /// </summary>
        public string GetErrorMessage(Exception exception)
        {
            Logging.WriteException(exception);

            return exception.Message;
        }

        bool IReportStorage.CanCreateNew()
        {
            return true;
        }

        public XtraReport CreateNew()
        {
            var report = new ReportObject();

            return report;
        }

        public XtraReport CreateNewSubreport()
        {
            var report = new ReportObject();

            return report;
        }

        bool IReportStorage.CanOpen()
        {
            return true;
        }

        public string Open(IReportDesignerUI designer)
        {
            string fileName = null;
            // fileName stays null when the dialog is cancelled, so Open returns null.
            designer.DoWithOpenFileDialogService(dialogService => {
                dialogService.Filter = "Base report files (*.cbr)|*.cbr";
                if(dialogService.ShowDialog())
                    fileName = Path.Combine(dialogService.File.DirectoryName, dialogService.File.Name);
            });
            return fileName;
        }

        public XtraReport Load(string filePath, IReportSerializer designerReportSerializer)
        {
            // The file is opened read-only and disposed once ReportObject.Load returns; Load
            // throws for a malformed file.
            using(FileStream stream = File.OpenRead(filePath))
                return ReportObject.Load(stream);
        }

        public string Save(string reportID, IReportProvider reportProvider, bool saveAs, string reportTitle, IReportDesignerUI designer)
        {
            // A dialog is shown for Save As and for a report that was never saved; otherwise the
            // existing path is overwritten directly.
            if(saveAs || reportID == null) {
                string directory = null;
                designer.DoWithSaveFileDialogService(dialogService => {
                    dialogService.Filter = "Base report files (*.cbr)|*.cbr";
                    dialogService.Title = string.Format(DevExpress.XtraReports.Localization.ReportLocalizer.GetString(DevExpress.XtraReports.Localization.ReportStringId.SaveDialog_Title), reportTitle);
                    // The callback runs when the user confirms. Choosing an existing read-only
                    // file cancels the confirmation and shows a warning, so the dialog stays open
                    // for another choice. The previous path seeds the dialog's folder and file
                    // name.
                    if(dialogService.ShowDialog(args => {
                        if(dialogService.File.Exists && (dialogService.File.Attributes & FileAttributes.ReadOnly) != 0) {
                            args.Cancel = true;
                            string dialogTitle = !string.IsNullOrEmpty(dialogService.Title) ? dialogService.Title : "Save As";
                            designer.DoWithMessageBoxService(
                                x => x.ShowMessage(tr._("File '{0}' is read-only. Overwrite or save as another name.", Path.GetFileNameWithoutExtension(dialogService.File.Name)),
                                dialogTitle, MessageButton.OK, MessageIcon.Warning)
                                );
                        }
                    }, Path.GetDirectoryName(reportID), Path.GetFileName(reportID)))
                        directory = Path.Combine(dialogService.File.DirectoryName, dialogService.File.Name);
                });
                // A cancelled dialog leaves directory null, so reportID becomes null and nothing
                // is written below.
                reportID = directory;
            }
            var report = reportProvider.GetReport() as ReportObject;
            // Returns null without writing when no path was chosen or when the provider's report
            // is not a ReportObject.
            if(reportID == null || report == null) return null;
            // File.Create truncates an existing file before the new content is written.
            using(FileStream stream = File.Create(reportID))
                report.Save(stream);

            return reportID;
        }
    }
}
