/*
 * Builds a tree item for a single layout control template. From the template's CLR type,
 * reflection collects every property marked with LayoutTreeFieldAttribute into
 * ControlPropertyData, including any child control types named by LayoutChildAttribute. Each
 * property gets a tab-separated internal name. The template's own internal name is then assembled
 * from its type identifier and the internal names of its default properties. The property list is
 * calculated once in the constructor and never changes afterwards.
 */
using System;
using System.Reflection;
using System.Linq;
using MelnoTec.SME.SharedTypes.Layout;
using System.Text;
using System.ComponentModel;
using System.Collections.Generic;
using system = System;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class ControlTemplateItem : ERPTreeItem
    {
        private const string ComplexPropertyIcon = "MelnoTec.DMS.ClientPlugin.ERP.Resources.ComplexProperty16.png";
        private const string LayoutPropertyIcon = "MelnoTec.DMS.ClientPlugin.ERP.Resources.LayoutProperty16.png";

        private ControlData m_template;

        /// <summary>
        /// Order matters here: InternalName is built from ControlProperties, so the properties have
        /// to be collected first. A null template yields no properties and an empty identifier.
        /// </summary>
        public ControlTemplateItem(ControlData template, MgmtCache ec) : base(ec)
        {
            m_template = template;
            ControlProperties = GetTemplateProperties(template?.TemplateType);
            InternalName = GetTemplateString(m_template?.TypeIdentifier, ControlProperties);
            SetIcon();
        }

        public ControlPropertyData[] ControlProperties { get; }

        /// <summary>
        /// A template without data counts as hidden.
        /// </summary>
        public bool ShowInTree => m_template?.ShowInTree ?? false;

        public override string DisplayName => string.IsNullOrWhiteSpace(m_template?.DisplayName) ? UndefinedName : m_template.DisplayName;

        public override string InternalName { get; }

        public override int Parent => 0;

        public override int ID => 0;

        /// <summary>
        /// Falls back to DefaultIcon when the template has no icon name or only whitespace.
        /// </summary>
        protected override void SetIcon()
        {
            if(!string.IsNullOrWhiteSpace(m_template?.IconName))
            {
                IconName = m_template.IconName;
                return;
            }
            IconName = DefaultIcon;
        }

        /// <summary>
        /// Only public instance properties with LayoutTreeFieldAttribute become entries. For a null
        /// type, or a type without public properties, the result is an empty array.
        /// </summary>
        private ControlPropertyData[] GetTemplateProperties(Type type)
        {
            var properties = type?.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
            if(!(properties?.Any() ?? false))
                return Array.Empty<ControlPropertyData>();
            var propertyList = new System.Text.StringBuilder();
            var props = new List<ControlPropertyData>();
            foreach(var info in properties)
            {
                var customAttributes = info.GetCustomAttributes(true);
                // Passing true to GetCustomAttributes includes inherited attributes. Only the
                // first LayoutTreeFieldAttribute is used.
                var propAttr = customAttributes.OfType<LayoutTreeFieldAttribute>()?.FirstOrDefault();
                if(propAttr != null)
                {
                    var data = new ControlPropertyData();
                    data.DisplayName = string.IsNullOrWhiteSpace(propAttr.DisplayName) ? info.Name : propAttr.DisplayName;
                    // Anything other than a primitive, an enum or a string counts as complex, so
                    // decimal, DateTime and nullable types are all complex.
                    data.IsComplexProperty = !info.PropertyType.IsPrimitive && !info.PropertyType.IsEnum && info.PropertyType != typeof(string);
                    data.IsDefaultProperty = propAttr.DisplayByDefault;
                    var childAttrs = customAttributes.OfType<LayoutChildAttribute>();
                    // SubControls stays null when the property has no LayoutChildAttribute, and
                    // child entries with a null ChildType are skipped.
                    if(childAttrs != null && childAttrs.Any())
                    {
                        var controls = new List<ControlData>();
                        foreach(var ctype in childAttrs)
                        {
                            var childType = ctype.ChildType;
                            if(childType != null)
                            {
                                var control = new ControlData();
                                var attr = childType.GetCustomAttributes(true);
                                control.InternalName = attr?.OfType<DisplayNameAttribute>()?.FirstOrDefault()?.DisplayName ?? string.Empty;
                                // Uses the DisplayNameAttribute text if there is one, otherwise
                                // the CLR type name. The same text is kept as InternalName, which
                                // may be empty.
                                control.DisplayName = !string.IsNullOrWhiteSpace(control.InternalName) ? control.InternalName : childType.Name;
                                control.TypeIdentifier = attr?.OfType<LayoutTypeAttribute>()?.FirstOrDefault()?.LayoutType ?? string.Empty;
                                control.IconName = ctype.IconName ?? DefaultIcon;
                                control.TemplateType = childType;
                                control.ShowInTree = ctype.ShowInTree;
                                controls.Add(control);
                            }
                        }
                        data.SubControls = controls.ToArray();
                    }
                    // The StringBuilder is reused for every property, so it must be cleared first.
                    // Example: an int property shown as "Width" gives "Width\t*", and a complex
                    // property "Content" gives "Content\tTemplate*".
                    propertyList.Clear();
                    propertyList.Append(data.DisplayName);
                    propertyList.Append( "\t" );
                    if (data.IsComplexProperty)
                    {
                        propertyList.Append("Template");
                    }
                    propertyList.Append("*");
                    data.InternalName = propertyList.ToString();
                    data.IconName = data.IsComplexProperty ? ComplexPropertyIcon : LayoutPropertyIcon;
                    props.Add(data);
                }
            }
            // Simple properties come before complex ones (false sorts before true). Within each
            // group the properties are ordered by display name, ignoring case.
            return props.OrderBy(a=>a.IsComplexProperty).ThenBy(a=>a.DisplayName, StringComparer.OrdinalIgnoreCase).ToArray();
        }

        /// <summary>
        /// Puts the type identifier first when it is not empty, then every line of each default
        /// property's internal name, with lines split on newlines, in the sorted order of props.
        /// </summary>
        private string GetTemplateString(string name, ControlPropertyData[] props)
        {
            var builder = new System.Text.StringBuilder();
            builder.Append("");
            if(!string.IsNullOrEmpty(name))
            {
                builder.Append("");
                builder.Append("");
                builder.Append(name);
                builder.Append("");
                builder.Append("");
            }
            foreach(var prop in (props?.Where(a=>a.IsDefaultProperty)) ?? Array.Empty<ControlPropertyData>())
            {
                foreach(var str in prop.InternalName.Split('\n'))
                {
                    builder.Append("");
                    builder.Append(str);
                    builder.Append("");
                }
            }
            builder.Append("");
            return builder.ToString();
        }
    }
}
