/*
 * Builds a gettext POT template, returned as one string, from the texts of an application's
 * configuration held in the cache. The sources are view columns, actions and pivot views; dialog
 * fields, actions, help texts, titles, script strings and layout captions; interface and table
 * texts; view groups; and navigation menus. Every collector files its texts into a shared
 * dictionary of groups keyed by group id, through GenerateGroup and GenerateEntry. GenerateEntry
 * merges a repeated text within one group into a single entry with several distinct comments.
 * CreatePOTFile runs all collectors first, then writes the header and every group sorted by key,
 * each group's entries sorted by text.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;
using MelnoTec.SME.SharedTypes;
using MelnoTec.SME.SharedTypes.Layout;
using DevExpress.CodeParser;
using DevExpress.CodeParser.JavaScript;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class TranslateHelper
    {
        /// <summary>
        /// The output is sorted at the end, so the collection order below only decides which
        /// comment a shared group keeps and the order of comments inside one entry.
        /// </summary>
        public static string CreatePOTFile(MgmtApplication app, MgmtCache cache)
        {
            // Group ids are the dictionary keys, compared ordinally, so ids that differ only in
            // case become separate groups.
            Dictionary<string, PoGroup> poGroups = new Dictionary<string, PoGroup>();
            //Elemente der Views verarbeiten
            foreach (MgmtView view in cache.GetViews(app.Id))
            {
                // Names the view by its group's display name when there is one, else by the view's
                // own name; this text only goes into per-entry comments, never into group keys.
                string context = "View \"" + (view?.Group?.DisplayName ?? view.Name) + "\"";

                // The three view collectors use the prefixes Views, ViewActions and PivotViews
                // with the same table, interface or view suffix, so views on one table share their
                // groups and identical captions merge.
                CreateEntriesForView(cache, poGroups, view, context);
                CreateEntriesForViewActions(cache, poGroups, view, context);
                CreateEntriesForPivotConfig(cache, poGroups, view, context);
            }

            //Elemente der Dialoge verarbeiten
            foreach (MgmtDialog dialog in cache.GetApplicationDialogs(app.Id))
            {
                // Dialog texts go into groups keyed through GetDialogGroupKey, except help texts
                // and titles, which land in one fixed group each for all dialogs.
                CreateEntriesForDialogFields(cache, poGroups, dialog);
                CreateEntriesForDialogActions(cache, poGroups, dialog);
                CreateEntriesForDialogHelpText(cache, poGroups, dialog);
                CreateEntriesForDialogTitle(cache, poGroups, dialog);
                CreateEntriesForDialogScript(cache, poGroups, dialog);
                CreateEntriesForDialogLayout(cache, poGroups, dialog);
            }

            // One Interfaces group, with no comment, receives every interface's display name; each
            // interface's fields get their own groups inside CreateEntriesForInterface.
            PoGroup pogInterfaces = GenerateGroup(poGroups, "Interfaces", null);

            //Elemente der Schnittstellen verarbeiten
            foreach (MgmtInterface mi in cache.GetApplicationInterfaces(app.Id))
            {
                CreateEntriesForInterface(poGroups, mi, pogInterfaces);
            }

            // Table display names share this single group, while each table's column descriptions
            // get a per-table group.
            PoGroup pogTables = GenerateGroup(poGroups, "Tables", null);

            //Elemente der Tabellen verarbeiten
            foreach (MgmtTable table in cache.GetApplicationTables(app.Id))
            {
                CreateEntriesForTable(pogTables, table);
                CreateEntriesForTableColumn(poGroups, table);
            }

            //Elemente von Groups (Applications) verarbeiten
            PoGroup pogMenu = GenerateGroup(poGroups, "Application", null);
            // The application's display name is the only entry of the Application group, with an
            // empty comment.
            PoEntry poeMenuGroup = new PoEntry();
            poeMenuGroup.MsgId = app.DisplayName;
            GenerateEntry(pogMenu, poeMenuGroup, String.Empty);

            //Elemente der AnwendungsMenüs
            PoGroup pogViewGroups = GenerateGroup(poGroups, "ViewGroups", null);
            // Only the root group's direct children are listed here; CreateEntryForViewGroup
            // recurses, and the null parent name marks these as top-level menus.
            foreach (MgmtViewGroup viewGroup in cache.GetMgmtViewGroupsByParent(app.RootViewGroupId))
            {
                CreateEntryForViewGroup(cache, viewGroup, pogViewGroups, null);
            }

            //Elemente Start-Script
            PoGroup pogScripts = GenerateGroup(poGroups, "AppScripts", null);
            // Start-script strings are collected the same way as dialog scripts, from _("...")
            // calls.
            CreateScriptObjects(app.Script, pogScripts);

            //Elemente der Navigation
            PoGroup pogMenues = GenerateGroup(poGroups, "AppMenues", null);
            // Each navigation menu contributes its name, action name and tile name, then its menu
            // groups and their items, all into the AppMenues group.
            foreach (IERPMenu menu in app.Menu)
            {
                CreateEntriesForMenuItem(menu, pogMenues);
            }

            //POT-Datei zusammenbauen
            StringBuilder potFile = new StringBuilder();
            // The header entry has an empty msgid and an empty msgstr.
            potFile.AppendLine("# ");
            // The header entry with empty msgid and msgstr comes first, before any group.
            potFile.AppendLine("msgid \"\"");
            potFile.AppendLine("msgstr \"\"");
            potFile.AppendLine();
            // Groups are ordered by key and entries by their text with the default string
            // comparer, so the file content does not depend on the order in which the cache
            // returned objects.
            foreach (var potGroup in poGroups.OrderBy(c => c.Key).Select(c => c.Value))
            {
                foreach (var potEntry in potGroup.Entries.OrderBy(c => c.Key).Select(c => c.Value))
                {
                    // The extracted-comment line joins the group comment with the entry's comments
                    // by " | ". For example, the group comment "InterfaceFieldNames for Sales" and
                    // the entry comment "FieldName: Qty." give "#. InterfaceFieldNames for Sales |
                    // FieldName: Qty.".
                    List<string> commentLines = new List<string>();
                    if (!string.IsNullOrEmpty(potGroup.Comment))
                    {
                        commentLines.Add(potGroup.Comment);

                    }
                    // Empty comment strings are not filtered out, so an entry whose only comment
                    // is "" in a group without a comment, such as a table name, still gets a "#."
                    // line with no text after it.
                    commentLines.AddRange(potEntry.Comments);
                    if (commentLines.Any())
                        potFile.AppendLine("#. " + string.Join(" | ", commentLines.ToArray()));
                    // The reference line carries only the group id followed by a slash, with no
                    // file position, so translators can see which group a text came from.
                    potFile.AppendLine("#: " + potGroup.Id + "/");
                    // Texts are escaped, so a quote, backslash or line break in a text stays
                    // inside the msgid.
                    potFile.AppendLine("msgid \"" + EscapePoString(potEntry.MsgId) + "\"");
                    // A template always leaves msgstr empty; translations are filled in by the PO
                    // files derived from it.
                    potFile.AppendLine("msgstr \"\"");
                    potFile.AppendLine();
                }
            }

            return potFile.ToString();
        }

        /// <summary>
        /// Backslashes are doubled before quotes and control characters are escaped; the reverse
        /// order would double the backslashes just inserted. For example, a"b followed by a newline
        /// becomes a\"b\n.
        /// </summary>
        private static string EscapePoString(string text)
        {
            return text.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t");
        }

        /// <summary>
        /// Treats a view as a scheduler view when its extended configuration holds a
        /// SchedulerInformation property that deserializes to a non-null object. A deserialization
        /// failure is logged, and the view then counts as an ordinary view.
        /// </summary>
        private static bool IsSchedulerView(MgmtView view)
        {
            // The configuration is copied into a local, so the ref argument below can only
            // reassign this local and never the view's own property.
            string extendedConfiguration = view.ViewConfig.ExtendedConfiguration;

            string jsonString = Helper.RemovePropertyFromJson("SchedulerInformation", ref extendedConfiguration);

            SchedulerInformation schedulerInformation = null;
            if (!string.IsNullOrEmpty(jsonString))
            {
                try
                {
                    schedulerInformation = Newtonsoft.Json.JsonConvert.DeserializeObject<SchedulerInformation>(jsonString);
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            }

            return schedulerInformation != null;
        }

        /// <summary>
        /// Adds one entry per visible, captioned column of the view to the view's table, interface
        /// or name group. Scheduler views contribute no column texts.
        /// </summary>
        private static void CreateEntriesForView(MgmtCache cache, Dictionary<string, PoGroup> poGroups, MgmtView mv, string context)
        {
            string groupKey, comment;
            groupKey = GetTableGroupKey(cache, "Views", mv, out comment);


            // The check comes before GenerateGroup, so a scheduler view creates no group of its
            // own; its actions and pivot views are still collected by the other calls.
            if (IsSchedulerView(mv))
            {
                return;
            }

            PoGroup pogView = GenerateGroup(poGroups, groupKey, comment);

            //Elemente der Views
            foreach (MgmtViewColumn mvc in mv.Columns)
            {
                // Skips only function columns (field names starting with "#_FUNC_#") whose
                // availability is the literal "false" in any letter case; an ordinary column with
                // that expression still yields an entry.
                if (mvc.AvailableExpression?.ToLower() == "false" && mvc.FieldName.StartsWith("#_FUNC_#"))
                {
                    continue;
                }

                if (String.IsNullOrEmpty(mvc.DisplayName))
                {
                    continue;
                }

                PoEntry poeViewColumn = new PoEntry();
                poeViewColumn.MsgId = mvc.DisplayName;
                // When two columns in the same group share a display name, they end up as one
                // entry carrying both of these comments.
                string viewColumnComment = "Column: " + mvc.FieldName + " of " + context;

                GenerateEntry(pogView, poeViewColumn, viewColumnComment);
            }
        }

        /// <summary>
        /// Collects the names of the pivot views configured on a view into the PivotViews group of
        /// the view's table, interface or name.
        /// </summary>
        private static void CreateEntriesForPivotConfig(MgmtCache cache, Dictionary<string, PoGroup> poGroups, MgmtView mv, string context)
        {
            PivotConfiguration pivotConfig = TypeHelpers.GetPivotConfiguration(mv);
            // The check on Views covers both a null list and an empty one, so no PivotViews group
            // is created without pivot views.
            if (pivotConfig == null || pivotConfig.Views?.Any() != true)
            {
                return;
            }

            string groupKey, comment;
            groupKey = GetTableGroupKey(cache, "PivotViews", mv, out comment);

            PoGroup pogPivotViews = GenerateGroup(poGroups, groupKey, comment);
            //Pivot-Ansichten der Views
            foreach (PivotViewConfiguration pivotView in pivotConfig.Views)
            {
                // Pivot views that are switched off by a literal "false" or that have no name are
                // left out.
                if (pivotView.Available?.ToLower() == "false" || string.IsNullOrEmpty(pivotView.Name))
                {
                    continue;
                }

                PoEntry poePivotView = new PoEntry();
                poePivotView.MsgId = pivotView.Name;
                string pivotViewComment = "Pivot-View of " + context;
                GenerateEntry(pogPivotViews, poePivotView, pivotViewComment);
            }
        }

        /// <summary>
        /// Collects the captions of a view's actions, including a separate context-menu caption
        /// when it has one.
        /// </summary>
        private static void CreateEntriesForViewActions(MgmtCache cache, Dictionary<string, PoGroup> poGroups, MgmtView mv, string context)
        {
            string groupKey, comment;
            groupKey = GetTableGroupKey(cache, "ViewActions", mv, out comment);

            // The group is created even when no action qualifies; a group without entries writes
            // nothing to the output.
            PoGroup pogViewActions = GenerateGroup(poGroups, groupKey, comment);
            //Aktionen der Views
            foreach (var mva in mv.Actions)
            {
                // Actions that navigate to a dialog and actions that are switched off by a literal
                // "false" produce no entries.
                if (mva.ActionType == ERPActionType.NavigateDialog || mva.AvailableExpression?.ToLower() == "false")
                {
                    continue;
                }

                if (!string.IsNullOrEmpty(mva.DisplayName))
                {
                    PoEntry poeViewAction = new PoEntry();
                    poeViewAction.MsgId = mva.DisplayName;
                    string viewActionComment = "Action: " + mva.ActionName + " of " + context;
                    GenerateEntry(pogViewActions, poeViewAction, viewActionComment);
                }
                // The context-menu caption is added only when it differs from the main caption; an
                // equal caption is already covered by the entry above. The " (Context)" suffix
                // tells the two comments apart.
                if (!string.IsNullOrEmpty(mva.ContextMenuDisplayName) && mva.ContextMenuDisplayName != mva.DisplayName)
                {
                    PoEntry poeViewAction = new PoEntry();
                    poeViewAction.MsgId = mva.ContextMenuDisplayName;
                    string viewActionComment = "Action: " + mva.ActionName + " of " + context + " (Context)";
                    GenerateEntry(pogViewActions, poeViewAction, viewActionComment);
                }
            }
        }

        private static bool ShouldProcessActionType(ERPActionType actionType)
        {
            switch (actionType)
            {
                case ERPActionType.NavigateView:
                case ERPActionType.NavigateOutlook:
                case ERPActionType.ExportExcel:
                case ERPActionType.ExportPDF:
                case ERPActionType.ProcessReports:
                case ERPActionType.ExportWord:
                case ERPActionType.ExportCSV:
                case ERPActionType.ExportLock:
                case ERPActionType.ImportExcel:
                case ERPActionType.NavigateDialog:
                case ERPActionType.CreateFileMergeJob:
                case ERPActionType.ExportXLSX:
                case ERPActionType.ShowChart:
                case ERPActionType.Export:
                case ERPActionType.OpenHelp:
                    return false;
            }

            return true;
        }
        /// <summary>
        /// Adds the captions of a dialog's visible fields, and for fields that embed a view, that
        /// view's columns and actions.
        /// </summary>
        private static void CreateEntriesForDialogFields(MgmtCache cache, Dictionary<string, PoGroup> poGroups, MgmtDialog md)
        {
            string groupKey, comment;
            groupKey = GetDialogGroupKey(cache, "DialogFields", md, out comment);

            PoGroup pogView = GenerateGroup(poGroups, groupKey, comment);

            //Elemente der Dialoge
            foreach (MgmtDialogField mdf in md.Fields)
            {
                // IsVisibleExpr may be null, like the other expressions.
                if (mdf.IsVisibleExpr?.ToLower() == "false")
                {
                    continue;
                }
                // A field without a caption adds no text itself, but its embedded view is still
                // processed below.
                if (!String.IsNullOrEmpty(mdf.DisplayName))
                {
                    PoEntry poeDialogField = new PoEntry();
                    poeDialogField.MsgId = mdf.DisplayName;
                    string viewColumnComment = "Column: " + mdf.Name + " of Dialog \"" + md.Name + ".";
                    GenerateEntry(pogView, poeDialogField, viewColumnComment);
                }

                // The embedded view's columns and actions go into the same table-, interface- or
                // name-keyed groups as standalone views, so identical captions merge across both.
                // Its pivot views are not collected here.
                if (mdf.View != null)
                {
                    //Views von Dialogfeldern
                    string moreContext = "View of Dialog-Field \"" + mdf.DisplayName + "\" in Dialog \"" + md.Name + ".";
                    CreateEntriesForView(cache, poGroups, mdf.View, moreContext);
                    CreateEntriesForViewActions(cache, poGroups, mdf.View, moreContext);
                }
            }
        }

        /// <summary>
        /// Adds the captions of a dialog's actions to the DialogActions group of its table,
        /// interface or internal name.
        /// </summary>
        private static void CreateEntriesForDialogActions(MgmtCache cache, Dictionary<string, PoGroup> poGroups, MgmtDialog md)
        {
            string groupKey, comment;
            groupKey = GetDialogGroupKey(cache, "DialogActions", md, out comment);

            PoGroup pogDialogActions = GenerateGroup(poGroups, groupKey, comment);
            //Aktionen der Dialoge
            foreach (MgmtDialogAction mda in md.Actions)
            {
                // Actions switched off by a literal "false" and actions without a caption are
                // skipped together.
                if (mda.AvailableExpression?.ToLower() == "false" || String.IsNullOrEmpty(mda.DisplayName))
                {
                    continue;
                }

                PoEntry poeDialogAction = new PoEntry();
                poeDialogAction.MsgId = mda.DisplayName;
                string dialogActionComment = "Action: " + mda.Name + " of Dialog \"" + md.Name + ".";
                GenerateEntry(pogDialogActions, poeDialogAction, dialogActionComment);
            }
        }

        /// <summary>
        /// Adds the dialog's help text, if it has one, as a single entry.
        /// </summary>
        private static void CreateEntriesForDialogHelpText(MgmtCache cache, Dictionary<string, PoGroup> poGroups, MgmtDialog md)
        {
            if (String.IsNullOrEmpty(md.HelpText))
            {
                return;
            }

            string groupKey, comment;
            groupKey = GetDialogGroupKey(cache, "HelpTexts", md, out comment);
            string key = "HelpTexts";

            // All dialogs' help texts share the fixed group "HelpTexts". GenerateGroup keeps the
            // comment given when the group was first created, so later dialogs are told apart only
            // by their entry comments.
            PoGroup pogView = GenerateGroup(poGroups, key, comment);

            PoEntry poeDialogHelpText = new PoEntry();
            poeDialogHelpText.MsgId = md.HelpText;
            GenerateEntry(pogView, poeDialogHelpText, "HelpText of Dialog " + md.Name);
        }

        /// <summary>
        /// Adds the dialog's title, if it has one, to the single "Titles" group shared by all
        /// dialogs; the entry comment names the dialog.
        /// </summary>
        private static void CreateEntriesForDialogTitle(MgmtCache cache, Dictionary<string, PoGroup> poGroups, MgmtDialog md)
        {
            if (String.IsNullOrEmpty(md.Title))
            {
                return;
            }

            string groupKey, comment;
            groupKey = GetDialogGroupKey(cache, "Titles", md, out comment);
            string key = "Titles";

            PoGroup pogView = GenerateGroup(poGroups, key, comment);

            PoEntry poeDialogHelpText = new PoEntry();
            poeDialogHelpText.MsgId = md.Title;
            GenerateEntry(pogView, poeDialogHelpText, "Title of Dialog " + md.Name);
        }

        /// <summary>
        /// Adds a table's display name to the shared Tables group with an empty comment, so the
        /// same display name on two tables becomes one entry.
        /// </summary>
        private static void CreateEntriesForTable(PoGroup groupTables, MgmtTable mt)
        {
            PoEntry POEntry = new PoEntry();
            POEntry.MsgId = mt.DisplayName;

            string comment = string.Empty;
            GenerateEntry(groupTables, POEntry, comment);
        }

        private static void CreateEntriesForDialogScript(MgmtCache cache, Dictionary<string, PoGroup> poGroups, MgmtDialog dialog)
        {
            string groupKey, comment;
            groupKey = GetDialogGroupKey(cache, "DialogScripts", dialog, out comment);

            PoGroup groupDialogScripts = GenerateGroup(poGroups, groupKey, comment);

            CreateScriptObjects(dialog.Script, groupDialogScripts);
        }

        /// <summary>
        /// Parses the dialog's layout and collects the captions of its top-level fields, then walks
        /// its content tree. Any exception from parsing or from the walk is logged, and entries
        /// added before it stay in place.
        /// </summary>
        private static void CreateEntriesForDialogLayout(MgmtCache cache, Dictionary<string, PoGroup> poGroups, MgmtDialog dialog)
        {
            string groupKey, comment;
            groupKey = GetDialogGroupKey(cache, "DialogScripts", dialog, out comment);

            PoGroup groupDialogScripts = GenerateGroup(poGroups, groupKey, comment);
            try
            {
                // A layout that parses to null adds nothing and is not treated as an error.
                DialogLayout layout = LayoutParsing.GetDialogFromString(dialog.LayoutConfig);
                if (layout != null)
                {
                    foreach (DialogField dialogField in layout.DialogFields)
                    {
                        if (!String.IsNullOrEmpty(dialogField.DisplayName))
                        {
                            PoEntry poeDialogLayoutField = new PoEntry();
                            poeDialogLayoutField.MsgId = dialogField.DisplayName;
                            string dialogLayoutFieldComment = "Layout-Field: " + dialogField.FieldName + " of Dialog \"" + dialog.Name + ".";
                            GenerateEntry(groupDialogScripts, poeDialogLayoutField, dialogLayoutFieldComment);
                        }
                    }
                    // The overload below walks the nested content, starting from the layout's root
                    // element.
                    CreateEntriesForDialogLayout(groupDialogScripts, layout.Content, dialog);
                }
            }
            catch (Exception ex)
            {
                // Logging the exception keeps one broken layout from stopping the export of the
                // remaining dialogs.
                Logging.WriteException(ex);
            }

        }

        /// <summary>
        /// Recursively walks the layout elements. Tables descend into every cell, and tab controls
        /// add each tab's header and then descend into that tab. Buttons and labels contribute
        /// their text as leaves, and any other element type contributes nothing.
        /// </summary>
        private static void CreateEntriesForDialogLayout(PoGroup groupDialogScripts, LayoutElement content, MgmtDialog dialog)
        {
            if (content is LayoutTable)
            {
                foreach (LayoutTableCell cell in ((LayoutTable)content).Content)
                {
                    CreateEntriesForDialogLayout(groupDialogScripts, cell.Content, dialog);
                }
            }
            else if (content is LayoutTabControl)
            {
                foreach (LayoutTab tab in ((LayoutTabControl)content).Tabs)
                {
                    // A tab without a header adds no entry, but its content is still walked below.
                    if (!String.IsNullOrEmpty(tab.Header))
                    {
                        PoEntry poeDialogLayoutField = new PoEntry();
                        poeDialogLayoutField.MsgId = tab.Header;
                        string dialogLayoutFieldComment = "Layout-Field: " + tab.Name + " of TabControl \"" + ((LayoutTabControl)content).LayoutElementName + "\" in Dialog \"" + dialog.Name + ".";
                        GenerateEntry(groupDialogScripts, poeDialogLayoutField, dialogLayoutFieldComment);
                    }
                    CreateEntriesForDialogLayout(groupDialogScripts, tab.Content, dialog);
                }
            }
            else if (content is LayoutButton)
            {
                if (!String.IsNullOrEmpty((content as LayoutButton).Text))
                {
                    PoEntry poeDialogLayoutField = new PoEntry();
                    poeDialogLayoutField.MsgId = (content as LayoutButton).Text;
                    string dialogLayoutFieldComment = "Layout-Field: " + (content as LayoutButton).LayoutElementName + " of Dialog \"" + dialog.Name + ".";
                    GenerateEntry(groupDialogScripts, poeDialogLayoutField, dialogLayoutFieldComment);
                }
            }
            else if (content is LayoutLabel)
            {
                if (!String.IsNullOrEmpty((content as LayoutLabel).Text))
                {
                    PoEntry poeDialogLayoutField = new PoEntry();
                    poeDialogLayoutField.MsgId = (content as LayoutLabel).Text;
                    string dialogLayoutFieldComment = "Layout-Field: " + (content as LayoutLabel).FieldName + " of Dialog \"" + dialog.Name + ".";
                    GenerateEntry(groupDialogScripts, poeDialogLayoutField, dialogLayoutFieldComment);
                }
            }
        }

        /// <summary>
        /// Collects non-empty column descriptions into a per-table group keyed by the table name,
        /// with the table's display name in the group comment.
        /// </summary>
        private static void CreateEntriesForTableColumn(Dictionary<string, PoGroup> poGroups, MgmtTable mt)
        {
            string key = "Table_Columns_" + mt.TableName;
            string groupComment = "Columns of Table " + mt.DisplayName;
            PoGroup pogTable = GenerateGroup(poGroups, key, groupComment);

            foreach (MgmtTableColumn mtc in mt.TableColumns)
            {
                if (string.IsNullOrEmpty(mtc.Description))
                {
                    continue;
                }

                PoEntry poeTableColumn = new PoEntry();
                poeTableColumn.MsgId = mtc.Description;
                string viewColumnComment = "Description of Table-Column: " + mtc.ColumnName + ".";

                GenerateEntry(pogTable, poeTableColumn, viewColumnComment);
            }
        }

        /// <summary>
        /// Adds the interface's display name to the shared Interfaces group. Each field's display
        /// name and description then go into two groups of their own for this interface.
        /// </summary>
        private static void CreateEntriesForInterface(Dictionary<string, PoGroup> poGroups, MgmtInterface mi, PoGroup groupInterfaces)
        {
            PoEntry POEntry = new PoEntry();
            POEntry.MsgId = mi.DisplayName;

            string comment = string.Empty;
            GenerateEntry(groupInterfaces, POEntry, comment);

            // Both keys include the interface's name, so interfaces with different names never
            // share field groups, even when their display names are equal.
            string keyInterfaceFields = "InterfaceFields_" + mi.Name;
            string keyInterfaceFieldsDescription = "InterfaceFieldsDescription_" + mi.Name;

            PoGroup pogInterfaceFields = GenerateGroup(poGroups, keyInterfaceFields, "InterfaceFieldNames for " + mi.DisplayName);
            PoGroup pogInterfaceFieldsDescription = GenerateGroup(poGroups, keyInterfaceFieldsDescription, "InterfaceFieldDescriptions for " + mi.DisplayName);

            //Schnittstellenfelder
            foreach (MgmtInterfaceField field in mi.Fields)
            {
                if (!String.IsNullOrEmpty(field.DisplayName))
                {
                    PoEntry poeDialogAction = new PoEntry();
                    poeDialogAction.MsgId = field.DisplayName;
                    string comment1 = "FieldName: " + field.FieldName + ".";
                    GenerateEntry(pogInterfaceFields, poeDialogAction, comment1);
                }
                if (!String.IsNullOrEmpty(field.Description))
                {
                    PoEntry poeDialogAction = new PoEntry();
                    poeDialogAction.MsgId = field.Description;
                    string comment2 = "Descriptions of Interface-Field: " + field.FieldName + ".";
                    GenerateEntry(pogInterfaceFieldsDescription, poeDialogAction, comment2);
                }

            }
        }

        /// <summary>
        /// Parses the script with the DevExpress JavaScript parser and scans the statements of each
        /// function found among the top-level nodes. Top-level code that is not a function is not
        /// scanned.
        /// </summary>
        private static void CreateScriptObjects(string script, PoGroup groupScripts)
        {
            if (string.IsNullOrEmpty(script))
            {
                return;
            }

            JavaScriptParser parser = new JavaScriptParser();
            SourceStringReader reader = new SourceStringReader(script);
            // Only the siblings of the parse result's first child are visited; deeper nesting is
            // reached through each method's statements.
            LanguageElement node = parser.Parse(reader).FirstChild;
            while (node != null)
            {
                if (node is Method)
                {
                    foreach (IElement element in ((Method)node).AllStatements.OfType<IElement>())
                    {
                        ParseScriptNode(element, groupScripts);
                    }
                }
                node = node.NextSibling;
            }
        }

        /// <summary>
        /// Recursively looks for calls of the form _("text") and adds each literal as an entry
        /// whose comment is "line" followed by the call's start line. For example, _("Save") yields
        /// "Save", while obj._("Save") has a qualifier and _(name) has no string literal, so both
        /// are skipped.
        /// </summary>
        private static void ParseScriptNode(IElement element, PoGroup groupScripts)
        {
            if (element is DevExpress.CodeParser.MethodReferenceExpression && element.Name == "_" && ((DevExpress.CodeParser.MethodReferenceExpression)element).Qualifier == null)
            {
                IMethodCallStatement parent = ((DevExpress.CodeParser.MethodReferenceExpression)element).Parent as IMethodCallStatement;
                // The first argument must be a string literal; calls with no arguments or with a
                // computed first argument add nothing.
                if (parent != null && parent.Arguments.Count > 0 && parent.Arguments[0] is PrimitiveExpression && ((PrimitiveExpression)parent.Arguments[0]).PrimitiveType == PrimitiveType.String)
                {
                    string translateString = ((PrimitiveExpression)parent.Arguments[0]).PrimitiveValue as string;
                    if (translateString != null)
                    {
                        PoEntry poeScript = new PoEntry();
                        poeScript.MsgId = translateString;
                        GenerateEntry(groupScripts, poeScript, "line " + ((DevExpress.CodeParser.MethodReferenceExpression)element).StartLine.ToString());
                        Logging.WriteInfo(translateString);
                    }
                }
            }
            // Children are searched whether or not this node matched, so calls nested inside
            // arguments or blocks are found too.
            foreach (var subElement in element.Children.OfType<IElement>())
            {
                ParseScriptNode(subElement, groupScripts);
            }
        }

        /// <summary>
        /// Adds a view group's display name with a comment that records whether it has a view, its
        /// menu path and any assigned table, then recurses into its children with the extended
        /// path.
        /// </summary>
        private static void CreateEntryForViewGroup(MgmtCache cache, MgmtViewGroup vg, PoGroup viewGroups, string parentGroupName)
        {
            PoEntry poeViewGroup = new PoEntry();
            poeViewGroup.MsgId = vg.DisplayName;

            // Example: a child "Orders" of the root menu "Sales", with a view and table ORD, gets
            // the comment "HasView, childMenu of Sales, Table ORD assigned", and its own children
            // see the path "Sales > Orders".
            string comment = vg.HasView ? "HasView" : "NoView";
            string groupName;
            if (String.IsNullOrEmpty(parentGroupName))
            {
                comment += ", Root-Menu";
                groupName = vg.DisplayName;
            }
            else
            {
                comment = comment + ", childMenu of " + parentGroupName;
                groupName = parentGroupName + " > " + vg.DisplayName;
            }
            if (!String.IsNullOrEmpty(vg.TableName))
            {
                comment = comment + ", Table " + vg.TableName + " assigned";
            }

            // A group switched off by a literal "false" adds no entry, but its children are still
            // visited below and keep its name in their path.
            if (vg.AvailableExpression?.ToLower() != "false")
            {
                GenerateEntry(viewGroups, poeViewGroup, comment);
            }

            var groups = cache.GetMgmtViewGroupsByParent(vg.Id);

            foreach (MgmtViewGroup mvg in groups)
            {
                CreateEntryForViewGroup(cache, mvg, viewGroups, groupName);
            }
        }

        /// <summary>
        /// Adds a menu's name, action name and tile name with the same comment. Because of that,
        /// two of them with equal text merge into one entry with a single comment.
        /// </summary>
        private static void CreateEntriesForMenuItem(IERPMenu menu, PoGroup pogMenu)
        {
            // The comment is "View " when the menu names a view and "Dialog " otherwise, trailing
            // space included.
            string comment = !(String.IsNullOrEmpty(menu.ViewName)) ? "View " : "Dialog ";

            PoEntry poeMenu = new PoEntry();
            poeMenu.MsgId = menu.Name;
            GenerateEntry(pogMenu, poeMenu, comment);

            poeMenu = new PoEntry();
            poeMenu.MsgId = menu.ActionName;
            GenerateEntry(pogMenu, poeMenu, comment);

            poeMenu = new PoEntry();
            poeMenu.MsgId = menu.TileName;
            GenerateEntry(pogMenu, poeMenu, comment);

            // Menus without groups, whether the list is null or empty, stop after their three
            // texts.
            if (menu.Groups != null && menu.Groups.Any())
            {
                foreach (IMenuGroup group in menu.Groups)
                {
                    CreateEntryForMenuGroup(group, pogMenu, menu.Name);
                }
            }
        }

        /// <summary>
        /// Adds a menu group's name with the owning menu's name in the comment, then its items with
        /// the group's name.
        /// </summary>
        private static void CreateEntryForMenuGroup(IMenuGroup group, PoGroup pogMenu, string menuName)
        {
            PoEntry poeMenu = new PoEntry();
            poeMenu.MsgId = group.Name;

            string comment = "MenuGroup of " + menuName + ".";
            GenerateEntry(pogMenu, poeMenu, comment);

            if (group.Items != null && group.Items.Any())
            {
                foreach (IMenuItem item in group.Items)
                {
                    CreateEntryForMenuItem(item, pogMenu, group.Name);
                }
            }
        }

        /// <summary>
        /// Leaf of the menu walk: one entry for the item's name, with the group's name in the
        /// comment.
        /// </summary>
        private static void CreateEntryForMenuItem(IMenuItem item, PoGroup pogMenu, string menuGroupName)
        {
            PoEntry poeMenu = new PoEntry();
            poeMenu.MsgId = item.Name;

            string comment = "MenuItem of " + menuGroupName + ".";
            GenerateEntry(pogMenu, poeMenu, comment);
        }

        #region GeneratorHelper
        /// <summary>
        /// Builds a group key from the prefix and the view's table, else its interface, else its
        /// own name, and returns through comment the text used as the group comment.
        /// </summary>
        private static string GetTableGroupKey(MgmtCache cache, string keyPart1, MgmtView mv, out string comment)
        {
            comment = null;
            string groupKey;

            if (mv.TableId.HasValue)
            {
                // When the table id is not found in the cache, the key falls back to the numeric
                // id and the comment stays null. For example, prefix "Views" with table id 42 and
                // table name ORDERS gives "Views_Table_ORDERS", or "Views_Table_42" when the table
                // is missing.
                MgmtTable table = cache.GetTables(new[] { mv.TableId.Value })?.FirstOrDefault();
                groupKey = keyPart1 + "_Table_" + (table?.TableName ?? mv.TableId.Value.ToString());
                if (table != null)
                {
                    comment = "Table \"" + table.DisplayName;
                }
            }
            else if (mv.InterfaceId.HasValue)
            {
                MgmtInterface mi = cache.GetInterfaces(new[] { mv.InterfaceId.Value })?.FirstOrDefault();
                groupKey = keyPart1 + "_Interface_" + (mi?.Name ?? mv.InterfaceId.Value.ToString());
                if (mi != null)
                {
                    comment = "Interface " + mi.DisplayName;
                }
            }
            else
            {
                // Views without a table or interface are grouped by their own name, so each such
                // view has separate groups.
                groupKey = keyPart1 + "_" + mv.Name;
                comment = "View \"" + mv.Name;
            }
            return groupKey;
        }

        /// <summary>
        /// Dialog counterpart of GetTableGroupKey, using the dialog's table, else its interface,
        /// else its internal name. The comment names the table, the interface or the dialog.
        /// </summary>
        private static string GetDialogGroupKey(MgmtCache cache, string keyPart1, MgmtDialog md, out string comment)
        {
            comment = null;
            string groupKey;

            if (md.Table != null)
            {
                comment = "Table \"" + md.Table.DisplayName;
                groupKey = keyPart1 + "_Table_" + md.Table.TableName;
            }
            else if (md.Interface != null)
            {
                comment = "Interface " + md.Interface.DisplayName;
                groupKey = keyPart1 + "_Interface_" + md.Interface.Name;
            }
            else
            {
                comment = "Dialog " + md.Name;
                // The key uses the dialog's internal name, while the comment shows its regular
                // name.
                groupKey = keyPart1 + "_" + md.InternalName;
            }

            return groupKey;
        }

        /// <summary>
        /// Returns the group for a key, creating it on first use; the comment passed on later calls
        /// is ignored, so the first caller's comment is kept.
        /// </summary>
        private static PoGroup GenerateGroup(Dictionary<string, PoGroup> dicPOGroups, string groupKey, string comment)
        {
            PoGroup poGroup;
            if (dicPOGroups.ContainsKey(groupKey))
            {
                poGroup = dicPOGroups[groupKey];
            }
            else
            {
                poGroup = new PoGroup();
                poGroup.Id = groupKey;
                poGroup.Comment = comment;
                dicPOGroups[groupKey] = poGroup;
            }
            return poGroup;
        }

        /// <summary>
        /// Adds a text to a group. An equal text already in the group, compared ordinally and
        /// case-sensitively, receives the new comment instead, and the passed entry object is
        /// discarded.
        /// </summary>
        private static void GenerateEntry(PoGroup group, PoEntry entry, string comment)
        {
            // Example: "Name" from column A and then from column B in the same group gives one
            // entry whose comments are the two column comments, each kept once.
            if (group.Entries.ContainsKey(entry.MsgId))
            {
                var tempEntry = group.Entries[entry.MsgId];
                if (!tempEntry.Comments.Contains(comment))
                {
                    tempEntry.Comments.Add(comment);
                }
            }
            else
            {
                // The first occurrence of a text becomes the stored entry and its comment is the
                // entry's first, so later duplicates add their comments after it.
                group.Entries[entry.MsgId] = entry;
                entry.Comments.Add(comment);
            }
        }
        #endregion
    }
}
