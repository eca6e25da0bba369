using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace MelnoTec.Common.WPF.TreeView
{
    /// <summary>
    /// Diese Klasse ist eine abstrakte Basisklasse für alle LinkedCollections.
    /// Hier befindet sich der Code der für alle gleich ist.
    /// 
    /// Folgende Methoden sind wichtig.
    /// -CompareLists(IEnumerable<T> collection)
    /// -AddSourceInit(IEnumerable<T> source)
    /// -ChangeCollection(IEnumerable<T> source)
    /// </summary>
    internal abstract class LinkedCollectionBase<T, U> where T : class
    {
        /// <summary>
        /// createObject turns a source item into a collection item, both at construction and for
        /// items added later on sync.
        /// </summary>
        public LinkedCollectionBase(Func<T, U> createObject)
        {
            m_create = createObject;
        }

        /// <summary>
        /// Called from derived constructors once their fields are set, because Add writes to the
        /// derived collection.
        /// </summary>
        protected void AddSourceInit(IEnumerable<T> source)
        {
            foreach (var item in source)
            {
                Add(m_create(item));
            }
        }

        protected abstract void Add(U item);

        protected object m_lockObj = new object();

        protected Func<T, U> m_create;

        /// <summary>
        /// Serialises concurrent syncs. Only the sync step takes this lock; reading the collection
        /// and the initial fill do not.
        /// </summary>
        public void ChangeCollection(IEnumerable<T> source)
        {
            lock (m_lockObj)
            {
                CompareLists(source);
            }
        }

        protected abstract void CompareLists(IEnumerable<T> collection);
    }

    internal class LinkedCollectionsTreeItem<T, U> : LinkedCollectionBase<T, U>
        where U : IDynTreeItem
        where T : class
    {
        /// <summary>
        /// Items are matched by the areEqual predicate instead of an id.
        /// </summary>
        public LinkedCollectionsTreeItem(IEnumerable<T> source, Func<T, U, bool> areEqual, Func<T, U> createObject, Action<T, U> updateObj)
            : base (createObject)
        {
            m_areEqual = areEqual;
            m_updateObj = updateObj;
            m_collection = new ObservableCollection<IDynTreeItem>();

            AddSourceInit(source);
        }

        public ObservableCollection<IDynTreeItem> Collection
        {
            get { return m_collection; }
        }


        /// <summary>
        /// Removed items are not disposed here, unlike the id-based collections. New items are
        /// inserted at their source index after all removals.
        /// </summary>
        protected override void CompareLists(IEnumerable<T> sourceCollection)
        {
            // Changes are collected first and applied afterwards, because the collection is
            // enumerated in the loop below.
            List<U> deleteAt = new List<U>();
            Dictionary<U, int> addAt = new Dictionary<U, int>();

            foreach (U treeItem in m_collection)
            {
                if (!sourceCollection.Any(a => m_areEqual(a, treeItem)))
                {
                    deleteAt.Add(treeItem);
                }
            }

            // The source is copied once so that index i is a stable position for insertion.
            List<T> sourceItems = new List<T>(sourceCollection);
            for(int i = 0; i < sourceItems.Count; i++) 
            {
                T item = sourceItems[i];
                U exisitingItem = m_collection.OfType<U>().FirstOrDefault(a => m_areEqual(item, a));
                if (exisitingItem != null)
                {
                    if (m_updateObj != null)
                        m_updateObj(item, exisitingItem);
                }
                else
                {
                    addAt.Add(m_create(item), i);
                }
            }

            foreach(U item in deleteAt)
                Collection.Remove(item);

            // Each index is the item's position in the source list. Inserting after deletions aims
            // to reproduce the source order.
            foreach (KeyValuePair<U, int> modelKVP in addAt)
                Collection.Insert(modelKVP.Value, modelKVP.Key);
        }

        protected override void Add(U item)
        {
            Collection.Add(item);
        }


        private ObservableCollection<IDynTreeItem> m_collection;
        private Func<T, U, bool> m_areEqual;
        private Action<T, U> m_updateObj;
    }
}
