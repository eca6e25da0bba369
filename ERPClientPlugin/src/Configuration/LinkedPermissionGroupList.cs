using MelnoTec.Common;
using MelnoTec.ERP.Connection;
using MelnoTec.Common.WPF.TreeView;
using DevExpress.Mvvm.Native;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.Configuration
{
    /// <summary>
    /// Holds the collection of <see cref="ApplicationPermissionGroupModel"/>s for display in the user interface
    /// </summary>
    class LinkedPermissionGroupList : LinkedCollectionBase<ConfPermissionGroup, ApplicationPermissionGroupModel>
    {
        /// <summary>
        /// <see cref="Collection"/>
        /// </summary>
        private readonly ObservableCollection<ApplicationPermissionGroupModel> m_collection = new ObservableCollection<ApplicationPermissionGroupModel>();
        /// <summary>
        /// The permissions model the groups belong to
        /// </summary>
        private readonly ApplicationPermissionsModel m_parentItem;

        public LinkedPermissionGroupList(ApplicationPermissionsModel parentItem)
            : base(group => new ApplicationPermissionGroupModel(parentItem, group))
        {
            m_parentItem = parentItem;
        }

        /// <summary>
        /// Gets the collection to dispaly in the user interface
        /// </summary>
        public ObservableCollection<ApplicationPermissionGroupModel> Collection
        {
            get { return m_collection; }
        }

        /// <summary>
        /// Compares the local list with a new list and updates the required child-items
        /// </summary>
        /// <param name="sourceCollection"></param>
        protected override void CompareLists(IEnumerable<ConfPermissionGroup> sourceCollection)
        {
            //If the new list is null - clear the collection
            if (sourceCollection == null)
            {
                // A null source means no groups at all: every current item is disposed before the
                // collection is emptied so no view is left undisposed.
                foreach (var item in m_collection.OfType<IDisposable>())
                    item.Dispose();
                m_collection.Clear();
                return;
            }

            //Look for old elements that need to be removed
            var oldList = m_collection.ToArray();
            foreach (var item in oldList)
            {
                // Groups are matched by Id only, so a group whose Id stays the same is kept and
                // updated in place rather than recreated.
                if (!sourceCollection.Any(a => item.Group.Id == a.Id))
                {
                    // The item is removed from the bound collection before it is disposed, so the
                    // user interface no longer shows it once its resources are released.
                    m_collection.Remove(item);
                    if (item is IDisposable)
                        ((IDisposable)item).Dispose();
                }
            }

            //Look for new elements that need to be added
            foreach (var groupItem in sourceCollection)
            {
                //Check if a non deleted group has been added
                var existingGroupItem = m_collection.FirstOrDefault(a=>a.Group.Id == groupItem.Id);
                // Only Ids not yet present create a new model; a duplicate Id in the source
                // updates the first match instead of adding a second entry.
                if (existingGroupItem == null)
                {
                    var newGroupItem = new ApplicationPermissionGroupModel(m_parentItem, groupItem);
                    m_collection.Add(newGroupItem);
                }
                else
                    existingGroupItem.Update(groupItem);
            }
        }

        /// <summary>
        /// Adds a list item to the user interface
        /// </summary>
        /// <param name="item"></param>
        protected override void Add(ApplicationPermissionGroupModel item)
        {
            Collection.Add(item);
        }
    }
}
