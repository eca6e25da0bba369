/*
 * Abstract view model for an object's properties, built either from an id with an optional
 * connection or from a system item. It gives subclasses defaults they can override: saving
 * allowed, no extra data to load, empty path, empty field data and no metadata. Subclasses must
 * supply the name, the type, saving and reloading.
 */
using TorroNix.PropertiesManagement.Models.Editors;
using TorroNix.SystemItems;
using MelnoTec.SME.GUI.Progress;
using DevExpress.Mvvm;

namespace TorroNix.PropertiesManagement.Models
{
    internal abstract class PropertiesObjectModelBase : ViewModelBase
    {
        /// <summary>
        /// A zero-length array is shared by every instance, so the default FieldData returns an
        /// empty array rather than null.
        /// </summary>
        private static MetadataWrapper[] m_emptyFieldData = new MetadataWrapper[0];

        internal PropertiesObjectModelBase(string id, SystemConnection connection = null)
        {
            // A null id is stored as an empty string, so Id is never null after this constructor.
            Id = id ?? string.Empty;
            Connection = connection;
        }

        internal PropertiesObjectModelBase(BaseItem item)
            : this(item.Id, item.Connection)
        {
            // SystemItem is set only after the chained constructor has copied the item's id and
            // connection.
            SystemItem = item;
        }

        internal virtual bool CanSave => true;

        internal virtual void LoadAdditionalData()
        {
            return;
        }

        public string Id { get { return GetValue<string>(); } set { SetValue(value); } }

        public abstract string Name { get; }
        public abstract string Type { get; }

        public virtual string Path
        {
            get { return string.Empty; }
        }

        public virtual MetadataWrapper[] FieldData
        {
            get { return m_emptyFieldData; }
        }

        public virtual bool HasMetadata
        {
            get
            {
                return false;
            }
        }

        public virtual SystemConnection Connection { get; set; }

        internal virtual BaseItem SystemItem { get; set; }

        public abstract void SaveChanges(IProgressParentWindow pgWin);

        public abstract void Reload();
    }
}
