/*
 * Backs the dialog that sets up two-factor authentication. It shows the key and URL for an
 * authenticator app and collects the confirmation code. Close requires a code and sets Result to
 * true, and Cancel sets it to false. PdfReport and PrintReport both build the same report through
 * GetReport, which picks a template by UI language and binds one JSON record holding Url, Key,
 * server and the user label. Report failures are logged and shown as a message box through the
 * helper service.
 */
using System;
using System.Collections.Generic;
using System.Windows.Ink;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using MelnoTec.Common.WPF;
using MelnoTec.Common;
using DevExpress.Xpf.Bars;
using DevExpress.Mvvm.Native;
using MelnoTec.DMS.ClientPlugin.API;
using Newtonsoft.Json;
using System.Windows;
using DevExpress.XtraReports.UI;
using DevExpress.Xpf.Printing;
using DevExpress.DataAccess.Json;
using DevExpress.XtraPrinting;
using System.Diagnostics;


namespace TorroNix.Models;

internal class InitTwoFactorModel : ViewModelBase
{
    public InitTwoFactorModel()
    {
    }

    public IHelperService? HelperService => this.GetService<IHelperService>();

    /// <summary>
    /// The setter also raises a change for InitSecondStep, because that text embeds the key and
    /// would otherwise show a stale value.
    /// </summary>
    public string? Key { get => GetValue<string>(); set { if (SetValue(value)) { RaisePropertyChanged(nameof(InitSecondStep)); } } }

    /// <summary>
    /// Computed on every read from the current key and the translated template; it has no backing
    /// value of its own.
    /// </summary>
    public string? InitSecondStep { get => tr._("No available Authentication App?\nCopy the key to your clipboard:\n{0}", Key); }

    public string? Url { get => GetValue<string>(); set => SetValue(value); }

    public string? Code { get => GetValue<string>(); set => SetValue(value); }

    public string? Server { get => GetValue<string>(); set => SetValue(value); }

    public string? UserName { get => GetValue<string>(); set => SetValue(value); }

    public string? UserDisplayName { get => GetValue<string>(); set => SetValue(value); }

    public bool Result { get; private set; }

    [Command]
    public void Close()
    {
        Result = true;
        HelperService?.CloseWindow();
    }

    /// <summary>
    /// Only a non-empty code enables confirming; its content is not checked here.
    /// </summary>
    public bool CanClose()
    {
        return !String.IsNullOrEmpty(Code);
    }

    [Command]
    public void Cancel()
    {
        Result = false;
        HelperService?.CloseWindow();
    }

    public bool CanCancel()
    {
        return true;
    }

    /// <summary>
    /// The suggested name comes from "DMS-2FA-" plus the server, passed through SaveUserFilename,
    /// with ".pdf" appended. The export runs only when the dialog returns true, so closing or
    /// cancelling the dialog writes nothing.
    /// </summary>
    [Command]
    public void PdfReport()
    {
        string savedFilename = UtilityFunctions.SaveUserFilename("DMS-2FA-" + Server) + ".pdf";

        // Configure save file dialog box
        var dlg = new Microsoft.Win32.SaveFileDialog();
        dlg.Filter = "_(PDF Documents)".Translate() + "|*.pdf";
        dlg.AddExtension = true;
        dlg.CheckPathExists = true;
        dlg.DefaultExt = ".pdf";
        dlg.OverwritePrompt = true;
        dlg.FileName = savedFilename;
        dlg.Title = "_(Save QR-Code to PDF ...)".Translate();

        // Show save file dialog box
        bool? result = dlg.ShowDialog();

        // Process save file dialog box results
        if (result == true)
        {
            try
            {
                XtraReport report = GetReport();

                var options = new PdfExportOptions();

                report.ExportToPdf(dlg.FileName, options);
            }
            catch (Exception ex)
            {
                // The message is shown only when a helper service is available; the exception is
                // logged either way.
                Logging.WriteException(ex);
                ((IMessageBoxService?)this.HelperService)?.ShowMessage(MelnoTec.Common.tr._("Error exporting pdf: {0}", ex.Message),
                                                MelnoTec.Common.tr._("Error"),
                                                MessageButton.OK,
                                                MessageIcon.Error
                                                );
            }
        }
    }

    [Command]
    public void PrintReport()
    {
        try
        {
            XtraReport report = GetReport();

            var options = new PdfExportOptions();

            PrintHelper.Print(report);
        }
        catch (Exception ex)
        {
            Logging.WriteException(ex);
            ((IMessageBoxService?)this.HelperService)?.ShowMessage(tr._("Error printing: {0}", ex.Message),
                                            tr._("Error"),
                                            MessageButton.OK,
                                            MessageIcon.Error
                                            );
        }
    }

    private XtraReport GetReport()
    {
        XtraReport report = null;
        // The en_2fa template is used when the UI culture's two-letter language is "en", and
        // de_2fa for every other language.
        if (string.Equals(TranslationManager.CurrentCulture.TwoLetterISOLanguageName, "en"))
        {
            report = new Reports.en_2fa();
        }
        else
        {
            report = new Reports.de_2fa();
        }

        report.DisplayName = "DMS Two Factor Authentication: " + Server;

        Dictionary<string, string> payload = new Dictionary<string, string>();
        payload["Url"] = Url;
        payload["Key"] = Key;
        // A null server becomes an empty string so the report field is never null.
        payload["server"] = Server ?? string.Empty;
        // The user label prefers the display name, adding the user name in parentheses when it
        // differs: display "A" with user "b" gives "A (b)". If the user name is missing or equal,
        // the display name is used alone. Without a display name the user name is used, or a
        // translated placeholder when both are missing.
        if (string.IsNullOrEmpty(UserDisplayName))
        {
            if (string.IsNullOrEmpty(UserName))
            {
                payload["UserName"] = tr._("<unknown user name>");
            }
            else
            {
                payload["UserName"] = UserName;
            }
        }
        else if (string.IsNullOrEmpty(UserName) || UserName == UserDisplayName)
        {
            payload["UserName"] = UserDisplayName;
        }
        else
        {
            payload["UserName"] = UserDisplayName + " (" + UserName + ")";
        }

        var dataSource = new JsonDataSource();
        // The payload is wrapped in a one-element array so the report gets exactly one data row.
        dataSource.JsonSource = new CustomJsonSource(JsonConvert.SerializeObject(new object[] { payload }));
        report.DataSource = dataSource;
        return report;
    }
}
