/*
 * Lets the user pick log files from a folder and opens a mail that attaches the marked files. The
 * mail body is prefilled with product, runtime and Office plug-in details, and the window then
 * closes. The file also holds the simple task dialog pieces: a data holder for info buttons, a
 * per-thread selector that maps controls to templates from SimpleTaskDialogTemplates, an HTML
 * label that renders its Text and Description, and the info button itself. Each [Command] method
 * is paired with a Can… method that enables it. The Can methods are driven by the MarkedForExport
 * flags in AvailableLogs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.IO;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.Common.WPF;
using DevExpress.Mvvm;
using DevExpress.Mvvm.ModuleInjection;
using MelnoTec.Common;
using TorroNix.Mail;
using TorroNix.Views;
using System.Reflection;
using DevExpress.Mvvm.DataAnnotations;

namespace TorroNix.Models
{
    internal class SendLogfilesModel : ViewModelBase
    {
        public IHelperService HelperService => this.GetService<IHelperService>();

        DirectoryInfo m_logFileDirectory;

        IParentWindow m_parentWindow;

        /// <summary>
        /// Throws ArgumentException unless the directory exists. The list is read once here and is
        /// not refreshed later.
        /// </summary>
        public SendLogfilesModel(IParentWindow pwin, string directory)
        {
            if (!Directory.Exists(directory))
                throw new ArgumentException();

            m_logFileDirectory = new DirectoryInfo(directory);
            this.m_parentWindow = pwin;
            this.AvailableLogs = this.GetLogFileList();
        }

        /// <summary>
        /// Stored through GetValue/SetValue, so assigning a new list raises property change.
        /// Toggling MarkedForExport on an item changes the item, not the list.
        /// </summary>
        public List<LogFileSelectionItem> AvailableLogs
        {
            get { return GetValue<List<LogFileSelectionItem>>("AvailableLogs"); }
            set { SetValue<List<LogFileSelectionItem>>(value, "AvailableLogs"); }
        }

        [Command]
        public void SelectAll()
        {
            // Marks every listed file. CanSelectAll then returns false until some item is
            // unmarked.
            AvailableLogs.ForEach(a => a.MarkedForExport = true);
        }

        /// <summary>
        /// True while at least one item is unmarked. False for a null or empty list.
        /// </summary>
        public bool CanSelectAll()
        {
            return AvailableLogs?.Any(a => !a.MarkedForExport) ?? false;
        }

        [Command]
        public void DeselectAll()
        {
            AvailableLogs.ForEach(a => a.MarkedForExport = false);
        }

        public bool CanDeselectAll()
        {
            return AvailableLogs?.Any(a => a.MarkedForExport) ?? false;
        }

        [Command]
        public void SendLogFiles()
        {
            MailTo mail = new MailTo();
            foreach (var item in this.AvailableLogs.Where(a => a.MarkedForExport))
            {
                mail.AddAttachment(item.FullPath);
            }

            // Product name, executing assembly path and version are each written only when they
            // are non-empty.
            string aKey = MelnoTec.Common.UtilityFunctions.ApplicationProduct;
            string productExe = Assembly.GetExecutingAssembly().Location;
            string productVersion = UtilityFunctions.ApplicationVersion;

            var sb = new StringBuilder();

            // Body lines are separated by "\r" alone.
            sb.Append("Folgende Informationen bitte, wenn nicht bereits vorhanden, ausfuellen:");
            sb.Append("\r");

            sb.Append("Zeitpunkt und Beschreibung des aufgetretenen Fehlers: ");
            sb.Append("\r");

            if (!string.IsNullOrEmpty(aKey))
            {
                sb.AppendFormat("Produkt: {0}", aKey);
                sb.Append("\r");
            }
            if (!string.IsNullOrEmpty(productExe))
            {
                sb.AppendFormat("Produktdatei: {0}", productExe);
                sb.Append("\r");
            }
            if (!string.IsNullOrEmpty(productVersion))
            {
                sb.AppendFormat("Version: {0}", productVersion);
                sb.Append("\r");
            }
            sb.Append("\r");

            sb.AppendFormat(Environment.OSVersion.ToString(), new object[0]);
            sb.Append("\r");

            sb.AppendFormat("Microsoft .Net Framework " + Environment.Version.ToString(), new object[0]);
            sb.Append("\r");
            sb.Append("\r");
            // Office section. When FindPlugin reports nothing, a not-found text is written. When
            // it finds the plug-in, the entry key is written, plus its version unless that equals
            // CKVersion.Zero. Any exception writes the fallback text instead.
            sb.Append("Office ");
            try
            {
                string entrykey;
                var vers = MelnoTec.Common.CKVersion.Zero;
                if (!OfficePlugin.FindPlugin(out entrykey, out vers))
                {
                    sb.Append("nicht gefunden");
                    sb.Append("\r");
                }
                else
                {
                    sb.Append("\r");
                    sb.AppendFormat("Produktdatei: {0}", entrykey);
                    sb.Append("\r");
                    if (vers != MelnoTec.Common.CKVersion.Zero)
                    {
                        sb.AppendFormat("Version: {0}", vers.ToString(1));
                        sb.Append("\r");
                    }
                }
            }
            catch
            {
                sb.Append("konnte nicht ermittelt werden");
                sb.Append("\r");
            }
            // The prompt for time and description of the error appears a second time at the end of
            // the body.
            sb.Append("Zeitpunkt und Beschreibung des aufgetretenen Fehlers: ");
            sb.Append("\r");

            try
            {
                mail.SendMail("Fehlermeldung: ", sb.ToString(), true);
            }
            catch (MAPIException mex)
            {
                Logging.WriteException(mex);

                Message.Error(this.m_parentWindow, 22, mex, null, MelnoTec.Common.tr._("Execution of the action failed.\n{0}", mex.Message));
            }
            catch (Exception e)
            {
                // For a COMException, the InnerException chain is followed to its innermost
                // exception, which is then logged and reported.
                Exception ex = e;
                if (e.Is<System.Runtime.InteropServices.COMException>())
                    while (ex?.InnerException != null)
                    {
                        ex = ex.InnerException;
                    }

                Logging.WriteException(ex);

                // HResult is formatted as eight uppercase hex digits; for example, -2147467259
                // becomes "80004005". Codes listed in strArray are logged but get no message box.
                string[] strArray = new string[1] { "800401E1" };
                string str = ex.HResult.ToString("X8");
                if (!strArray.Contains(str))
                {
                    string msg = string.Empty;
                    string exmessage = ex?.Message;
                    // A blank exception message falls back to the generic text without details.
                    if (string.IsNullOrWhiteSpace(exmessage))
                        msg = MelnoTec.Common.tr._("Execution of the action failed.");
                    else
                        msg = MelnoTec.Common.tr._("Execution of the action failed.\n{0}", exmessage);
                    Message.ErrorBox(m_parentWindow, msg);
                }
            }
            this.HelperService?.CloseWindow();
        }

        /// <summary>
        /// Sending is enabled only while at least one file is marked.
        /// </summary>
        public bool CanSendLogFiles()
        {
            return AvailableLogs?.Any(a => a.MarkedForExport) ?? false;
        }

        /// <summary>
        /// Lists the *.log files, newest first. Files whose names start with today's date as
        /// "yyyy-MM-dd_" (the logger's name) are marked in advance. If the folder cannot be read, the error is logged
        /// and an empty list is returned.
        /// </summary>
        List<LogFileSelectionItem> GetLogFileList()
        {
            FileInfo[] fileInfos = null;
            List<LogFileSelectionItem> retVal = new List<LogFileSelectionItem>();

            try
            {
                // If reading the folder fails, fileInfos stays null and the next check returns the
                // empty list.
                fileInfos = m_logFileDirectory.GetFiles("*.log");
            }
            catch (Exception exc)
            {
                Logging.WriteException(exc);
            }

            if (fileInfos == null || !fileInfos.Any()) return retVal;

            // The prefix uses the local clock, so the files marked in advance depend on the
            // machine's current date.
            var initFound = DateTime.Now.ToString("yyyy-MM-dd") + "_";

            foreach (var info in fileInfos)
            {
                retVal.Add(new LogFileSelectionItem { FileName = info.Name, Directory = m_logFileDirectory.FullName, LastWriteTime = info.LastWriteTime, MarkedForExport = info.Name.StartsWith(initFound) });
                // The sort runs after each Add. Comparing b to a orders by LastWriteTime
                // descending, so the finished list is newest first.
                retVal.Sort((a, b) => b.LastWriteTime.CompareTo(a.LastWriteTime));
            }
            return retVal;
        }
    }

    /// <summary>
    /// Data for the info button template. Thickness takes left, top, right, bottom, so the image
    /// gets 6 on three sides and 12 on top at a fixed size of 48. SubTextLines is created once per
    /// instance and can only be filled, not replaced.
    /// </summary>
    public class SimpleTaskButtonInfos
    {
        public System.Collections.Generic.IList<string> SubTextLines { get; } = new System.Collections.Generic.List<string>();
        public SimpleTaskButtonInfos() { }
        public int ImageSize => 48;
        public System.Windows.Thickness ImageMargin => new System.Windows.Thickness(6.0, 12.0, 6.0, 6.0);
        public System.Windows.Media.ImageSource Image { get; set; }
        public string IconName { get; set; }
        public string BoldText { get; set; }
        public string NormalText { get; set; }
        public string ColoredText { get; set; }
    }

    static class SimpleTaskDialogTemplateSelector
    {
        /// <summary>
        /// Each calling thread builds and keeps its own dictionary on first use. The null check
        /// replaces a field initializer because a thread-static initializer would run on only one
        /// thread.
        /// </summary>
        [System.ThreadStatic] private static System.Windows.ResourceDictionary _templates;

        /// <summary>
        /// Returns HTMLLabelTemplate for SimpleTaskHTMLLabel, QuitInfoButtonTemplate for
        /// SimpleTaskInfoButton, and null for anything else. The "as" cast also yields null when
        /// the resource is not a DataTemplate.
        /// </summary>
        internal static System.Windows.DataTemplate GetTemplate(object item)
        {
            if (_templates == null) _templates = new SimpleTaskDialogTemplates();

            if (item is SimpleTaskHTMLLabel) return _templates["HTMLLabelTemplate"] as System.Windows.DataTemplate;
            if (item is SimpleTaskInfoButton) return _templates["QuitInfoButtonTemplate"] as System.Windows.DataTemplate;

            return null;
        }
    }

    public class SimpleTaskHTMLLabel : MelnoTec.Common.WPF.Models.SimpleTaskControl
    {
        public SimpleTaskHTMLLabel() : base() { }
        public override System.Windows.DataTemplate GetTemplate() => SimpleTaskDialogTemplateSelector.GetTemplate(this);
        /// <summary>
        /// Rebuilt on every read from Helper.HtmlFontSize and Helper.HtmlFont. Emphasis is 2 points
        /// larger, so 9 gives 11pt. The invariant culture keeps a dot as decimal separator, so 10.5
        /// is written as "10.5".
        /// </summary>
        public static string StyleSheet
        {
            get
            {
                var sb = new System.Text.StringBuilder();
                sb.Append("body {");
                sb.Append("font-size: ");
                sb.Append(Helper.HtmlFontSize.ToString(System.Globalization.CultureInfo.InvariantCulture));
                sb.Append("pt;");
                sb.Append("font-family: '");
                sb.Append(Helper.HtmlFont);
                sb.Append("';");
                sb.Append("margin: 0;");
                sb.Append("}");
                sb.AppendLine("");
                sb.AppendLine("body *, body *:after, body *:before {margin:inherit; padding:inherit; border:inherit;}");
                sb.AppendLine("html {margin: 0px; padding: 0px; border:0px;}");
                sb.AppendLine("h1 {margin: 0px; padding: 0px; border:0px; font-size: large;}");
                sb.AppendLine("p {margin: 0px; padding: 0px; border:0px;}");
                sb.Append("em {");
                sb.Append("font-size: ");
                sb.Append((Helper.HtmlFontSize + 2F).ToString(System.Globalization.CultureInfo.InvariantCulture));
                sb.Append("pt;");
                sb.Append("font-style: normal;");
                sb.Append("color: rgb(0,82,163);");
                sb.Append("}");
                sb.AppendLine("");
                sb.AppendLine("span {");
                sb.Append("font-size: pt;");
                sb.Append("color: rgb(0,82,163);");
                sb.Append("}");
                sb.AppendLine("");
                return sb.ToString();
            }
        }
        /// <summary>
        /// Text goes inside SPAN/EM and Description into a second SPAN, both inserted as they are
        /// without encoding, so markup in them is rendered. The page's own STYLE block holds only
        /// the br rule and does not include StyleSheet.
        /// </summary>
        public string HTML
        {
            get
            {
                var sb = new System.Text.StringBuilder();
                sb.AppendLine("<HTML lang=\"de\">");
                sb.AppendLine("<HEAD><META http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\"><STYLE type=\"text/css\">");
                sb.AppendLine("br {text-align: left !important; }");
                sb.AppendLine("</STYLE></HEAD>");
                sb.AppendLine("<BODY>");
                sb.AppendLine("<P>");
                sb.Append("<SPAN><EM>");
                sb.Append(this.Text);
                sb.AppendLine("</EM></SPAN>");
                sb.Append("<SPAN>");
                sb.Append(this.Description);
                sb.AppendLine("</SPAN>");
                sb.AppendLine("</P>");
                sb.AppendLine("</BODY>");
                sb.AppendLine("</HTML>");
                return sb.ToString();
            }
        }
    }

    /// <summary>
    /// Rendered with QuitInfoButtonTemplate through the selector. Infos carries the image and text
    /// lines for that template.
    /// </summary>
    public class SimpleTaskInfoButton : MelnoTec.Common.WPF.Models.SimpleTaskButton
    {
        public SimpleTaskInfoButton() : base() { }
        public SimpleTaskButtonInfos Infos { get; set; }
        public override System.Windows.DataTemplate GetTemplate() => SimpleTaskDialogTemplateSelector.GetTemplate(this);
    }
}
