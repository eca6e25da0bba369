/*
 * Builds the root tree item for display controls. It lists, sorted by display name, every type in
 * the shared layout assembly that carries LayoutDisplayAttribute. Each type becomes a ControlData
 * entry with its display name, layout type identifier and icon, and is always shown in the tree.
 * The list is built once, in the constructor.
 */
using System;
using System.Linq;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using System.Reflection;
using System.ComponentModel;
using SharedLayout = MelnoTec.SME.SharedTypes.Layout;
using system = System;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class ControlTemplateRootItem : ERPTreeItem
    {
        public ControlTemplateRootItem(MgmtCache ec) : base(ec)
        {
            Templates = GetControlTemplates();
            SetIcon();
        }

        public ControlData[] Templates { get; }

        public override string DisplayName => Common.tr._("Display Controls");

        public override string InternalName => string.Empty;

        public override int Parent => 0;

        public override int ID => 0;

        protected override void SetIcon()
        {
            IconName = "Restore";
        }

        private ControlData[] GetControlTemplates()
        {
            // Scans every type of the assembly that defines LayoutElement and keeps those with
            // LayoutDisplayAttribute, inherited attributes included.
            var controlTypes = Assembly.GetAssembly(typeof(SharedLayout.LayoutElement)).GetTypes().Where(a => a.GetCustomAttributes(typeof(SharedLayout.LayoutDisplayAttribute), true)?.Any() ?? false);
            if(!(controlTypes?.Any() ?? false))
                return Array.Empty<ControlData>();
            var data = new System.Collections.Generic.List<ControlData>();
            foreach(var template in controlTypes)
            {
                var control = new ControlData();
                // The entry is added before its fields are set. That is fine because the list is
                // only read after the loop ends.
                data.Add(control);
                control.TemplateType = template;
                var attr = template.GetCustomAttributes(true);
                control.InternalName = attr?.OfType<DisplayNameAttribute>()?.FirstOrDefault()?.DisplayName ?? string.Empty;
                // Uses the DisplayNameAttribute text if there is one, otherwise the CLR type name.
                // InternalName keeps only the attribute text and may be empty.
                control.DisplayName = !string.IsNullOrWhiteSpace(control.InternalName) ? control.InternalName : template.Name;
                control.TypeIdentifier = attr?.OfType<SharedLayout.LayoutTypeAttribute>()?.FirstOrDefault()?.LayoutType ?? string.Empty;
                // The icon comes from the first LayoutDisplayAttribute, or from DefaultIcon when
                // that attribute has no icon name.
                control.IconName = attr?.OfType<SharedLayout.LayoutDisplayAttribute>()?.FirstOrDefault()?.IconName ?? DefaultIcon;
                control.ShowInTree = true;
            }
            // Sorting ignores case, so "button" and "Button" sort as equal.
            return data.OrderBy(a=>a.DisplayName, StringComparer.OrdinalIgnoreCase).ToArray();
        }
    }
}
