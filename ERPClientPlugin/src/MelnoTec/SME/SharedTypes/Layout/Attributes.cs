using System;

namespace MelnoTec.SME.SharedTypes.Layout
{
    /// <summary>
    /// The name under which a layout element type is written in a layout ("type"), also shown by
    /// the layout editor's template tree.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class LayoutTypeAttribute : Attribute
    {
        public LayoutTypeAttribute(string layoutType)
        {
            LayoutType = layoutType;
        }

        public string LayoutType { get; }
    }

    /// <summary>
    /// Marks a layout element type the layout editor offers at the top level, with its icon.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class LayoutDisplayAttribute : Attribute
    {
        public LayoutDisplayAttribute(string iconName = null)
        {
            IconName = iconName;
        }

        public string IconName { get; }
    }

    /// <summary>
    /// Marks a property the layout editor's template tree lists; DisplayByDefault puts it into the
    /// text the editor inserts for the element.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class LayoutTreeFieldAttribute : Attribute
    {
        public string DisplayName { get; set; }

        public bool DisplayByDefault { get; set; }
    }

    /// <summary>
    /// An element type a layout property can hold, as offered by the layout editor's template tree.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public sealed class LayoutChildAttribute : Attribute
    {
        public LayoutChildAttribute(Type childType)
        {
            ChildType = childType;
        }

        public Type ChildType { get; }

        public string IconName { get; set; }

        public bool ShowInTree { get; set; } = true;
    }
}
