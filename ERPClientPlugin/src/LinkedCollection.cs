/*
 * Keeps an observable collection of view items in step with a source list of model objects,
 * matching them by a string id that a caller-supplied function reads from each model. All four
 * generic classes follow one pattern on top of LinkedCollectionBase. The constructor stores the id
 * and update delegates, creates the collection and hands the source to AddSourceInit. CompareLists
 * later removes items whose id has left the source, creates items for new ids through the base's
 * m_create, and passes matched pairs to the optional update delegate. The classes differ in the
 * item type they hold, and the menu model variant places new items at their source index instead
 * of appending them.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF.TreeView;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    #region Basis Collection

    internal class LinkedCollectionConfigItem<T, U> : LinkedCollectionBase<T, U>
        where U : IConfigItem
        where T : class
    {
        /// <summary>
        /// The delegates and the collection are assigned before AddSourceInit, so any call it makes
        /// into CompareLists or Add finds them ready.
        /// </summary>
        public LinkedCollectionConfigItem(IEnumerable<T> source, Func<T, string> getId, Func<T, U> createObject, Action<T, U> updateObj = null)
            : base (createObject)
        {
            m_getId = getId;
            m_updateObj = updateObj;
            m_collection = new ObservableCollection<IConfigItem>();

            AddSourceInit(source);
        }

        /// <summary>
        /// The same instance is returned for the object's whole life, because CompareLists edits it
        /// in place rather than replacing it.
        /// </summary>
        public ObservableCollection<IConfigItem> Collection
        {
            get { return m_collection; }
        }

        /// <summary>
        /// Matches items by id. Items missing from the source are removed and disposed, new ones
        /// are appended, and existing ones are updated in place, keeping their current position.
        /// </summary>
        protected override void CompareLists(IEnumerable<T> sourceCollection)
        {
            // A null source clears and disposes everything. An empty source does the same through
            // the removal loop.
            if (sourceCollection == null)
            {
                foreach(var disposable in m_collection.OfType<IDisposable>())
                    disposable.Dispose();
                m_collection.Clear();
                return;
            }

            // Iterates over a snapshot because items are removed from the live collection during
            // the loop.
            var oldCollection = m_collection.ToArray();
            // Example: existing [A, B, C] and source [C, D, A] remove and dispose B here. The next
            // loop updates C and A and appends D, giving [A, C, D] rather than the source order.
            for (int i = 0; i < oldCollection.Length; i++)
            {
                var collectionItem = oldCollection[i];
                // The source is enumerated once per existing item, so it must be re-enumerable and
                // give the same ids each time.
                if (!sourceCollection.Any(a => m_getId(a) == collectionItem.Id))
                {
                    m_collection.Remove(collectionItem);
                    if (collectionItem is IDisposable)
                        ((IDisposable)collectionItem).Dispose();
                }
            }

            foreach (var item in sourceCollection)
            {
                var existingItem = m_collection.FirstOrDefault(a => a.Id == m_getId(item));
                if (existingItem == null)
                {
                    // New items are appended at the end, not at their position in the source.
                    var configItem = (IConfigItem)m_create(item);
                    m_collection.Add(configItem);
                }
                else
                {
                    if (m_updateObj != null)
                        m_updateObj(item, (U)existingItem);
                }
            }
        }

        /// <summary>
        /// Appends without checking ids. With duplicates, the lookup in CompareLists only ever
        /// matches the first item with that id, while the removal loop drops every copy whose id
        /// has left the source.
        /// </summary>
        protected override void Add(U item)
        {
            Collection.Add(item);
        }


        private ObservableCollection<IConfigItem> m_collection;
        /// <summary>
        /// Ids are compared with string ==, which is ordinal and case-sensitive, against each
        /// item's Id.
        /// </summary>
        private Func<T, string> m_getId;
        /// <summary>
        /// May be null, in which case matched items are left unchanged.
        /// </summary>
        private Action<T, U> m_updateObj;
    }

    #endregion

    internal class LinkedCollectionMenuItem<T, U> : LinkedCollectionBase<T, U>
        where U : IMenuItem
        where T : class
    {
        /// <summary>
        /// Same setup as the config item constructor, with the collection typed to IMenuItem.
        /// </summary>
        public LinkedCollectionMenuItem(IEnumerable<T> source, Func<T, string> getId, Func<T, U> createObject, Action<T, U> updateObj = null)
            : base (createObject)
        {
            m_getId = getId;
            m_updateObj = updateObj;
            m_collection = new ObservableCollection<IMenuItem>();

            AddSourceInit(source);
        }

        public ObservableCollection<IMenuItem> Collection
        {
            get { return m_collection; }
        }

        /// <summary>
        /// Same id-based sync as the config item collection, applied to menu items.
        /// </summary>
        protected override void CompareLists(IEnumerable<T> sourceCollection)
        {
            if (sourceCollection == null)
            {
                foreach (var disposable in m_collection.OfType<IDisposable>())
                    disposable.Dispose();
                m_collection.Clear();
                return;
            }

            var oldCollection = m_collection.ToArray();
            for (int i = 0; i < oldCollection.Length; i++)
            {
                var collectionItem = oldCollection[i];
                if (!sourceCollection.Any(a => m_getId(a) == collectionItem.Id))
                {
                    m_collection.Remove(collectionItem);
                    if (collectionItem is IDisposable)
                        ((IDisposable)collectionItem).Dispose();
                }
            }

            foreach (var item in sourceCollection)
            {
                // The id is computed once here rather than per comparison inside the lookup.
                var id = m_getId(item);

                var existingItem = m_collection.FirstOrDefault(a => a.Id == id);
                if (existingItem == null)
                {
                    var archiveItem = (IMenuItem)m_create(item);
                    m_collection.Add(archiveItem);
                }
                else
                {
                    if (m_updateObj != null)
                        m_updateObj(item, (U)existingItem);
                }
            }
        }

        protected override void Add(U item)
        {
            Collection.Add(item);
        }

        private ObservableCollection<IMenuItem> m_collection;
        private Func<T, string> m_getId;
        private Action<T, U> m_updateObj;
    }

    /// <summary>
    /// Holds ISystemItem entries, and its sync logic matches LinkedCollectionConfigItem step for
    /// step.
    /// </summary>
    internal class LinkedCollectionSystemItem<T, U> : LinkedCollectionBase<T, U>
          where U : ISystemItem
          where T : class
    {
        public LinkedCollectionSystemItem(IEnumerable<T> source, Func<T, string> getId, Func<T, U> createObject, Action<T, U> updateObj = null)
              : base(createObject)
        {
            m_getId = getId;
            m_updateObj = updateObj;
            m_collection = new ObservableCollection<ISystemItem>();

            AddSourceInit(source);
        }

        public ObservableCollection<ISystemItem> Collection
        {
            get { return m_collection; }
        }

        /// <summary>
        /// Same id-based sync as the config item collection, applied to system items.
        /// </summary>
        protected override void CompareLists(IEnumerable<T> sourceCollection)
        {
            if (sourceCollection == null)
            {
                foreach (var disposable in m_collection.OfType<IDisposable>())
                    disposable.Dispose();
                m_collection.Clear();
                return;
            }

            var oldCollection = m_collection.ToArray();
            for (int i = 0; i < oldCollection.Length; i++)
            {
                var collectionItem = oldCollection[i];
                if (!sourceCollection.Any(a => m_getId(a) == collectionItem.Id))
                {
                    m_collection.Remove(collectionItem);
                    if (collectionItem is IDisposable)
                        ((IDisposable)collectionItem).Dispose();
                }
            }

            foreach (var item in sourceCollection)
            {
                var existingItem = m_collection.FirstOrDefault(a => a.Id == m_getId(item));
                if (existingItem == null)
                {
                    var archiveItem = (ISystemItem)m_create(item);
                    m_collection.Add(archiveItem);
                }
                else
                {
                    if (m_updateObj != null)
                        m_updateObj(item, (U)existingItem);
                }
            }
        }

        protected override void Add(U item)
        {
            Collection.Add(item);
        }

        private ObservableCollection<ISystemItem> m_collection;
        private Func<T, string> m_getId;
        private Action<T, U> m_updateObj;
    }

    /// <summary>
    /// Für WPF Controls
    /// </summary>
    internal class LinkedCollectionsMenuModel<T, U> : LinkedCollectionBase<T, U>
        where U : MenuModelBase
        where T : class
    {
        /// <summary>
        /// Unlike the other constructors, updateObj has no default here, but null is still accepted
        /// because CompareLists calls it through ?. and then skips updates.
        /// </summary>
        public LinkedCollectionsMenuModel(IEnumerable<T> source, Func<T, string> getId, Func<T, U> createObject, Action<T, U> updateObj)
            : base (createObject)
        {
            m_getId = getId;
            m_updateObj = updateObj;
            m_collection = new ObservableCollection<U>();

            AddSourceInit(source);
        }

        public ObservableCollection<U> Collection
        {
            get { return m_collection; }
        }

        protected override void CompareLists(IEnumerable<T> sourceCollection)
        {
            // Deletions are only collected here, since removing from m_collection while the
            // foreach enumerates it would throw InvalidOperationException.
            List<U> deleteAt = new List<U>();
            // Maps each newly created model to the index of its source item.
            Dictionary<U, int> addAt = new Dictionary<U, int>();

            foreach (U model in m_collection)
            {
                if (!sourceCollection.Any(a => m_getId(a) == model.Id))
                {
                    deleteAt.Add(model);
                }
            }

            // Copying the source into a list provides the index i that positions new models.
            List<T> sourceItems = new List<T>(sourceCollection);
            for (int i = 0; i < sourceItems.Count; i++)
            {
                T item = sourceItems[i];
                // Ids are compared with string equality, so duplicate ids in the source update the
                // same model twice.
                U existingItem = m_collection.FirstOrDefault(a => a.Id == m_getId(item));
                if (existingItem != null)
                    m_updateObj?.Invoke(item, existingItem);
                else
                    addAt.Add(m_create(item), i);
            }

            // All removals run first, so the insert indices below apply to the pruned list.
            foreach (U item in deleteAt)
                Collection.Remove(item);

            // Example: existing [X, A] and source [N, A] give [A] after X is removed, and then N
            // is inserted at 0, giving [N, A] in source order.
            foreach (KeyValuePair<U, int> modelKVP in addAt)
                Collection.Insert(modelKVP.Value, modelKVP.Key);
        }

        protected override void Add(U item)
        {
            // Appends at the end, without the positional insert that CompareLists uses.
            Collection.Add(item);
        }

        private ObservableCollection<U> m_collection;
        private Func<T, string> m_getId;
        private Action<T, U> m_updateObj;

    }

}
