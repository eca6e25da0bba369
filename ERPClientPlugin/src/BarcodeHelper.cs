/*
 * Fills a report's parameters with sample values from a scan profile and scan config, with a fixed
 * user name, so a barcode report can be shown before real scan data exists. SetParameter adds each
 * missing parameter by name and sets its type from the generic argument.
 */
using System;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.Reporting;
using DevExpress.XtraReports.UI;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    class BarcodeHelper
    {
        public BarcodeHelper()
        {
        }

        public static void SetDummyParameter(ReportObject report, MgmtEditScanProfileModel profile, MgmtEditScanConfigModel config, string appName)
        {
            // A null or empty config barcode falls back to a fixed sample value.
            var barcode = string.IsNullOrEmpty(config.Barcode) ? "99000001" : config.Barcode;

            SetParameter(report, "barcode", barcode);
            SetParameter(report, "profile", profile.DisplayName);
            SetParameter(report, "profileDescription", profile.Description);
            SetParameter(report, "ocr.active", profile.DoOCR);
            SetParameter(report, "fielddisplayname", config.FieldDisplayName);
            SetParameter(report, "entry.user.name", "Max Mustermann");
            SetParameter(report, "app.name", appName);
            SetParameter(report, "entry.created", config.CreateEntry);
            SetParameter(report, "entry.continued", !config.SkipPage);
            SetParameter(report, "entry.new.created", !profile.AddToExistingEntry);
        }

        /// <summary>
        /// T is inferred from the argument, so a bool value gives a bool-typed parameter; the type
        /// of an existing parameter is overwritten as well.
        /// </summary>
        private static void SetParameter<T>(ReportObject report, string key, T value)
        {
            if (report.Parameters[key] == null)
            {
                report.Parameters.Add(new DevExpress.XtraReports.Parameters.Parameter { Name = key });
            }

            report.Parameters[key].Type = typeof(T);
            report.Parameters[key].Value = value;
        }
    }
}
