/*
 * Root node of the controls section for one dialog. It parses the dialog's layout configuration
 * and turns each field defined only in the layout into an additional script entry. It then
 * computes a display order for the dialog's own fields plus those entries. If parsing throws, the
 * error is logged and Layout stays null. That leaves no additional fields and an empty order, so a
 * bad layout degrades the tree instead of failing construction.
 */
using MelnoTec.DMS.ClientPlugin.ERP.Scripting;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.SharedTypes.Layout;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class DialogControlRootItem : ERPTreeItem
    {
        public DialogControlRootItem(MgmtDialog dialog, MgmtCache elementCache, bool includeDialogFields = true, bool showScript = true) : base(elementCache)
        {
            Dialog = dialog;
            try
            {
                // A null or unparsable LayoutConfig must not abort construction, which is why the
                // parse is wrapped and only logged.
                Layout = LayoutParsing.GetDialogFromString(Dialog?.LayoutConfig);
            }
            catch (Exception ex)
            {
                MelnoTec.Common.Logging.WriteError("Failed to parse layout from dialog!", ex);
            }
            // GetAdditionalFields reads Layout, so this has to run after the parse above.
            AdditionalFields = includeDialogFields ? GetAdditionalFields() : Array.Empty<ScriptClassData>();

            if (includeDialogFields)
            {
                // When includeDialogFields is true, dialog and its Fields must be non-null,
                // because they are dereferenced here without checks. Dialog field names come
                // first, then layout field names, before sorting.
                var fields = dialog.Fields.Select(a => a.Name).Concat(AdditionalFields.Select(a => a.InternalName));
                FieldOrder = GetFieldOrder(fields, Layout);
            }
            else
            {
                FieldOrder = Array.Empty<string>();
            }
            ShowScriptElements = showScript;
            // The node starts expanded only when script elements are hidden, that is, in plain
            // field-list mode.
            IsExpanded = !showScript;
            SetIcon();
        }

        public MgmtDialog Dialog { get; }

        public DialogLayout Layout { get; }

        public bool ShowScriptElements { get; }  

        public ScriptClassData[] AdditionalFields { get; }

        public string[] FieldOrder { get; }

        public override string DisplayName => Common.tr._("Script.getControl.controls_description", Array.Empty<object>());

        /// <summary>
        /// "controls" is the name used in scripts. Outside script mode the node has no internal
        /// name.
        /// </summary>
        public override string InternalName => ShowScriptElements ? "controls": string.Empty;

        public override int Parent => 0;

        public override int ID => 0;

        protected override void SetIcon()
        {
            IconName = "MelnoTec_Box_InBearb1024nr";
        }

        private ScriptClassData[] GetAdditionalFields()
        {
            var fields = Layout?.DialogFields;

            if(fields != null && fields.Any())
            {
                // Each layout field becomes a plain control wrapper entry keyed by its FieldName
                // and shown with the blue field icon.
                return fields.Select(a => new ScriptClassData() { DisplayName = a.DisplayName, InternalName = a.FieldName, ScriptType = typeof(JSFieldControlWrapper), IconName = "Feld_blau" }).ToArray();
            }
            return Array.Empty<ScriptClassData>();
        }

        private string[] GetFieldOrder(IEnumerable<string> fields, DialogLayout layout)
        {
            // An empty order is returned when there are no names or no parsed layout; otherwise
            // layout management sorts the names.
            if(fields!=null && fields.Any() && layout != null)
            {
                return EntityEdit.DialogLayoutManagement.GetSortedFields(layout, fields).ToArray();
            }
            return Array.Empty<string>();
        }
    }
}
