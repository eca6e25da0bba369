/*
 * Connects an Office host to the MelveVo document management client through ribbon callbacks. The
 * ribbon markup is assembled once from a version-specific resource and a generated action menu,
 * and every control id names a save command, a menu or a numbered action slot. The label,
 * visibility and click callbacks read those ids back through GetSelectionInfo to find the
 * configured group and action. The save and action commands write the open document to a temporary
 * file, hand it to the client over IPC under a progress dialog, and then open the checked-out copy
 * the client returns. Whether a document is checked out is read from per-checkout INI files in the
 * configuration directory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using TorroNix.IPC;
using BriveNor.Models;
using MelnoTec.Common;
using MelnoTec.DMS;
using NetOffice.OfficeApi;

namespace BriveNor
{
    public abstract class DocumentAddInBase : AddInBase
    {
        public abstract int AppMajorVersion { get; }
        internal abstract OfficeApplication OfficeApplication { get; }

        public abstract string Name { get; }
        public abstract bool CanSaveToMelveVo { get; }
        public abstract string DocumentName { get; }
        public abstract string FullPath { get; }
        public abstract string WindowCaption { get; }
        public abstract string WindowClass { get; }

        public abstract string SaveCurrentDocumentToTempFile();
        public abstract void MakeActive(string filename);

        protected abstract Dictionary<string, string> GetDocumentFields();

        /// <summary>
        /// Maps document property display names to the lower-case keys used in field dictionaries,
        /// for example "Content status" to "content_status".
        /// </summary>
        protected static readonly Dictionary<string, string> DocumentPropertyMapping = new Dictionary<string, string>()
        {
            { "Title", "title" },
            { "Subject", "subject" },
            { "Author", "author" },
            { "Keywords", "keywords" },
            { "Comments", "comments" },
            { "Category", "category" },
            { "Company", "company" },
            { "Content status", "content_status" },
            { "Manager", "manager" },
        };

        protected DocumentAddInBase() : base()
        {
            // Settings must exist before any ribbon callback runs, because GetActionMenu,
            // RibbonIsEnabled and GetSelectionInfo all read Settings.Groups.
            Settings = new OfficeAddinSettingsModel();
        }

        private OfficeAddinSettingsModel Settings { get; set; }

        /// <summary>
        /// Yields null when the running add-in instance is not a DocumentAddInBase, because the
        /// cast uses 'as'.
        /// </summary>
        public static DocumentAddInBase DocInstance { get { return Instance as DocumentAddInBase; } }

        /// <summary>
        /// Menu and slot counts written by GetActionMenu when the ribbon is built and read later by
        /// RibbonIsVisible to decide whether the restart hint buttons appear.
        /// </summary>
        int m_numGroups;
        int m_numActions;

        /// <summary>
        /// Builds a fixed grid of ribbon controls, because the ribbon XML is produced only once and
        /// later callbacks can only hide or show slots. With 3 groups whose longest action list has
        /// 4 entries, m_numGroups is min(10, 3+5) = 8 submenus, each holding buttons
        /// actionButton_g_0 to actionButton_g_3 and one btnAddSubActions_g button, followed by root
        /// buttons actionButton_0 to actionButton_3.
        /// </summary>
        public virtual string GetActionMenu()
        {
            StringBuilder sb = new StringBuilder();

            // m_numActions becomes the length of the longest OfficeActions array, so each group
            // submenu has enough slots; groups with a null or empty array leave it unchanged.
            m_numActions = 0;
            foreach (var grp in Settings.Groups)
            {
                if (grp.OfficeActions != null && grp.OfficeActions.Length > 0)
                    m_numActions = Math.Max(m_numActions, grp.OfficeActions.Length);
            }
            // Five spare submenus allow groups added after startup to appear without rebuilding
            // the XML, but the total is capped at ten.
            m_numGroups = Math.Min(10, Settings.Groups.Count + 5);

            sb.AppendLine(@"<menuGroup id=""grpActions"">");
            for (int grpIndex = 0; grpIndex < m_numGroups; grpIndex++)
            {
                sb.AppendLine(String.Format(@"  <menu id=""actionSubMenu_{0}"" getLabel=""GetLabel"" getVisible=""GetVisible"" >",
                                            grpIndex));
                sb.AppendLine(String.Format(@"    <menuGroup id=""grpSubActions_{0}"">", grpIndex));
                for (int i = 0; i < m_numActions; i++)
                {
                    sb.AppendLine(String.Format(@"      <button id=""actionButton_{0}_{1}"" getLabel=""GetLabel"" onAction=""OnAction"" getVisible=""GetVisible""/>",
                                                grpIndex, i));
                }
                sb.AppendLine(@"    </menuGroup>");
                sb.AppendLine(String.Format(@"    <menuGroup id=""grpAddSubActions_{0}"">", grpIndex));
                sb.AppendLine(String.Format(@"      <button id=""btnAddSubActions_{0}"" getLabel=""GetLabel"" onAction=""OnAction"" getVisible=""GetVisible""/>", grpIndex));
                sb.AppendLine(@"    </menuGroup>");
                sb.AppendLine(@"  </menu>");
            }
            // Root-level buttons carry only an action index; GetSelectionInfo resolves them to a
            // group only when exactly one group is configured.
            for (int i = 0; i < m_numActions; i++)
            {
                sb.AppendLine(String.Format(@"  <button id=""actionButton_{0}"" getLabel=""GetLabel"" onAction=""OnAction"" getVisible=""GetVisible""/>", i));
            }
            sb.AppendLine(@"</menuGroup>");
            return sb.ToString();
        }

        public override string GetCustomUI(string ribbonID)
        {
            string res;
            // Version 16 and above use the 2016 markup, 15 uses 2013, 14 uses 2010 and anything
            // older falls back to 2007.
            if (AppMajorVersion >= 16)
                res = Addin.GetResourceText("BriveNor.Ribbon2016.xml");
            else if (AppMajorVersion >= 15)
                res = Addin.GetResourceText("BriveNor.Ribbon2013.xml");
            else if (AppMajorVersion >= 14)
                res = Addin.GetResourceText("BriveNor.Ribbon2010.xml");
            else
                res = Addin.GetResourceText("BriveNor.Ribbon2007.xml");
            // The generated menu replaces a placeholder comment inside the chosen resource.
            res = res.Replace("<!--%ACTIONMENU%-->", GetActionMenu() ?? "");
            return res;
        }

        public override System.Drawing.Bitmap RibbonGetImage(IRibbonControl control)
        {
            // On version 16 and above the save buttons and the action menu get the 2016 icons;
            // other versions fall through to the generic action menu icon below, and any unlisted
            // id returns null.
            if (AppMajorVersion >= 16)
            {
                switch (control.Id)
                {
                    case "btnSave2007":
                    case "btnSaveAs2007":
                    case "melveVoStore":
                        return Properties.Resources.dms;
                    case "btnSave":
                        return Properties.Resources.save_2016;
                    case "btnSaveAs":
                        return Properties.Resources.save_as_2016;
                    case "actionMenu":
                        return Properties.Resources.actions_dms_2016;
                }
            }
            else
            {
                switch (control.Id)
                {
                    case "btnSave2007":
                    case "btnSaveAs2007":
                    case "melveVoStore":
                        return Properties.Resources.dms;
                    case "btnSave":
                        return Properties.Resources.save;
                    case "btnSaveAs":
                        return Properties.Resources.save_as;
                }
            }
            switch (control.Id)
            {
                case "actionMenu":
                    return Properties.Resources.actions;
            }
            return null;
        }

        public override bool RibbonIsEnabled(IRibbonControl control)
        {
            switch (control.Id)
            {
                case "btnSave2007":
                case "btnSave":
                    // Plain save is enabled only for documents that are not checked out, and the
                    // save-as buttons only for checked-out documents.
                    return !((DocumentAddInBase)Instance).IsDocumentCheckout;
                case "btnSaveAs2007":
                case "btnSaveAs":
                    return ((DocumentAddInBase)Instance).IsDocumentCheckout;
                case "actionMenu":
                    // The action menu is enabled when at least one group holds an action whose
                    // Application flags include the current host.
                    return Settings.Groups.Any((g) => g.OfficeActions?.Any((a) => a.Application.HasFlag(OfficeApplication))==true);
                default:
                    return false;
            }
        }

        public override void RibbonOnAction(IRibbonControl control)
        {
            // A null selection means a malformed numbered id, so the click is ignored.
            SelectionResult selRes = GetSelectionInfo(control);
            if (selRes == null)
                return;

            switch (selRes.ActionName)
            {
                case "actionButton":
                    if (selRes.Action != null)
                        PerformDMSAction(selRes.Action);
                    break;
                case "btnSave2007":
                case "btnSaveAs2007":
                case "btnSave":
                case "btnSaveAs":
                    ((DocumentAddInBase)Instance).SaveCurrentDocument();
                    break;
            }
        }
        public override string RibbonGetLabel(IRibbonControl control)
        {
            SelectionResult selRes = GetSelectionInfo(control);
            if (selRes == null)
                return null;

            switch (selRes.ActionName)
            {
                case "btnSave2007":
                    return tr._("Speichern in MelveVo");
                case "btnSaveAs2007":
                    return tr._("Speichern unter in MelveVo");
                case "btnSave":
                    return tr._("Speichern");
                case "btnSaveAs":
                    return tr._("Speichern unter");
                case "labelSave":
                    return tr._("Das aktuelle Dokument wird in MelveVo gespeichert");
                case "labelSaveAs":
                    return tr._("Das aktuelle Dokument unter neuem Namen in MelveVo speichern");
                case "melveVoStore":
                case "melveVoGroup":
                case "melveVoSaveGroup":
                    return tr._("In MelveVo speichern");
                case "melveVoSaveAsGroup":
                    return tr._("Speichern unter");
                case "melveVoActionGroup":
                    return tr._("Aktion ausführen");
                case "actionMenu":
                    return tr._("Aktionen");
                case "actionButton":
                    return selRes.Action?.Name;
                case "actionSubMenu":
                    if (selRes.Group != null)
                    {
                        // A group whose Uri is exactly "----" holds locally configured actions and
                        // gets a fixed label instead of its name.
                        if (String.Compare(selRes.Group.Uri, "----") == 0)
                            return tr._("lokal konfigurierte Aktionen");
                        else
                            return String.Format(tr._("Aktionen von '{0}'", selRes.Group.Name));
                    }
                    break;
                case "btnAddRootActions":
                case "btnAddSubActions":
                    return tr._("Starten Sie die Anwendung neu, um alle Aktionen zu sehen.");
            }
            return null;
        }

        public override string RibbonGetDescription(IRibbonControl control)
        {
            switch (control.Id)
            {
                case "btnSave2007":
                    return tr._("Das aktuelle Dokument wird in MelveVo gespeichert");
                case "btnSaveAs":
                    return tr._("Das aktuelle Dokument unter neuem Namen in MelveVo speichern");
                case "melveVoSaveGroup":
                    return tr._("Das aktuelle Dokument wird in MelveVo gespeichert.");
                case "melveVoSaveAsGroup":
                    return tr._("Das aktuelle Dokument unter neuem Namen in MelveVo speichern.");
                case "melveVoActionGroup":
                    return tr._("Aktion für das aktuelle Dokument durchführen.");
                default:
                    return null;
            }
        }

        public override bool RibbonIsVisible(IRibbonControl control)
        {
            // Numbered slots are shown only when GetSelectionInfo resolves them to a group or
            // action, which hides the unused spare slots built by GetActionMenu.
            SelectionResult selRes = GetSelectionInfo(control);
            if (selRes == null)
                return false;

            switch (selRes.ActionName)
            {
                case "actionButton":
                    return selRes.Action != null;
                case "actionSubMenu":
                    return selRes.Group != null;
                case "btnAddSubActions":
                    // The restart hint inside a submenu appears when the group has more actions
                    // than the slots generated at startup, e.g. 6 actions against 4 slots.
                    return (selRes.Group?.OfficeActions?.Length ?? 0) > m_numActions;
                case "btnAddRootActions":
                    return Settings.Groups.Count > m_numGroups;
                default:
                    return base.RibbonIsVisible(control);
            }
        }

        public override void BackstageShow()
        {
            // Settings are reloaded whenever the backstage view opens, and the ribbon is
            // invalidated when Reload returns true.
            if (Settings.Reload())
                OnUpdateRibbon();
        }

        /// <summary>
        /// Re-reads the checkout INI files on every access and compares FullPath case-insensitively
        /// under the current culture.
        /// </summary>
        public bool IsDocumentCheckout
        {
            get
            {
                var checkoutFiles = GetAllCheckoutFiles();
                foreach (var file in checkoutFiles)
                    if (file.Equals(FullPath, StringComparison.CurrentCultureIgnoreCase))
                        return true;
                return false;
            }
        }

        public void SaveCurrentDocument()
        {
            if (!CanSaveToMelveVo)
            {
                MessageBox.Show(tr._("Dokumenttyp wird nicht für die direkte Speicherung in MelveVo unterstützt."));
                return;
            }
            try
            {
                // A null or empty temporary path ends the save silently.
                string tempFile = SaveCurrentDocumentToTempFile();
                if (String.IsNullOrEmpty(tempFile))
                    return;
                string docName = DocumentName;

                string tmpDocName = Path.GetFileNameWithoutExtension(docName);
                // A checked-out copy carries an underscore and four hex digits before its
                // extension, which are removed so the client stores it under the plain name;
                // "Report_1a2B.docx" becomes "Report.docx".
                Regex checkoutNameRegEx = new Regex("^.*_[0-9a-fA-F]{4}$");
                if (checkoutNameRegEx.IsMatch(tmpDocName))
                    docName = tmpDocName.Substring(0, tmpDocName.Length - 5) + Path.GetExtension(docName);

                // The host's top-level window is passed so the client can be located or started in
                // relation to it.
                var ipc = FindOrStartMelveVo(FindWindow(WindowClass, WindowCaption));
                if (ipc != null)
                {
                    string newName = "";
                    string fileLink = null;
                    // SaveFileAs runs inside the progress job; fileLink and newName are captured
                    // from the closure once RunJob returns.
                    Action act = () =>
                    {
                        fileLink = ipc.SaveFileAs(tempFile, docName, true, out newName);
                    };
                    NativeWindow parent = null;
                    IntPtr wnd = FindWindow(WindowClass, WindowCaption);
                    if (wnd != IntPtr.Zero)
                    {
                        // The host window is wrapped only to act as owner of the progress dialog
                        // and is released in the finally block.
                        parent = new NativeWindow();
                        parent.AssignHandle(wnd);
                    }
                    try
                    {
                        using (MelveVoProgress progress = new MelveVoProgress(tr._("Warte auf MelveVo...")))
                        {
                            // Focusing the progress dialog brings the client window forward, so a
                            // dialog the client shows can be reached.
                            progress.GotFocus += (s, a) => { ipc.BringWindowToFront(); };
                            progress.RunJob(parent, 0, act);
                        }
                    }
                    finally
                    {
                        if (parent != null)
                            parent.ReleaseHandle();
                        // The client checks the stored file out into a file of its own.
                        try
                        {
                            File.Delete(tempFile);
                        }
                        catch { }
                    }
                    // The saved copy is opened only when the client returned a link and the new
                    // local file exists.
                    if (fileLink != null && !String.IsNullOrEmpty(newName) && File.Exists(newName))
                        MakeActive(newName);
                }
                ipc = null;
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
                MessageBox.Show(tr._("Fehler beim Speichern in MelveVo: {0}", e.Message));
            }
        }

        /// <summary>
        /// Collects the local file paths of all checkouts. Only INI files named as GUIDs are read,
        /// and within them only sections named as GUIDs that contain the checkout file entry.
        /// </summary>
        List<string> GetAllCheckoutFiles()
        {
            List<string> checkoutFiles = new List<string>();
            string configPath = Globals.ConfigFilePath;

            try
            {
                var files = Directory.GetFiles(configPath, "*.ini");
                Regex guidRegEx = new Regex("^[a-fA-F0-9]{8}-[a-fA-F0-9]{4}-[a-fA-F0-9]{4}-[a-fA-F0-9]{4}-[a-fA-F0-9]{12}$");
                foreach (var file in files)
                {
                    if (guidRegEx.IsMatch(Path.GetFileNameWithoutExtension(file)))
                    {
                        IniConfig cfg = new IniConfig(file);
                        foreach (var sect in cfg.Sections)
                            if (guidRegEx.IsMatch(sect.Name) && sect.HasValue(Globals.CheckoutLocalFileEntry))
                                checkoutFiles.Add(sect[Globals.CheckoutLocalFileEntry].Value);
                    }
                }
            }
            catch { } // ignore access errors in directory listing

            return checkoutFiles;
        }

        /// <summary>
        /// Tells the client that a document was closed, but only if its path matches a checkout
        /// file case-insensitively.
        /// </summary>
        public void DocumentClosed(string document)
        {
            bool isCheckedOut = false;
            var checkoutFiles = GetAllCheckoutFiles();
            foreach (var file in checkoutFiles)
                if (file.Equals(document, StringComparison.CurrentCultureIgnoreCase))
                {
                    isCheckedOut = true;
                    break;
                }

            if (!isCheckedOut)
                return;

            SMEConnection ipc = FindDMSSession();
            // With no running client session the notification is dropped, and IPC errors are
            // ignored.
            if (ipc == null)
                return;
            try
            {
                ipc.DocumentClosed(document, false);
            }
            catch { }
        }

        /// <summary>
        /// Result of parsing a ribbon control id: its prefix, the numeric indices, and the group
        /// and action they resolve to, each of which may be null.
        /// </summary>
        private class SelectionResult
        {
            public string ActionName { get; set; }
            public int GroupIndex { get; set; }
            public int ActionIndex { get; set; }
            public OfficeAddinServerActionsCollection Group { get; set; }
            public OfficeActionLinkModel Action { get; set; }
        }

        /// <summary>
        /// Splits the control id at underscores; the first part becomes ActionName. Returns null
        /// only for numbered ids whose parts are missing or not numeric, so callers treat null as
        /// an unusable control.
        /// </summary>
        SelectionResult GetSelectionInfo(IRibbonControl control)
        {
            SelectionResult res = new SelectionResult();
            string[] parts = control.Id.Split('_');
            res.ActionName = parts[0];
            if (parts[0] == "actionButton")
            {
                int groupIdx;
                int idx;
                // Two parts mark a root button, which gets group index -1; three parts, as in
                // "actionButton_2_3", give group 2 and action 3; any other shape returns null.
                if (parts.Length == 2 && int.TryParse(parts[1], out idx))
                    groupIdx = -1;
                else if (parts.Length != 3 || !int.TryParse(parts[1], out groupIdx) || !int.TryParse(parts[2], out idx))
                    return null;
                res.GroupIndex = groupIdx;
                res.ActionIndex = idx;

                // With exactly one group only root buttons resolve to it, so its actions appear at
                // top level and the indexed submenus stay hidden; with several groups the index
                // must lie inside the list.
                if (Settings.Groups.Count == 1)
                {
                    if (groupIdx < 0)
                        res.Group = Settings.Groups[0];
                }
                else if (groupIdx >= 0 && groupIdx < Settings.Groups.Count)
                    res.Group = Settings.Groups[res.GroupIndex];

                if (res.Group!=null)
                {
                    // A group with no action for the current host is treated as absent, which
                    // hides its submenu.
                    if (res.Group.OfficeActions == null || !res.Group.OfficeActions.Any((a) => a.Application.HasFlag(OfficeApplication)))
                        res.Group = null;
                }

                // The action index refers to the group's full OfficeActions array, so an action
                // for another host leaves its slot empty rather than shifting later actions up.
                if (res.Group?.OfficeActions?.Length > res.ActionIndex && res.Group.OfficeActions[res.ActionIndex].Application.HasFlag(OfficeApplication))
                    res.Action = res.Group.OfficeActions[res.ActionIndex];
            }
            else if (parts[0] == "actionSubMenu" || parts[0] == "grpSubActions" ||
                     parts[0] == "grpSubActions" || parts[0] == "grpAddSubActions" || parts[0] == "btnAddSubActions")
            {
                int groupIdx;
                // Submenu and add-hint ids must have exactly two parts with a numeric group index.
                if (!(parts.Length == 2 && int.TryParse(parts[1], out groupIdx)))
                    return null;
                res.GroupIndex = groupIdx;
                res.ActionIndex = -1;

                if (Settings.Groups.Count == 1)
                {
                    if (groupIdx < 0)
                        res.Group = Settings.Groups[0];
                }
                else if (groupIdx >= 0 && groupIdx < Settings.Groups.Count)
                    res.Group = Settings.Groups[res.GroupIndex];

                if (res.Group!=null)
                {
                    if (res.Group.OfficeActions == null || !res.Group.OfficeActions.Any((a) => a.Application.HasFlag(OfficeApplication)))
                        res.Group = null;
                }
            }
            else
            {
                // Non-numbered controls such as "btnSave2007" keep only their prefix and get
                // action index -1.
                res.ActionIndex = -1;
            }

            return res;
        }

        /// <summary>
        /// Runs a configured client action on the current document: it saves a temporary copy,
        /// sends it with the resolved field values and a target file name, and opens the checkout
        /// file the client reports back.
        /// </summary>
        private void PerformDMSAction(OfficeActionLinkModel action)
        {
            if (!CanSaveToMelveVo)
            {
                MessageBox.Show(tr._("Dokumenttyp wird nicht für die direkte Speicherung in MelveVo unterstützt."));
                return;
            }
            NativeWindow parent = null;
            List<string> tmpFiles = new List<string>();
            try
            {
                string tempFile = SaveCurrentDocumentToTempFile();
                if (String.IsNullOrEmpty(tempFile))
                    return;
                IntPtr wnd = FindWindow(WindowClass, WindowCaption);
                if (wnd != IntPtr.Zero)
                {
                    parent = new NativeWindow();
                    parent.AssignHandle(wnd);
                }

                // Document fields are read before the date and time entries are added, so field
                // values in the action can only refer to document fields, while the file name
                // template below can also use the current_* entries.
                Dictionary<string, string> replaceVars = GetDocumentFields();
                MainFileData[] fileData = new MainFileData[1]
                {
                    new MainFileData() {
                        SourceId = "1",
                        SourceFile = tempFile,
                        CreateCheckout = action.CreateCheckout,
                        FieldData = GetDocumentFields(action, replaceVars)
                    }
                };
                var now = DateTime.Now;
                // The current_date and current_time entries are written as yyyyMMdd and HHmmss;
                // the other date and time parts are unpadded numbers.
                replaceVars["current_date"] = now.ToString("yyyyMMdd");
                replaceVars["current_time"] = now.ToString("HHmmss");
                replaceVars["current_year"] = now.Year.ToString();
                replaceVars["current_month"] = now.Month.ToString();
                replaceVars["current_day"] = now.Day.ToString();
                replaceVars["current_hour"] = now.Hour.ToString();
                replaceVars["current_minute"] = now.Minute.ToString();
                replaceVars["current_second"] = now.Second.ToString();
                // The file name template is expanded with replaceVars, turned into a valid file
                // system name and given the extension of DocumentName.
                fileData[0].FileName = ExpressionHelper.ReplaceValuesPercent(action.FileName, replaceVars, true, true).CreateValidFileSystemName()
                        + Path.GetExtension(DocumentName);
                // The temporary file is recorded here so the finally block deletes it on every
                // path past this point, including early returns and exceptions.
                tmpFiles.Add(fileData[0].SourceFile);

                var ipc = FindOrStartMelveVo(wnd);
                if (ipc != null)
                {
                    PerformFileActionRequest req = ipc.CreateRequest<PerformFileActionRequest>();
                    req.ActionLink = action.ActionLink;
                    req.FileData = fileData;
                    PerformFileActionResult res = null;

                    Logging.WriteInfo("Executing action '{0}' with link '{1}'.", action.Name, action.ActionLink);
                    Action act = () =>
                    {
                        res = ipc.MainService.PerformFileAction(req);
                    };

                    using (MelveVoProgress progress = new MelveVoProgress(tr._("Warte auf MelveVo...")))
                    {
                        progress.InitBringToFront(ipc);
                        progress.RunJob(parent, 0, act);
                    }
                    // When HandleResult returns false the method stops; the finally block still
                    // releases the window and deletes the temporary file.
                    if (!ipc.HandleResult(res))
                        return;

                    // Only the first returned file link is considered, and its checkout file is
                    // opened only when it exists locally.
                    var mfd = res.FileLinks.FirstOrDefault();
                    if (mfd != null && !String.IsNullOrEmpty(mfd.CheckoutFile) && File.Exists(mfd.CheckoutFile))
                        MakeActive(mfd.CheckoutFile);
                }
                ipc = null;
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                MessageBox.Show(tr._("Fehler beim Durchführen der Aktion: {0}", ex.Message), tr._("Fehler"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                if (parent != null)
                    parent.ReleaseHandle();

                foreach (var f in tmpFiles)
                    try
                    {
                        File.Delete(f);
                    }
                    catch { }
            }
        }

        /// <summary>
        /// Builds the field data for the client from the action's field templates and skips blank
        /// templates. A template that is exactly "%key%" with key present in fields takes that
        /// value unchanged, so "%title%" with title "Offer" yields "Offer"; every other template,
        /// including "%%" and unknown keys, goes through ReplaceValuesPercent.
        /// </summary>
        private KeyValueStrStr[] GetDocumentFields(OfficeActionLinkModel action, Dictionary<string, string> fields)
        {
            return (from fl in action.FieldData
                where !String.IsNullOrWhiteSpace(fl.Value)
                select new KeyValueStrStr
                {
                    Key = fl.Key,
                    Value = fl.Value.Length > 2 && fl.Value.StartsWith("%") && fl.Value.EndsWith("%") && fields.ContainsKey(fl.Value.Substring(1, fl.Value.Length - 2))
                        ? fields[fl.Value.Substring(1, fl.Value.Length - 2)]
                        : ExpressionHelper.ReplaceValuesPercent(fl.Value, fields, true, true)
                }).ToArray();
        }
    }
}
