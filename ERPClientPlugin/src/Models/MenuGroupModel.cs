/*
 * View model for one menu group that exposes its entries as an observable collection of
 * MenuItemModel for binding. The collection is built lazily on first access and kept in step with
 * the group's items by Id. Existing item models are updated in place rather than recreated. Update
 * swaps in a new group, resyncs the items and raises change notifications. Preview mode and scale
 * factor come from the parent AppMenuModel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.SystemItems;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;
using IMenuItem = MelnoTec.ERP.Connection.IMenuItem;
using IMenuGroup = MelnoTec.ERP.Connection.IMenuGroup;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    class MenuGroupModel : MenuModelBase
    {
        private System.Func<IMenuItem, MelnoTec.DMS.ClientPlugin.API.IMenuItem> m_convertItem;
        /// <summary>
        /// Stays null until Items is first read, so no item models exist before anything binds to
        /// them.
        /// </summary>
        private LinkedCollectionsMenuModel<IMenuItem, MenuItemModel> m_subItems = null;
        public MenuGroupModel(AppMenuModel parent, IMenuGroup group, 
            Func<IMenuItem, MelnoTec.DMS.ClientPlugin.API.IMenuItem> convertItem)
        {
            Parent = parent;
            m_convertItem = convertItem;
            Update(group);
        }
        public void Update(IMenuGroup group)
        {
            Group = group;

            ReloadChildren();

            RaisePropertiesChanged(
                nameof(Name),
                nameof(Items),
                nameof(IsVisible));
        }

        public bool ForPreview => Parent.ForPreview;

        public double ScaleFactor => this.Parent.ScaleFactor;

        private void ReloadChildren()
        {
            // Until Items has been read there is nothing to sync; the first read calls this method
            // itself.
            if (m_subItems == null)
                return;
            try
            {
                // Exceptions are logged and not rethrown, so Update still raises its property
                // notifications.
                m_subItems.ChangeCollection(Group?.Items);
            }
            catch (Exception exception)
            {
                Logging.WriteException(exception);
            }
        }

        public override string Id => "Group:" + Name;

        public AppMenuModel Parent { get; }

        IMenuGroup Group { get; set; }

        /// <summary>
        /// A group is visible if any entry is not a SubMenuItem or is visible in the app menu. An
        /// empty group yields Any() == false and is therefore hidden.
        /// </summary>
        public bool IsVisible => Items?.Any(a => 
            (a.Item as SubMenuItem)?.IsVisibleAppMenu ?? true ) ?? true;

        public string Name => Group.Name;

        public ObservableCollection<MenuItemModel> Items
        {
            get
            {
                if (m_subItems == null)
                {
                    // Entries are matched by Id: new Ids create a MenuItemModel, while known Ids
                    // call Update on the existing model with the new source item.
                    m_subItems = new LinkedCollectionsMenuModel<IMenuItem, MenuItemModel>(
                        new List<IMenuItem>(), 
                        i => i.Id,
                        i => new MenuItemModel(this, i, m_convertItem), 
                        (a, b) => b.Update(a));
                    ReloadChildren();
                }
                return m_subItems.Collection;
            }
        }
    }
}
