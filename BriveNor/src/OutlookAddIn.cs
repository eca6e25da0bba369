/*
 * Adds Outlook ribbon and context-menu controls that archive a single mail or attachment in a
 * document-management application, show an archived mail there, and run configured actions on
 * selected mails or attachments. RibbonGetImage, RibbonIsEnabled, RibbonOnAction and
 * RibbonGetContent decode the control id through GetSelectionInfo. That call turns id suffixes
 * such as _attachment, _contextmenu and _mailview into flags and collects the selected items from
 * the inspector or explorer. Saving and actions write items to temp files and send them over IPC
 * inside progress dialogs owned by the Outlook window. Afterwards the mail gets a user property
 * holding the returned link and can be categorised and moved. Settings is the shared
 * configuration: it is reloaded before enable and menu-content queries, and its group and action
 * indices are encoded in the dynamic button ids.
 */
using MelnoTec.Common;
using MelnoTec.DMS;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NetOffice.OutlookApi;
using NetOffice.OutlookApi.Enums;
using TorroNix.IPC;
using Microsoft.Win32;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using NetOffice.OfficeApi;

namespace BriveNor
{
    public class OutlookAddIn : AddInBase
    {
        /// <summary>
        /// User property that holds the document link returned after archiving; showInSme is
        /// enabled only for a mail carrying it, and SaveToDMS and PerformMailPostProcessing write
        /// it.
        /// </summary>
        const string SMELinkPropertyName = "RenlarelSMEFileLink";

        /// <summary>
        /// Hooks selection events on the explorer open at startup and on every later explorer and
        /// inspector, so a changed selection leads to a ribbon refresh.
        /// </summary>
        public OutlookAddIn(NetOffice.OutlookApi.Application app)
        {
            // Outlook hosts no WPF Application object, so one is created when Application.Current
            // is null; its constructor sets Application.Current, and OnExplicitShutdown keeps it
            // alive when a WPF window closes.
            if (System.Windows.Application.Current == null)
            {
                System.Windows.Application ap = new System.Windows.Application();
                System.Windows.Application.Current.ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;
            }
            this.Application = app;
            var ip = new MelnoTec.Common.IniSettingsProvider();
            this.Settings = new Models.OfficeAddinSettingsModel();

            // ActiveExplorer can be null; explorers opened later are still caught by the
            // NewExplorerEvent hook below.
            var fea = app.ActiveExplorer() as NetOffice.OutlookApi.Explorer;
            if (fea != null)
            {
                // Mail and attachment selection changes share one handler, because each only needs
                // the ribbon to re-query its state.
                fea.SelectionChangeEvent += SelectionChangeEvent;
                fea.AttachmentSelectionChangeEvent += SelectionChangeEvent;
            }
            app.Explorers.NewExplorerEvent += OutlookAddIn_NewExplorerEvent;
            app.Inspectors.NewInspectorEvent += NewInspectorEvent;
            UtilityFunctions.ValidFileSystemName("test");
        }

        /// <summary>
        /// Attaches the same selection handlers to each explorer opened after startup, so every
        /// explorer window refreshes the ribbon.
        /// </summary>
        private void OutlookAddIn_NewExplorerEvent(_Explorer Explorer)
        {
            var fea = Explorer as NetOffice.OutlookApi.Explorer;
            if (fea != null)
            {
                fea.SelectionChangeEvent += SelectionChangeEvent;
                fea.AttachmentSelectionChangeEvent += SelectionChangeEvent;
            }
        }
        /// <summary>
        /// An inspector shows one item, so only its attachment selection is hooked.
        /// </summary>
        private void NewInspectorEvent(_Inspector Inspector)
        {
            var tmpExp = Inspector as NetOffice.OutlookApi.Inspector;
            tmpExp.AttachmentSelectionChangeEvent += SelectionChangeEvent;
        }

        private NetOffice.OutlookApi.Application Application { get; set; }
        private Models.OfficeAddinSettingsModel Settings { get; set; }

        /// <summary>
        /// Ribbon callbacks read the selection at call time, so refreshing here keeps
        /// RibbonIsEnabled's answers in step with what is selected.
        /// </summary>
        private void SelectionChangeEvent()
        {
            base.OnUpdateRibbon();
        }

        /// <summary>
        /// Text before the first dot of Outlook's version string as a number, e.g. "15.0.x" gives
        /// 15; it gates the ribbon below 14 and picks the newer icon set from 16 on.
        /// </summary>
        public int AppMajorVersion
        {
            get
            {
                return Convert.ToInt32(Application.Version.Split('.')[0]);
            }
        }

        /// <summary>
        /// Returns ribbon XML from embedded resources for the explorer and the mail-reading
        /// inspector only; null for any other ribbon id, or for major versions below 14, adds no
        /// controls to that ribbon.
        /// </summary>
        public override string GetCustomUI(string ribbonID)
        {
            if (AppMajorVersion >= 14)
            {
                switch (ribbonID)
                {
                    case "Microsoft.Outlook.Explorer":
                        return Addin.GetResourceText("BriveNor.OutlookRibbon.xml");
                    case "Microsoft.Outlook.Mail.Read":
                        return Addin.GetResourceText("BriveNor.OutlookRibbonReadMail.xml");
                }
            }
            return null;
        }
        /// <summary>
        /// Decoded control id plus the items it acts on; GetSelectionInfo builds a fresh one for
        /// each callback.
        /// </summary>
        class SelectionResult
        {
            public string ActionName { get; set; }
            /// <summary>
            /// Index into Settings.Groups, and below into that group's OutlookActions; set only for
            /// actionButton ids, while ActionIndex is -1 for every other id.
            /// </summary>
            public int GroupIndex { get; set; }
            public int ActionIndex { get; set; }
            public bool MailView { get; set; }
            public bool Attachment { get; set; }
            public bool ContextMenu { get; set; }
            /// <summary>
            /// Items as Outlook returns them; an explorer selection can hold non-mail items, so
            /// callers test every element's type before acting.
            /// </summary>
            public List<object> Selection { get; set; } = new List<object>();
            /// <summary>
            /// Owner window for progress dialogs; when it stays IntPtr.Zero the save and action
            /// methods pass no owner window.
            /// </summary>
            public IntPtr ParentWnd { get; set; }
        }

