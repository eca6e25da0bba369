/*
 * Presents several observable collections as one flat observable list. The items of each source
 * are kept in a contiguous block, with blocks in the order the sources were added. An ObsColInfo
 * per source records how many items its block holds, and a block's start is recomputed by summing
 * the counts of earlier sources. Change events from a source become inserts and removes on this
 * list, and all of this runs under one lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Sammlung, die mehrere Collections zusammenfasst, aber diese nicht kopiert. Damit wird eine Änderung
    /// in der Quell-Collection sofort in diesem Objekt reflektiert. Diese einfache Klasse unterstützt das 
    /// Hinzufügen von Collections und das anschließende Löschen. Es ist darauf zu achten, das die Collections
    /// dieselben Inhalte haben, ansonsten unterscheiden sich die Inhalte zu den Ursprungscollections.
    /// </summary>
    class CompositeCollection<T> : System.Collections.ObjectModel.ObservableCollection<T>
        {
        #region member
        /// <summary>
        /// Registered sources in the order they were added; this order fixes the order of their
        /// blocks in the combined list.
        /// </summary>
        private List<ObsColInfo> m_collections = new List<ObsColInfo>();
        /// <summary>
        /// Serializes adding, removing and clearing sources with the handling of their change
        /// events.
        /// </summary>
        private object m_lock = new object();
        #endregion
        #region ctor

        public CompositeCollection()
            {
            }

        #endregion

        /// <summary>
        /// Fügt eine weitere Collection hinzu. Alle Elemente dieser Collection werden im
        /// folgenden hier aufgenommen. Zusätzlich merkt sich dieses Objekt diese Collection
        /// wird bei Änderungen diese an die Observer-Funktion weiterleiten.
        /// </summary>
        public void AddCollection(System.Collections.ObjectModel.ObservableCollection<T> c)
            {
            lock (this.m_lock)
                {
                // The new source goes last, so its block starts after all existing items; Insert
                // then copies its current items there and sets its count.
                var info = new ObsColInfo(c);
                this.m_collections.Add(info);
                Insert(info);
                // Subscribing after the copy keeps the initial items from being added a second
                // time.
                c.CollectionChanged += this.C_CollectionChanged;
                }
            }

        /// <summary>
        /// Setzt die Collection zurück. Entfernt alle bisher eingefügten Items und die beobachteten
        /// Collections.
        /// </summary>
        protected override void ClearItems()
            {
            lock (this.m_lock)
                {
                // Every source is unsubscribed before the list forgets it, so later changes to it
                // no longer reach this list.
                foreach (var c in this.m_collections)
                    {
                    c.Collection.CollectionChanged -= this.C_CollectionChanged;
                    }
                this.m_collections.Clear();
                base.ClearItems();
                }
            }

        /// <summary>
        /// Entfernt die übergebene Collection wieder aus dieser Collection. Anschließend
        /// werden alle Items der entfernten Collection wieder hier gelöscht.
        /// </summary>
        public void RemoveCollection(System.Collections.ObjectModel.ObservableCollection<T> c)
            {
            lock (this.m_lock)
                {
                // A collection that was never added is ignored.
                var info = this.GetCollection(c);
                if (info == null)
                    {
                    return;
                    }
                this.m_collections.Remove(info);
                Remove(info);
                c.CollectionChanged -= this.C_CollectionChanged;
                }
            }

        private void C_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
            {
            lock (this.m_lock)
                {
                // Events from a collection that is no longer registered are ignored.
                var info = this.GetCollection(sender as System.Collections.ObjectModel.ObservableCollection<T>);
                if (info == null)
                    {
                    return;
                    }

                switch (e.Action)
                    {
                    case NotifyCollectionChangedAction.Add:
                        // New items go to the source's block at the source's own index. Example:
                        // if the first source holds 3 items, adding at index 1 of the second
                        // source inserts at combined index 4.
                        Insert(info, e.NewItems!.Cast<T>(), e.NewStartingIndex);
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        Remove(info, e.OldItems!.Cast<T>());
                        break;
                    case NotifyCollectionChangedAction.Reset:
                        // A cleared source drops its whole block.
                        Remove(info);
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        // A replacement is handled as removing the old items and inserting the new
                        // ones at the reported index.
                        Remove(info, e.OldItems!.Cast<T>());
                        Insert(info, e.NewItems!.Cast<T>(), e.NewStartingIndex);
                        break;
                    case NotifyCollectionChangedAction.Move:
                        // A move is handled the same way: the items are removed and then inserted
                        // again at their new index.
                        Remove(info, e.OldItems!.Cast<T>());
                        Insert(info, e.NewItems!.Cast<T>(), e.NewStartingIndex);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                    }
                }
            }


        /// <summary>
        /// Matches by reference and returns null when the collection is not registered.
        /// </summary>
        private ObsColInfo? GetCollection(System.Collections.ObjectModel.ObservableCollection<T> a)
            {
            return this.m_collections.FirstOrDefault(x => x.Collection == a);
            }

        /// <summary>
        /// Sums the counts of the sources added before info. Example: sources with 2, 5 and 3 items
        /// give the third a start of 7. If info is not in the list, the result is the total of all
        /// counts.
        /// </summary>
        private int GetStartIndex(ObsColInfo info)
            {
            int startIndex = 0;
            foreach (var i in this.m_collections)
                {
                if (i == info)
                    {
                    break;
                    }
                startIndex += i.Count;
                }

            return startIndex;
            }

        private void Insert(ObsColInfo info)
            {
            Insert(info, info.Collection, 0);
            }

        /// <summary>
        /// Inserts the items one by one at consecutive positions and raises the source's count for
        /// each, so the count tracks the block size.
        /// </summary>
        private void Insert(ObsColInfo info, IEnumerable<T> collection, int newStartingIndex)
            {
            int startIndex = this.GetStartIndex(info) + newStartingIndex;

            foreach (var item in collection)
                {
                this.Insert(startIndex, item);
                ++info.Count;
                ++startIndex;
                }
            }

        /// <summary>
        /// Collects the block's items first and removes them afterwards, because removing while
        /// walking by index would shift the items still to be read; the count is then reset to
        /// zero.
        /// </summary>
        private void Remove(ObsColInfo info)
            {
            int startIndex = this.GetStartIndex(info);
            List<T> removed = new List<T>();
            for (int i = startIndex; i < startIndex + info.Count; ++i)
                {
                if (startIndex >= this.Count)
                    {
                    break;
                    }
                removed.Add(this[i]);
                };
            foreach (var item in removed)
                {
                this.Remove(item);
                }

            info.Count = 0;
            }

        /// <summary>
        /// Lowers the source's count once per removed item, so the block size follows the source.
        /// </summary>
        private void Remove(ObsColInfo info, IEnumerable<T> collection)
            {
            foreach (var item in collection)
                {
                this.Remove(item);
                --info.Count;
                }
            }

        /// <summary>
        /// Bookkeeping for one source: the collection and how many of its items the combined list
        /// currently holds.
        /// </summary>
        private class ObsColInfo
            {
            private readonly System.Collections.ObjectModel.ObservableCollection<T> collection;
            private int count;

            public ObsColInfo(System.Collections.ObjectModel.ObservableCollection<T> c)
                {
                this.collection = c;
                }

            #region Property

            public System.Collections.ObjectModel.ObservableCollection<T> Collection => this.collection;

            public int Count
                {
                get
                    {
                    return this.count;
                    }
                set
                    {
                    this.count = value;
                    }
                }

            #endregion

            /// <summary>
            /// Two entries are equal when they wrap equal collections, and GetHashCode uses the
            /// same collection so the two agree; List.Remove relies on this.
            /// </summary>
            public override bool Equals(object? obj)
                {
                if (obj is ObsColInfo info)
                    {
                    return this.Collection.Equals(info.Collection);
                    }
                return base.Equals(obj);
                }

            public override int GetHashCode()
                {
                return this.Collection?.GetHashCode() ?? 0;
                }
            }
        }
    }
