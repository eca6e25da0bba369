using System.ComponentModel;
using MelnoTec.Common;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Element in Treeview
    /// </summary>
    abstract class ERPTreeItem : IExpandableTreeItem, INotifyPropertyChanged
    {
        public readonly string DefaultIcon = "MelnoTec.DMS.ClientPlugin.ERP.Resources.Bars16.png";
        /// <summary>
        /// Appended to an icon name taken from a data type (those name icons of the registry, which
        /// carry no file extension).
        /// </summary>
        public const string IconExtension = "";
        /// <summary>
        /// Localized text taken once per instance, at construction.
        /// </summary>
        public readonly string UndefinedName = tr._("Ausblenden");

        private bool m_expanded;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="elementCache">Cache</param>
        public ERPTreeItem(MgmtCache elementCache)
        {
            ElementCache = elementCache;
        }

        /// <summary>
        /// Elementes cache
        /// </summary>
        public MgmtCache ElementCache { get; private set; }

        /// <summary>
        /// Name of image
        /// </summary>
        public string IconName { get; protected set; }

        /// <summary>
        /// Visibility of tooltip
        /// </summary>
        public virtual bool ShowToolTip { get; protected set; }

        /// <summary>
        /// Tooltip
        /// </summary>
        public virtual string ToolTip { get; protected set; }

        /// <summary>
        /// Name shown in Treeview
        /// </summary>
        public abstract string DisplayName { get; }

        /// <summary>
        /// Interne Name
        /// </summary>
        public abstract string InternalName { get; }

        /// <summary>
        /// Next node
        /// </summary>
        public abstract int Parent { get; }

        /// <summary>
        /// ID
        /// </summary>
        public abstract int ID { get; }

        /// <summary>
        /// Weather this item is expanded
        /// </summary>
        public bool IsExpanded
        {
            get => m_expanded;
            set
            {
                if (value != m_expanded)
                {
                    m_expanded = value;
                    OnPropertyChanged("IsExpanded");
                }
            }
        }

        /// <summary>
        /// Invokes property changed
        /// </summary>
        /// <param name="property"> Property name</param>
        protected void OnPropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        /// <summary>
        /// Sets the icon of the table
        /// </summary>
        protected abstract void SetIcon();

        /// <summary>
        /// Event on chaning a property
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Item in Treeview from input group
    /// </summary>
    class ERPViewTreeItem : ERPTreeItem
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="group">Group</param>
        /// <param name="elementCache">Elements cache</param>
        public ERPViewTreeItem(MgmtViewGroup group, MgmtCache elementCache) : base(elementCache)
        {
            Group = group;
            SetIcon();
        }

        /// <summary>
        /// Sets the icon for this view
        /// </summary>
        protected override void SetIcon()
        {
            // An icon set on the group takes precedence. Otherwise a table icon is used for groups
            // with a view and a folder icon for plain groups.
            if(!string.IsNullOrEmpty(Group.IconName))
            {
                IconName = Group.IconName;
                return;
            }

            if(Group.HasView)
                IconName = "MelnoTec.DMS.ClientPlugin.ERP.Resources.Table16.png";
            else
                IconName = "MelnoTec.DMS.ClientPlugin.ERP.Resources.FolderClosed16.png";
        }

        /// <summary>
        /// Group
        /// </summary>
        public MgmtViewGroup Group { get; private set; }

        /// <summary>
        /// Text to be displayed
        /// </summary>
        public override string DisplayName => Group.DisplayName;

        /// <summary>
        /// Label
        /// </summary>
        public override string InternalName => Group.Name;

        /// <summary>
        /// ID
        /// </summary>
        public override int ID => Group.Id;

        /// <summary>
        /// Next element
        /// </summary>
        public override int Parent => Group.Parent.GetValueOrDefault();

        /// <summary>
        /// Shows the content of the element
        /// </summary>
        /// <returns>ToString()</returns>
        public override string ToString() => DisplayName;
    }

}