        /// <summary>
        /// Context-menu entries get no image; the group icon is matched before GetSelectionInfo, so
        /// no selection read is needed for it.
        /// </summary>
        public override System.Drawing.Bitmap RibbonGetImage(IRibbonControl control)
        {
            if (control.Id == "RenlarelSMEGroup")
                return Properties.Resources.dms;
            var res = GetSelectionInfo(control);
            if (res == null)
                return null;

            if (!res.ContextMenu)
            {
                // Outlook 16 and later use the 2016 icon set and earlier versions the older set;
                // any other action name falls through to null.
                if (AppMajorVersion >= 16)
                {
                    switch (res.ActionName)
                    {
                        case "saveDMS":
                            return Properties.Resources.save_2016;
                        case "actionMenu":
                            return Properties.Resources.actions_2016;
                        case "showInSme":
                            return Properties.Resources.showsme_2016;
                    }
                }
                else
                {
                    switch (res.ActionName)
                    {
                        case "saveDMS":
                            return Properties.Resources.save;
                        case "actionMenu":
                            return Properties.Resources.actions;
                        case "showInSme":
                            return Properties.Resources.showsme;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Decides whether a control is clickable from the decoded id, the current selection and
        /// the reloaded settings; a null decode and unknown action names give false.
        /// </summary>
        public override bool RibbonIsEnabled(IRibbonControl control)
        {
            var sr = GetSelectionInfo(control);
            if (sr == null)
                return false;

            // Reloaded before each check so the group and action indices used below refer to the
            // current configuration.
            Settings.Reload();
            switch (sr.ActionName)
            {
                case "actionButton":
                    if (!sr.Attachment)
                    {
                        // Enabled only if every selected item is a MailItem and either the action
                        // accepts several files or exactly one item is selected; e.g. three mails
                        // with a non-MultiFile action disable it.
                        if (!sr.Selection.All(i => i is MailItem))
                            return false;
                        return Settings.Groups[sr.GroupIndex].OutlookActions[sr.ActionIndex].MultiFile || sr.Selection.Count == 1;
                    }
                    else
                    {
                        // Same rule for attachments: every item must be an Attachment, and more
                        // than one needs a MultiFile action.
                        if (!sr.Selection.All(i => i is Attachment))
                            return false;
                        if (!Settings.Groups[sr.GroupIndex].OutlookActions[sr.ActionIndex].MultiFile && sr.Selection.Count != 1)
                            return false;
                        return true;
                    }
                // The menu is enabled when any action in any group fits the selection kind and
                // either allows several files or faces one item. An empty selection passes the All
                // test, because All is true on an empty list, so it enables the menu only when
                // some matching action is MultiFile.
                case "actionMenu":
                    if (!sr.Attachment)
                    {
                        bool r = false;
                        foreach (var g in Settings.Groups)
                        {
                            if (g.OutlookActions.Any(l => l.ApplyToMail && (sr.Selection.Count == 1 || l.MultiFile)))
                            {
                                r = true;
                                break;
                            }
                        }
                        return sr.Selection.All(a => a is MailItem) && r;
                    }
                    else
                    {
                        bool r = false;
                        foreach (var g in Settings.Groups)
                        {
                            if (g.OutlookActions.Any(l => l.ApplyToAttachment && (sr.Selection.Count == 1 || l.MultiFile)))
                            {
                                r = true;
                                break;
                            }
                        }
                        return sr.Selection.All(a => a is Attachment) && r;
                    }

                // Archiving needs exactly one item of the kind the control id names: one
                // Attachment for the attachment variants, one MailItem otherwise.
                case "saveDMS":
                    if (sr.Attachment)
                    {
                        if (sr.Selection.Count == 1)
                            return sr.Selection.First() is Attachment;
                    }
                    else
                    {
                        if (sr.Selection.Count == 1)
                            return sr.Selection.First() is MailItem;
                    }
                    return false;
                case "showInSme":
                    // Only a single mail that already carries the link property can be shown.
                    if (sr.Selection.Count == 1 && sr.Selection.First() is MailItem)
                        return ((MailItem)sr.Selection.First()).UserProperties.Any(p => p.Name == SMELinkPropertyName);
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Repeats the RibbonIsEnabled checks before dispatching, and either failure ends without
        /// action; Settings is used as last loaded by RibbonIsEnabled or RibbonGetContent, with no
        /// reload here.
        /// </summary>
        public override void RibbonOnAction(IRibbonControl control)
        {
            var sr = GetSelectionInfo(control);
            if (sr == null)
                return;

            switch (sr.ActionName)
            {
                case "actionButton":
                    if (!sr.Attachment)
                    {
                        if (!sr.Selection.All(i => i is MailItem))
                            return;
                        if (!Settings.Groups[sr.GroupIndex].OutlookActions[sr.ActionIndex].MultiFile && sr.Selection.Count != 1)
                            break;
                        // All has already confirmed each item's type, so OfType keeps every item
                        // in selection order; array positions become the SourceId values matched
                        // on return.
                        PerformDMSAction(sr.GroupIndex, sr.ActionIndex, sr.Selection.OfType<MailItem>().ToArray(), sr.ParentWnd);
                    }
                    else
                    {
                        if (!sr.Selection.All(i => i is Attachment))
                            return;
                        if (!Settings.Groups[sr.GroupIndex].OutlookActions[sr.ActionIndex].MultiFile && sr.Selection.Count != 1)
                            break;
                        PerformDMSAction(sr.GroupIndex, sr.ActionIndex, sr.Selection.OfType<Attachment>().ToArray(), sr.ParentWnd);
                    }
                    break;

                case "saveDMS":
                    // The attachment test comes first; a single Attachment never reaches the mail
                    // branch.
                    if (sr.Selection.Count == 1 && sr.Selection.First() is Attachment)
                    {
                        SaveToDMS(sr.Selection.First() as Attachment, sr.ParentWnd);
                        break;
                    }
                    if (sr.Selection.Count == 1 && sr.Selection.First() is MailItem)
                        SaveToDMS(sr.Selection.First() as MailItem, sr.ParentWnd);
                    break;
                case "showInSme":
                    if (sr.Selection.Count == 1 && sr.Selection.First() is MailItem)
                    {
                        if (((MailItem)sr.Selection.First()).UserProperties.Any(p => p.Name == SMELinkPropertyName))
                            ShowInSme(sr.Selection.First() as MailItem, sr.ParentWnd);
                    }
                    break;
            }
        }

        /// <summary>
        /// Supplies the XML of the dynamic actions menu; only actionMenu ids get content, others
        /// return null.
        /// </summary>
        public override string RibbonGetContent(IRibbonControl control)
        {
            var sr = GetSelectionInfo(control);
            if (sr == null)
                return null;

            Settings.Reload();

            switch (sr.ActionName)
            {
                case "actionMenu":
                    {
                        // The suffix order attachment, contextmenu, mailview matches the ids in
                        // RibbonGetLabel, e.g. an attachment in mail view gives
                        // "_attachment_mailview".
                        string postFix = "";
                        if (sr.Attachment)
                            postFix += "_attachment";
                        if (sr.ContextMenu)
                            postFix += "_contextmenu";
                        if (sr.MailView)
                            postFix += "_mailview";
                        StringBuilder sb = new StringBuilder();
                        sb.AppendLine("<menu xmlns=\"http://schemas.microsoft.com/office/2006/01/customui\">");

                        // Submenus per group are added only when more than one group exists; with
                        // one group its buttons sit directly in the menu.
                        bool addParent = Settings.Groups.Count > 1;
                        for (int i = 0; i < Settings.Groups.Count; i++)
                        {
                            // The loop index becomes the group index encoded in every button id,
                            // so it must still match Settings.Groups order when the button is
                            // clicked.
                            AppendCollection(sr, postFix, sb, i, Settings.Groups[i], addParent);
                        }
                        sb.AppendLine("</menu>");
                        return sb.ToString();
                    }
            }

            return null;
        }

        /// <summary>
        /// Appends one button for each of the group's actions that applies to the selection kind,
        /// wrapped in a submenu labelled with the group name when addParent is set.
        /// </summary>
        private static void AppendCollection(SelectionResult sr, string postFix, StringBuilder rv, int serverId, OfficeAddinServerActionsCollection collection, bool addParent)
        {
            if (addParent)
            {
                string name;
                // A Uri of "----" marks the group of locally configured actions, which gets a
                // fixed label instead of the group name.
                if (String.Compare(collection.Uri, "----") == 0)
                {
                    name = tr._("lokal konfigurierte Aktionen");
                }
                else
                {
                    name = String.Format(tr._("Aktionen von '{0}'", XmlEscape(collection.Name)));
                }
                rv.AppendLine(String.Format("<menu id=\"actionParent_{0}\" label=\"{1}\" >", serverId, name));
            }

            // i is the action's position in OutlookActions, counting skipped actions too, so ids
            // keep pointing at the right action despite gaps.
            for (int i = 0; i < collection.OutlookActions.Length; i++)
            {
                var action = collection.OutlookActions[i];

                if (sr.Attachment && !action.ApplyToAttachment)
                    continue;
                if (!sr.Attachment && !action.ApplyToMail)
                    continue;

                // Worked id: group 1, action 2, postFix "_attachment_mailview" gives
                // "actionButton_1_2__attachment_mailview"; GetSelectionInfo splits on '_' and the
                // empty part is harmless because flags are found with Contains. With no postFix
                // the id ends in "_" and parses the same way.
                rv.AppendLine(String.Format("<button id=\"actionButton_{0}_{1}_{2}\" label=\"{3}\" onAction=\"OnAction\" getEnabled=\"getEnabled\" />", serverId, i, postFix, XmlEscape(action.Name)));
            }

            if (addParent)
            {
                rv.AppendLine("</menu>");
            }
        }


        /// <summary>
        /// Labels by exact control id; the three group ids share a fixed label and context-menu
        /// action menus get a longer one, while unlisted ids return null.
        /// </summary>
        public override string RibbonGetLabel(IRibbonControl control)
        {
            switch (control.Id)
            {
                case "saveDMS":
                case "saveDMS_attachment":
                case "saveDMS_mailview":
                case "saveDMS_attachment_mailview":
                case "saveDMS_attachment_contextmenu":
                case "saveDMS_attachment_contextmenu_mailview":
                    return tr._("Im DMS archivieren");
                case "showInSme":
                case "showInSme_mailview":
                    return tr._("In MelveVo anzeigen");
                case "RenlarelSMEGroup":
                case "RenlarelSMEGroupAttachments":
                case "RenlarelSMEGroupAttachmentsReadMail":
                    return "MelveVo";
                case "actionMenu":
                case "actionMenu_mailview":
                case "actionMenu_attachment":
                case "actionMenu_attachment_mailview":
                    return tr._("Aktionen");
                case "actionMenu_attachment_contextmenu":
                case "actionMenu_attachment_contextmenu_mailview":
                    return tr._("MelveVo Aktionen");
            }
            return null;
        }

        /// <summary>
        /// Descriptions exist only for the save and show controls; every other id returns null.
        /// </summary>
        public override string RibbonGetDescription(IRibbonControl control)
        {
            switch (control.Id)
            {
                case "saveDMS":
                case "saveDMS_mailview":
                case "saveDMS_attachment":
                case "saveDMS_attachment_mailview":
                    return tr._("Archiviert die gewählte E-Mail in MelveVo.");
                case "showInSme":
                case "showInSme_mailview":
                    return tr._("Zeigt die gewählte E-Mail in MelveVo an.");
            }
            return null;
        }

        /// <summary>
        /// An XmlDocument does the escaping: assigning InnerText and reading InnerXml turns the
        /// markup-significant characters of text into entities. Every &amp; is doubled first, so
        /// "A&amp;B" comes back as "A&amp;amp;&amp;amp;B".
        /// </summary>
        private static string XmlEscape(string unescaped)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement node = doc.CreateElement("root");
            node.InnerText = unescaped.Replace("&", "&&");
            return node.InnerXml;
        }

        /// <summary>
        /// Splits the control id on '_': the first part is the action name and later parts act as
        /// flags. For actionButton ids parts 1 and 2 must parse as group and action index,
        /// otherwise null is returned. The selection is then read from an inspector for mail-view
        /// ids or from an explorer otherwise.
        /// </summary>
        private SelectionResult GetSelectionInfo(IRibbonControl control)
        {
            var rv = new SelectionResult();
            var parts = control.Id.Split('_');
            rv.ActionName = parts[0];
            // Skip(1) keeps the action name itself out of the flag tests.
            rv.MailView = parts.Skip(1).Contains("mailview");
            rv.Attachment = parts.Skip(1).Contains("attachment");
            rv.ContextMenu = parts.Skip(1).Contains("contextmenu");

            if (parts[0] == "actionButton")
            {
                // Too short or non-numeric ids return null, which callers treat as disabled or no
                // action.
                if (parts.Length < 3)
                    return null;
                if (!int.TryParse(parts[1], out int groupIndex))
                    return null;
                if (!int.TryParse(parts[2], out int actionIndex))
                    return null;
                rv.GroupIndex = groupIndex;
                rv.ActionIndex = actionIndex;
            }
            else
            {
                rv.ActionIndex = -1;
            }

            try
            {
                // Mail-view ids read from the active inspector, falling back to the first open
                // one; Outlook collections are 1-based, so [1] is the first.
                if (rv.MailView)
                {
                    var ins = Application.ActiveInspector() as NetOffice.OutlookApi.Inspector;
                    if (ins == null && Application.Inspectors != null && Application.Inspectors.Count > 0)
                        ins = Application.Inspectors[1];
                    if (ins != null)
                    {
                        if (rv.Attachment)
                        {
                            // Context-menu entries take their attachments from the control's
                            // Context instead of the window's attachment selection; a failure is
                            // logged and leaves Selection empty, which disables the controls.
                            if (rv.ContextMenu)
                            {
                                try
                                {
                                    rv.Selection.AddRange(new NetOffice.OutlookApi.AttachmentSelection(null, control.Context));
                                }
                                catch (Exception ex)
                                {
                                    Logging.WriteException(ex);
                                }
                            }
                            else
                            {
                                rv.Selection.AddRange(ins.AttachmentSelection);
                            }
                        }
                        else
                        {
                            // An inspector contributes its one CurrentItem as a single element.
                            rv.Selection.Add(ins.CurrentItem);
                        }
                        // The window found by this class name and the inspector's caption becomes
                        // ParentWnd, which the save and action methods wrap in a NativeWindow as
                        // dialog owner.
                        rv.ParentWnd = FindWindow("rctrl_renwnd32", ins.Caption);
                    }
                }
                else
                {
                    // Same lookup for explorers: the active one, else the first open one.
                    var exp = Application.ActiveExplorer() as NetOffice.OutlookApi.Explorer;
                    if (exp == null && Application.Explorers != null && Application.Explorers.Count > 0)
                        exp = Application.Explorers[1];
                    if (exp != null)
                    {
                        if (rv.Attachment)
                        {
                            if (rv.ContextMenu)
                            {
                                try
                                {
                                    rv.Selection.AddRange(new NetOffice.OutlookApi.AttachmentSelection(null, control.Context));
                                }
                                catch (Exception ex)
                                {
                                    Logging.WriteException(ex);
                                }
                            }
                            else
                            {
                                rv.Selection.AddRange(exp.AttachmentSelection);
                            }
                        }
                        else
                        {
                            rv.Selection.AddRange(exp.Selection);
                        }
                        rv.ParentWnd = FindWindow("rctrl_renwnd32", exp.Caption);
                    }
                }
            }
            catch
            {

            }
            // Any error while reading the selection is swallowed, so the caller gets a result with
            // an empty or partial Selection instead of null.
            return rv;
        }

        /// <summary>
        /// Reads the link from the user property and asks the DMS application, found or started
        /// through IPC, to go to it; an empty value does nothing, and errors are logged and shown
        /// in a message box.
        /// </summary>
        private void ShowInSme(MailItem mail, IntPtr parentWnd)
        {
            try
            {
                var val = mail.UserProperties.FirstOrDefault(p => p.Name == SMELinkPropertyName)?.Value?.ToString();
                if (!String.IsNullOrEmpty(val))
                {
                    var ipc = FindOrStartMelveVo(parentWnd);
                    if (ipc != null)
                        ipc.GotoLink(val, OpenType.Goto);
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                MessageBox.Show(tr._("Fehler beim Anzeigen in MelveVo: {0}", ex.Message), tr._("Fehler"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Saves the attachment to a new temp file and passes it, named after the attachment's file
        /// name, to SaveFileAs over IPC. The IPC call runs in a progress dialog owned by the
        /// Outlook window; the NativeWindow wrapper is released in finally so the handle does not
        /// stay attached after the dialog.
        /// </summary>
        private void SaveToDMS(Attachment att, IntPtr parentWnd)
        {
            try
            {
                // GetTempFileName creates an empty file whose path SaveAsFile then writes to.
                var tempFile = System.IO.Path.GetTempFileName();
                var docName = UtilityFunctions.CreateValidFileSystemName(att.FileName);
                att.SaveAsFile(tempFile);
                var ipc = FindOrStartMelveVo(parentWnd);
                if (ipc != null)
                {
                    string newName = "";
                    string fileLink = null;
                    // The lambda captures fileLink and newName, so values SaveFileAs sets inside
                    // RunJob are visible after it returns.
                    var act = new System.Action(() =>
                    {
                        fileLink = ipc.SaveFileAs(tempFile, docName, false, out newName);
                    });
                    System.Windows.Forms.NativeWindow win = null;
                    // A zero handle leaves win null, so RunJob gets no owner.
                    if (parentWnd != IntPtr.Zero)
                    {
                        win = new System.Windows.Forms.NativeWindow();
                        win.AssignHandle(parentWnd);
                    }
                    try
                    {
                        using (var dlg = new MelveVoProgress(tr._("Warte auf MelveVo...")))
                        {
                            dlg.InitBringToFront(ipc);
                            dlg.RunJob(win, 0, act);
                        }
                    }
                    finally
                    {
                        if (win != null)
                        {
                            win.ReleaseHandle();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                MessageBox.Show(tr._("Fehler beim Speichern in MelveVo: {0}", ex.Message), tr._("Fehler"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Names the document from receive date, time and subject, e.g. a mail received at 14:03:09
        /// with subject "Offer" gives an eight-digit date, then "_140309_Offer", then the
        /// extension; Settings.SaveAsMSG chooses between .msg and .eml.
        /// </summary>
        private void SaveToDMS(MailItem mail, IntPtr parentWnd)
        {
            try
            {
                var tempFile = System.IO.Path.GetTempFileName();
                var docName = CreateFileName(mail, "%recv_date%_%recv_time%_%subject%");
                if (Settings.SaveAsMSG)
                {
                    mail.SaveAs(tempFile);
                    docName += ".msg";
                }
                else
                {
                    SaveMailAsEml(mail, tempFile);
                    docName += ".eml";
                }
                var ipc = FindOrStartMelveVo(parentWnd);
                if (ipc != null)
                {
                    string newName = "";
                    string fileLink = null;
                    var act = new System.Action(() =>
                    {
                        fileLink = ipc.SaveFileAs(tempFile, docName, false, out newName);
                    });
                    System.Windows.Forms.NativeWindow win = null;
                    if (parentWnd != IntPtr.Zero)
                    {
                        win = new System.Windows.Forms.NativeWindow();
                        win.AssignHandle(parentWnd);
                    }
                    try
                    {
                        using (var dlg = new MelveVoProgress(tr._("Warte auf MelveVo...")))
                        {
                            dlg.InitBringToFront(ipc);
                            dlg.RunJob(win, 0, act);
                        }
                    }
                    finally
                    {
                        if (win != null)
                        {
                            win.ReleaseHandle();
                        }
                    }

                    // Only a non-empty link is stored; the mail then carries the user property,
                    // which enables showInSme for it. A failed Save is only logged, since the
                    // document is already archived at that point.
                    if (!String.IsNullOrEmpty(fileLink))
                    {

                        // The false argument keeps the property out of the folder's fields; the
                        // property object is disposed right after its value is set.
                        using (var prop = mail.UserProperties.Add(SMELinkPropertyName, OlUserPropertyType.olText, false, OlFormatText.olFormatTextText))
                        {
                            prop.Value = fileLink;
                        }
                        try
                        {
                            mail.Save();
                        }
                        catch (Exception ex)
                        {
                            Logging.WriteException(ex);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                MessageBox.Show(tr._("Fehler beim Speichern in MelveVo: {0}", ex.Message), tr._("Fehler"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Converts the mail to MIME through the MAPI IConverterSession with quoted-printable
        /// encoding, RFC 1521 save format and SMTP addressing. The MAPI message comes from
        /// UnderlyingObject.MAPIOBJECT through late binding.
        /// </summary>
        private void SaveMailAsEml(MailItem mail, string file)
        {
            // Get the IConverterSession interface
            MelnoTec.Common.MAPIMethods.IConverterSession conv = (MelnoTec.Common.MAPIMethods.IConverterSession)Activator.CreateInstance(Type.GetTypeFromCLSID(MelnoTec.Common.MAPIMethods.CLSID_IConverterSession));
            if (conv != null)
            {
                conv.SetEncoding(MelnoTec.Common.MAPIMethods.ENCODINGTYPE.IET_QP);
                conv.SetSaveFormat(MelnoTec.Common.MAPIMethods.MIMESAVETYPE.SAVE_RFC1521);

                dynamic unknown = mail.UnderlyingObject;

                // OpenWrite does not truncate; callers pass a freshly created empty temp file, so
                // no older bytes remain.
                using (FileStream fs = System.IO.File.OpenWrite(file))
                {
                    MelnoTec.Common.StreamWrapper stm = new MelnoTec.Common.StreamWrapper(fs);
                    // A non-zero result is a failure HRESULT; turning it into an exception sends
                    // it to the caller's catch, which reports the error.
                    if (conv.MAPIToMIMEStm((MelnoTec.Common.MAPIMethods.IMessage)unknown.MAPIOBJECT, stm, MelnoTec.Common.MAPIMethods.MAPITOMIMEFLAGS.CCSF_SMTP) != 0)
                        throw new ArgumentException("There are some invalid COM arguments");
                }
            }
        }


        /// <summary>
        /// Fills a dictionary of mail values that supplies expr's %name% placeholders, and passes
        /// the result through CreateValidFileSystemName.
        /// </summary>
        private string CreateFileName(MailItem mail, string expr)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            fields["subject"] = mail.Subject;
            fields["from"] = string.IsNullOrWhiteSpace(mail.SenderName) ? mail.SenderEmailAddress : mail.SenderName;
            fields["from_mail"] = mail.SenderEmailAddress;
            // To and CC recipients are numbered separately from 1 in collection order and other
            // types are skipped, e.g. To A, CC B, To C gives to1=A, cc1=B, to2=C, plus to1_mail
            // and so on with addresses.
            int toCt = 1, ccCt = 1;
            foreach (var r in mail.Recipients)
            {
                // Recipient name, or its address when the name is blank.
                string recName = String.IsNullOrWhiteSpace(r.Name) ? r.Address : r.Name;

                switch (r.Type)
                {
                    case (int)OlMailRecipientType.olTo:
                        fields["to" + toCt.ToString()] = recName;
                        fields["to" + toCt.ToString() + "_mail"] = r.Address;
                        toCt++;
                        break;
                    case (int)OlMailRecipientType.olCC:
                        fields["cc" + ccCt.ToString()] = recName;
                        fields["cc" + ccCt.ToString() + "_mail"] = r.Address;
                        ccCt++;
                        break;
                }
            }

            // recv_date and recv_time are zero-padded (yyyyMMdd, HHmmss, e.g. 140309), while the
            // single parts are not: minute 9 gives recv_minute "9".
            fields["recv_date"] = mail.ReceivedTime.ToString("yyyyMMdd");
            fields["recv_time"] = mail.ReceivedTime.ToString("HHmmss");
            fields["recv_year"] = mail.ReceivedTime.Year.ToString();
            fields["recv_month"] = mail.ReceivedTime.Month.ToString();
            fields["recv_day"] = mail.ReceivedTime.Day.ToString();
            fields["recv_hour"] = mail.ReceivedTime.Hour.ToString();
            fields["recv_minute"] = mail.ReceivedTime.Minute.ToString();
            fields["recv_second"] = mail.ReceivedTime.Second.ToString();

            var messageIdProp = mail.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x1035001F");
            // message_id is added only when the property read returns a value.
            if (messageIdProp != null)
                fields["message_id"] = messageIdProp.ToString();

            return UtilityFunctions.CreateValidFileSystemName(ExpressionHelper.ReplaceValuesPercent(expr, fields, true, true));
        }


        /// <summary>
        /// Runs a configured action on several mails in three phases. It checks the move target,
        /// then writes every mail and optionally its attachments to temp files in a progress
        /// dialog. Finally it sends one PerformFileActionRequest and post-processes each mail whose
        /// main file got a link. Temp files are collected in toDelete and removed in finally
        /// whatever the outcome.
        /// </summary>
        private void PerformDMSAction(int groupIndex, int actionIndex, MailItem[] mail, IntPtr parentWnd)
        {
            var action = Settings.Groups[groupIndex].OutlookActions[actionIndex];

            System.Windows.Forms.NativeWindow win = null;
            List<string> toDelete = new List<string>();
            MainFileData[] fileData;
            try
            {
                // Checking the move target before writing any file makes a bad configuration fail
                // before anything is archived; PerformMailPostProcessing looks the folder up
                // again.
                if (action.MoveToFolder)
                {
                    if (String.IsNullOrEmpty(action.MoveToFolderStoreId) && String.IsNullOrEmpty(action.MoveToFolderEntryId) && String.IsNullOrEmpty(action.MoveToFolderName))
                    {
                        throw new Exception(tr._("Kein Zielverzeichnis konfiguriert."));
                    }
                    var fi = GetMoveFolder(action);
                    if (fi == null)
                        throw new Exception(tr._("Zielverzeichnis nicht gefunden. Bitte korrigieren Sie Ihre Konfiguration."));
                }

                if (parentWnd != IntPtr.Zero)
                {
                    win = new System.Windows.Forms.NativeWindow();
                    win.AssignHandle(parentWnd);
                }

                fileData = new MainFileData[mail.Length];
                var act = new System.Action(() =>
                {
                    for (int i = 0; i < mail.Length; i++)
                    {
                        var fd = new MainFileData();
                        // SourceId is the mail's array index, which is how returned links are
                        // matched back to mails.
                        fd.SourceId = i.ToString();
                        fd.SourceFile = System.IO.Path.GetTempFileName();
                        // The action's FileName is the template for CreateFileName, and the
                        // extension follows the chosen format.
                        fd.FileName = CreateFileName(mail[i], action.FileName);
                        if (action.SaveAsMsg)
                        {
                            mail[i].SaveAs(fd.SourceFile);
                            fd.FileName += ".msg";
                        }
                        else
                        {
                            SaveMailAsEml(mail[i], fd.SourceFile);
                            fd.FileName += ".eml";
                        }
                        fd.FieldData = GetMailFields(mail[i], action, null);
                        // Each temp path is recorded right after it is written, so finally deletes
                        // it even if a later step throws.
                        toDelete.Add(fd.SourceFile);
                        if (action.SaveAttachments)
                        {
                            var attList = new List<FileData>();
                            foreach (Attachment att in mail[i].Attachments)
                            {
                                FileData attData = new FileData();
                                // Sub-file ids join mail index and attachment Index, e.g. "0_2"
                                // for attachment 2 of the first mail; int.TryParse rejects these
                                // on return, so only main files trigger post-processing.
                                attData.SourceId = i.ToString() + "_" + att.Index.ToString();
                                attData.SourceFile = System.IO.Path.GetTempFileName();
                                attData.FileName = UtilityFunctions.CreateValidFileSystemName(att.FileName);
                                att.SaveAsFile(attData.SourceFile);
                                toDelete.Add(attData.SourceFile);
                                attList.Add(attData);
                            }
                            fd.SubFiles = attList.ToArray();
                        }
                        fileData[i] = fd;
                    }
                });

                using (var dlg = new MelveVoProgress(tr._("Erzeuge Dateien...")))
                {
                    dlg.RunJob(win, 0, act);
                }
                // With a null IPC connection nothing is sent, and finally still deletes the temp
                // files.
                var ipc = FindOrStartMelveVo(parentWnd);
                if (ipc != null)
                {
                    var req = ipc.CreateRequest<PerformFileActionRequest>();
                    req.ActionLink = action.ActionLink;

                    req.FileData = fileData;

                    PerformFileActionResult res = null;

                    MelnoTec.Common.Logging.WriteInfo("Executing action '" + action.Name + "' on '" + Settings.Groups[groupIndex].Name + "' with link '" + action.ActionLink + "'.");
                    act = new System.Action(() =>
                    {
                        res = ipc.MainService.PerformFileAction(req);
                    });
                    using (var dlg = new MelveVoProgress(tr._("Warte auf MelveVo...")))
                    {
                        dlg.InitBringToFront(ipc);
                        dlg.RunJob(win, 0, act);
                    }
                    // When HandleResult reports failure the method returns before any
                    // post-processing; finally still runs.
                    if (!ipc.HandleResult(res))
                        return;
                    foreach (var r in res.FileLinks)
                    {
                        if (int.TryParse(r.SourceId, out int idx))
                        {
                            // The index is range-checked against the mail array and empty links
                            // are skipped, so a SourceId outside the array is ignored.
                            if (idx >= 0 && idx < mail.Length && !String.IsNullOrEmpty(r.FileLink))
                            {
                                var mi = mail[idx];
                                PerformMailPostProcessing(mi, action, r.FileLink);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                MessageBox.Show(tr._("Fehler beim Durchführen der Aktion: {0}", ex.Message), tr._("Fehler"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                if (win != null)
                {
                    win.ReleaseHandle();
                }
                foreach (var f in toDelete)
                {
                    try
                    {
                        File.Delete(f);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Runs a configured action on attachments: each selected attachment becomes a main file.
        /// With SaveAttachments set, its parent mail and that mail's other attachments become
        /// sub-files. Field data comes from the parent mail plus the attachment's file name, and
        /// the phases, temp-file tracking and cleanup match the mail variant.
        /// </summary>
        private void PerformDMSAction(int groupIndex, int actionIndex, Attachment[] attach, IntPtr parentWnd)
        {
            var action = Settings.Groups[groupIndex].OutlookActions[actionIndex];

            System.Windows.Forms.NativeWindow win = null;
            List<string> toDelete = new List<string>();
            MainFileData[] fileData;
            try
            {
                if (action.MoveToFolder)
                {
                    if (String.IsNullOrEmpty(action.MoveToFolderStoreId) && String.IsNullOrEmpty(action.MoveToFolderEntryId) && String.IsNullOrEmpty(action.MoveToFolderName))
                    {
                        throw new Exception(tr._("Kein Zielverzeichnis konfiguriert."));
                    }
                    var fi = GetMoveFolder(action);
                    if (fi == null)
                        throw new Exception(tr._("Zielverzeichnis nicht gefunden. Bitte korrigieren Sie Ihre Konfiguration."));
                }

                if (parentWnd != IntPtr.Zero)
                {
                    win = new System.Windows.Forms.NativeWindow();
                    win.AssignHandle(parentWnd);
                }

                fileData = new MainFileData[attach.Length];
                var act = new System.Action(() =>
                {
                    for (int i = 0; i < attach.Length; i++)
                    {
                        var fd = new MainFileData();
                        fd.SourceId = i.ToString();
                        fd.SourceFile = System.IO.Path.GetTempFileName();
                        fd.FileName = UtilityFunctions.CreateValidFileSystemName(attach[i].FileName);
                        attach[i].SaveAsFile(fd.SourceFile);
                        // A parent that is not a MailItem gives mi null, and GetMailFields then
                        // returns null field data.
                        var mi = attach[i].Parent as MailItem;
                        fd.FieldData = GetMailFields(mi, action, attach[i]);
                        toDelete.Add(fd.SourceFile);
                        fileData[i] = fd;
                        if (action.SaveAttachments)
                        {
                            var attList = new List<FileData>();
                            FileData attData = new FileData();
                            // The parent mail's sub-file id ends in "_mail", while the other
                            // attachments use the index and Index form, e.g. "0_3".
                            attData.SourceId = i.ToString() + "_mail";
                            attData.SourceFile = System.IO.Path.GetTempFileName();
                            attData.FileName = CreateFileName(mi, action.FileName);
                            if (action.SaveAsMsg)
                            {
                                mi.SaveAs(attData.SourceFile);
                                attData.FileName += ".msg";
                            }
                            else
                            {
                                SaveMailAsEml(mi, attData.SourceFile);
                                attData.FileName += ".eml";
                            }
                            toDelete.Add(attData.SourceFile);
                            attList.Add(attData);
                            foreach (Attachment mAtt in mi.Attachments)
                            {
                                // The selected attachment is skipped by Index, because it is
                                // already the main file.
                                if (attach[i].Index == mAtt.Index)
                                    continue;

                                attData = new FileData();
                                attData.SourceId = i.ToString() + "_" + mAtt.Index.ToString();
                                attData.SourceFile = System.IO.Path.GetTempFileName();
                                attData.FileName = UtilityFunctions.CreateValidFileSystemName(mAtt.FileName);
                                mAtt.SaveAsFile(attData.SourceFile);
                                toDelete.Add(attData.SourceFile);
                                attList.Add(attData);
                            }
                            fd.SubFiles = attList.ToArray();

                        }
                    }
                });
                using (var dlg = new MelveVoProgress(tr._("Erzeuge Dateien...")))
                {
                    dlg.RunJob(win, 0, act);
                }
                var ipc = FindOrStartMelveVo(parentWnd);
                if (ipc != null)
                {
                    var req = ipc.CreateRequest<PerformFileActionRequest>();
                    req.ActionLink = action.ActionLink;

                    req.FileData = fileData;

                    PerformFileActionResult res = null;

                    MelnoTec.Common.Logging.WriteInfo("Executing action '" + action.Name + "' on '" + Settings.Groups[groupIndex].Name + "' with link '" + action.ActionLink + "'.");
                    act = new System.Action(() =>
                    {
                        res = ipc.MainService.PerformFileAction(req);
                    });
                    using (var dlg = new MelveVoProgress(tr._("Warte auf MelveVo...")))
                    {
                        dlg.InitBringToFront(ipc);
                        dlg.RunJob(win, 0, act);
                    }

                    if (!ipc.HandleResult(res))
                        return;
                    // The loop stops after the first link that passes the checks, so at most one
                    // parent mail is post-processed per run.
                    foreach (var r in res.FileLinks)
                    {
                        if (int.TryParse(r.SourceId, out int idx))
                        {
                            if (idx >= 0 && idx < attach.Length && !String.IsNullOrEmpty(r.FileLink))
                            {
                                var mi = attach[idx].Parent as MailItem;
                                PerformMailPostProcessing(mi, action, r.FileLink);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                MessageBox.Show(tr._("Fehler beim Durchführen der Aktion: {0}", ex.Message), tr._("Fehler"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                if (win != null)
                {
                    win.ReleaseHandle();
                }
                foreach (var f in toDelete)
                {
                    try
                    {
                        File.Delete(f);
                    }
                    catch
                    {
                    }
                }
            }
        }
        /// <summary>
        /// The folder mails are moved to: by its store and entry id, else by the name the desktop client's
        /// settings give (the first folder of that name, searched from the top folders down); null if none.
        /// </summary>
        private MAPIFolder GetMoveFolder(OutlookActionLinkModel action)
        {
            if (!String.IsNullOrEmpty(action.MoveToFolderStoreId) || !String.IsNullOrEmpty(action.MoveToFolderEntryId))
                return Application.Session.GetFolderFromID(action.MoveToFolderEntryId, action.MoveToFolderStoreId);
            return String.IsNullOrEmpty(action.MoveToFolderName) ? null : FindFolder(Application.Session.Folders, action.MoveToFolderName);
        }

        /// <summary>
        /// Depth-first pre-order search: a folder is tested before its subfolders, and those before
        /// its next sibling, so the first match in that order wins. Names compare
        /// case-insensitively in the current culture, and null means nothing matched.
        /// </summary>
        private static MAPIFolder FindFolder(IEnumerable<MAPIFolder> folders, string name)
        {
            foreach (var folder in folders)
            {
                var found = String.Equals(folder.Name, name, StringComparison.CurrentCultureIgnoreCase) ? folder : FindFolder(folder.Folders, name);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Applies an action's follow-up to one archived mail: it adds missing categories, stores
        /// the link property, saves, then moves. A null mail does nothing.
        /// </summary>
        private void PerformMailPostProcessing(MailItem mi, OutlookActionLinkModel action, string link)
        {
            if (mi == null)
                return;
            bool doSave = false;
            MAPIFolder targetFolder = null;
            if (action.MoveToFolder)
            {
                // The target is resolved before any edit; null leaves the mail where it is.
                targetFolder = GetMoveFolder(action);
            }
            if (action.AssignCategory && !String.IsNullOrEmpty(action.Category))
            {
                // Category is a comma list, e.g. "A,B" on a mail already in "A" adds only B,
                // giving "A,B"; the membership test compares the split strings exactly.
                var setCats = action.Category.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                var existing = new HashSet<string>(mi.Categories.Split(','));

                foreach (var cat in setCats)
                {
                    if (!existing.Contains(cat))
                    {
                        if (!String.IsNullOrEmpty(mi.Categories))
                        {
                            mi.Categories += "," + cat;
                        }
                        else
                        {
                            mi.Categories = cat;
                        }
                        doSave = true;
                    }
                }
            }
            if (!String.IsNullOrEmpty(link))
            {
                using (var prop = mi.UserProperties.Add(SMELinkPropertyName, OlUserPropertyType.olText, false, OlFormatText.olFormatTextText))
                {
                    prop.Value = link;
                }

                doSave = true;
            }
            // Saving happens only when something changed, and a failed save is only logged, so the
            // move still runs.
            if (doSave)
            {
                try
                {
                    mi.Save();
                }
                catch(Exception ex)
                {
                    Logging.WriteException(ex);
                }
            }
            // Moving last means the saved categories and link travel with the item.
            if (targetFolder != null)
            {
                mi.Move(targetFolder);
            }
        }

        /// <summary>
        /// Builds values an action can map into document fields. Sender, recipients, body, times
        /// and attachments each go under a key. For each action FieldData entry with a non-blank
        /// value, exactly "%key%" for a known key copies that value verbatim, and anything else
        /// goes through ReplaceValuesPercent. Returns null when mail is null.
        /// </summary>
        private KeyValueStrStr[] GetMailFields(MailItem mail, OutlookActionLinkModel action, Attachment attachment)
        {
            if (mail == null)
                return null;


            Dictionary<string, string> fields = new Dictionary<string, string>();
            fields["subject"] = mail.Subject;
            // Times use the invariant culture so the text does not depend on the user's locale.
            fields["received"] = mail.ReceivedTime.ToString(System.Globalization.CultureInfo.InvariantCulture);
            fields["sent"] = mail.SentOn.ToString(System.Globalization.CultureInfo.InvariantCulture);
            fields["from"] = String.IsNullOrWhiteSpace(mail.SenderName) ? mail.SenderEmailAddress : mail.SenderName;
            fields["from_mail"] = mail.SenderEmailAddress;
            // from_combi is "Name <address>", or the address alone when the name is blank.
            fields["from_combi"] = String.IsNullOrWhiteSpace(mail.SenderName) ? mail.SenderEmailAddress : mail.SenderName + " <" + mail.SenderEmailAddress + ">";
            var body = mail.Body;
            if (mail.BodyFormat == OlBodyFormat.olFormatHTML)
            {
                // For HTML mails each double CRLF is collapsed in one non-overlapping pass, e.g.
                // three CRLFs in a row become two.
                body = body.Replace("\r\n\r\n", "\r\n");
            }
            fields["body"] = body;
            // Each call sets three keys, so these six give eighteen, e.g. "to_mail_comma" holds
            // the To addresses joined by commas.
            GenFields(fields, mail, "to", "", (int)OlMailRecipientType.olTo, ";");
            GenFields(fields, mail, "cc", "", (int)OlMailRecipientType.olCC, ";");
            GenFields(fields, mail, "to", "_comma", (int)OlMailRecipientType.olTo, ",");
            GenFields(fields, mail, "cc", "_comma", (int)OlMailRecipientType.olCC, ",");
            GenFields(fields, mail, "to", "_newline", (int)OlMailRecipientType.olTo, "\n");
            GenFields(fields, mail, "cc", "_newline", (int)OlMailRecipientType.olCC, "\n");
            // For a whole mail, attachments lists only those IsRealAttachment accepts and
            // has_attachments is "1" or "0"; for one attachment the attachment keys and
            // has_attachments are empty and filename holds its name.
            if (attachment == null)
            {
                var attachments = new List<Attachment>();
                if (mail?.Attachments != null)
                {
                    attachments.AddRange(mail.Attachments.Where(att => IsRealAttachment(att)));
                }
                fields["has_attachments"] = attachments.Count > 0 ? "1" : "0";
                GenFields(fields, attachments, "", ";");
                GenFields(fields, attachments, "_comma", ",");
                GenFields(fields, attachments, "_newline", "\n");
                fields["filename"] = "";
            }
            else
            {
                fields["has_attachments"] = "";
                GenFields(fields, null, "", ";");
                GenFields(fields, null, "_comma", ",");
                GenFields(fields, null, "_newline", "\n");
                fields["filename"] = attachment?.FileName ?? "";
            }

            return action.FieldData.Where(fl => !String.IsNullOrWhiteSpace(fl.Value)).Select(fl =>
            {
                // Example: "%subject%" returns the subject verbatim, untouched by substitution;
                // "Re: %subject%" or an unknown "%x%" goes to ReplaceValuesPercent. The length
                // test keeps "%%" out of this branch.
                if (fl.Value.Length > 2 && fl.Value.StartsWith("%") && fl.Value.EndsWith("%") && fields.ContainsKey(fl.Value.Substring(1, fl.Value.Length - 2)))
                {
                    var nstr = fields[fl.Value.Substring(1, fl.Value.Length - 2)];
                    return new KeyValueStrStr() { Key = fl.Key, Value = nstr };
                }
                else
                {
                    var nstr = ExpressionHelper.ReplaceValuesPercent(fl.Value, fields, true, true);
                    return new KeyValueStrStr() { Key = fl.Key, Value = nstr };
                }
            }).ToArray();
        }

        /// <summary>
        /// Only by-value attachments whose first checked property, when present, has no "@" and
        /// whose second property is not 4 count as real. A property that is missing or cannot be
        /// read counts as absent.
        /// </summary>
        private bool IsRealAttachment(Attachment att)
        {
            if (att == null)
                return false;
            if (att.Type != OlAttachmentType.olByValue)
                return false;
            try
            {
                object val = null;
                try { val = att.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x3712001E"); } catch { }
                if (val != null && val.ToString().Contains("@"))
                {
                    return false;
                }
                val = null;
                try { val = att.PropertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x37140003"); } catch { }
                long v = 0;
                if (val != null)
                    v = Convert.ToInt64(val);
                if (v != 4)
                {
                    return true;
                }
            }
            catch { }
            return false;
        }


        /// <summary>
        /// Joins attachment file names with separator under "attachments" plus postfix; a null list
        /// gives an empty string.
        /// </summary>
        private void GenFields(Dictionary<string, string> dst, IEnumerable<Attachment> attachments, string postfix, string separator)
        {
            if (attachments != null)
                dst["attachments" + postfix] = string.Join(separator, attachments.Select(a => a.FileName));
            else
                dst["attachments" + postfix] = "";
        }
        /// <summary>
        /// Sets three keys for recipients of the given type: names (address when the name is
        /// blank), addresses, and "Name &lt;address&gt;" pairs. E.g. prefix "cc" with postfix
        /// "_comma" sets cc_comma, cc_mail_comma and cc_combi_comma.
        /// </summary>
        private void GenFields(Dictionary<string, string> dst, MailItem mail, string prefix, string postfix, int type, string separator)
        {
            dst[prefix + postfix] = string.Join(separator, mail.Recipients.Where(r => r.Type == type).Select(r => String.IsNullOrWhiteSpace(r.Name) ? r.Address : r.Name));
            dst[prefix + "_mail" + postfix] = string.Join(separator, mail.Recipients.Where(r => r.Type == type).Select(r => r.Address));
            dst[prefix + "_combi" + postfix] = string.Join(separator, mail.Recipients.Where(r => r.Type == type).Select(r => String.IsNullOrWhiteSpace(r.Name) ? r.Address : r.Name + " <" + r.Address + ">"));
        }
    }
}
