/*
 * Provides a bindable base for system items with a stored name, icon name, icon and load-failed
 * state. It also gives neutral defaults for everything subclasses may override: no properties, no
 * children, no visibility and no view.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MelnoTec.DMS.ClientPlugin.API;

namespace MelnoTec.DMS.ClientPlugin.Base
{
    public abstract class SystemItemBase : BindableClass, ISystemItem
    {
        public SystemItemBase(string id, string name)
        {
            this.Id = id;
            this.Name = name;
        }

        public string Id { get; private set; }
        public virtual string Name { get { return GetProperty(() => Name); }
            set { SetProperty(() => Name, value); }
        }
        public virtual SystemItemProperties ItemProperties { get { return SystemItemProperties.None; } }
        public virtual ObservableCollection<ISystemItem> ChildItems { get { return null; } }
        /// <summary>
        /// True if at least one child shares a flag with vis. Example: vis None is 0, so the mask
        /// is always 0 and the result is false.
        /// </summary>
        public virtual bool HasChildItems(ItemVisibility vis) {
            var items = ChildItems;
            if (items == null)
                return false;
            return items.Any(i => (i.VisibleIn & vis) != 0);
        }
        public virtual string IconName {
            get { return GetProperty(() => IconName); }
            set { SetProperty(() => IconName, value); }
        }

        byte[] m_icon;
        /// <summary>
        /// Raises a change on every set, even for the same array.
        /// </summary>
        public virtual byte[] Icon { get { return m_icon; }
            set {
                m_icon = value;
                RaisePropertyChanged("Icon");
            }
        }
        public virtual ItemVisibility VisibleIn { get { return ItemVisibility.None; } }
        public virtual bool ShowViewControl { get { return false; } }
        public bool LoadFailed { get { return GetProperty(() => LoadFailed); }
            set { SetProperty(() => LoadFailed, value); }
        }
        public virtual IViewControlWrapper ViewControl { get { return null; }}
        /// <summary>
        /// Returns a null task, not a completed one. Callers must check for null before awaiting
        /// unless a subclass overrides this.
        /// </summary>
        public virtual Task<IEnumerable<IExtAction>> GetExternalActions()
        {
            return null;
        }
    }
}
