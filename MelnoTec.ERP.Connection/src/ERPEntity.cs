/*
 * Holds one ERP record: fixed metadata (id, created, modified and archived stamps with the users
 * behind them, state, lock holder, a byte array) stored through the base class's
 * GetProperty/SetProperty, plus an observable collection of field properties. Field properties are
 * looked up by field name through a dictionary built on first use. That dictionary is discarded
 * whenever the collection is replaced or its contents change, so lookups after edits reflect the
 * current items. Clone copies the metadata and builds a new collection from per-item clones.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using MelnoTec.Common;
using MelnoTec.Common.Dynamic;
using MelnoTec.Mapping;

namespace MelnoTec.ERP.Connection {
    public class ERPEntity : BindableClass {
        /// <summary>
        /// Maps each FieldName to the properties carrying it, in collection order. Null means not
        /// built yet or invalidated, and the next GetProperties call rebuilds it from Properties.
        /// </summary>
        private Dictionary<string, ERPEntityPropertyBase[]> m_propCacheByName;

        public byte[] __PrivateData {
            get { return GetProperty<byte[]>(); }
            set { SetProperty(value); }
        }
        public int Id {
            get { return GetProperty<int>(); }
            set { SetProperty(value); }
        }
        public DateTime? Created {
            get { return GetProperty<DateTime?>(); }
            set { SetProperty(value); }
        }
        public string CreatedBy {
            get { return GetProperty<string>(); }
            set { SetProperty(value); }
        }
        public string CreatedByDisplay {
            get { return GetProperty<string>(); }
            set { SetProperty(value); }
        }
        public string CreatedOnBehalfOf {
            get { return GetProperty<string>(); }
            set { SetProperty(value); }
        }
        public string CreatedOnBehalfOfDisplay {
            get { return GetProperty<string>(); }
            set { SetProperty(value); }
        }
        public DateTime? Modified {
            get { return GetProperty<DateTime?>(); }
            set { SetProperty(value); }
        }
        public string ModifiedBy {
            get { return GetProperty<string>(); }
            set { SetProperty(value); }
        }
        public string ModifiedByDisplay {
            get { return GetProperty<string>(); }
            set { SetProperty(value); }
        }
        public string ModifiedOnBehalfOf {
            get { return GetProperty<string>(); }
            set { SetProperty(value); }
        }
        public string ModifiedOnBehalfOfDisplay {
            get { return GetProperty<string>(); }
            set { SetProperty(value); }
        }
        public DateTime? Archived {
            get { return GetProperty<DateTime?>(); }
            set { SetProperty(value); }
        }
        public string ArchivedBy {
            get { return GetProperty<string>(); }
            set { SetProperty(value); }
        }
        public string ArchivedByDisplay {
            get { return GetProperty<string>(); }
            set { SetProperty(value); }
        }
        public string ArchivedOnBehalfOf {
            get { return GetProperty<string>(); }
            set { SetProperty(value); }
        }
        public string ArchivedOnBehalfOfDisplay {
            get { return GetProperty<string>(); }
            set { SetProperty(value); }
        }
        public DateTime? ExpirationDate {
            get { return GetProperty<DateTime?>(); }
            set { SetProperty(value); }
        }
        public EntityState State {
            get { return GetProperty<EntityState>(); }
            set { SetProperty(value); }
        }
        public int? ActionReference {
            get { return GetProperty<int?>(); }
            set { SetProperty(value); }
        }
        public EntityRefenceState ReferenceState {
            get { return GetProperty<EntityRefenceState>(); }
            set { SetProperty(value); }
        }
        public int? ReferenceChangeReference {
            get { return GetProperty<int?>(); }
            set { SetProperty(value); }
        }
        public string ExtendedInfo {
            get { return GetProperty<string>(); }
            set { SetProperty(value); }
        }
        public string LockedBy {
            get { return GetProperty<string>(); }
            set { SetProperty(value); }
        }
        public ObservableCollection<ERPEntityPropertyBase> Properties {
            get { return GetProperty<ObservableCollection<ERPEntityPropertyBase>>(); }
            set { 
                // The old collection is read before SetProperty, because afterwards the getter
                // returns the new value and the old handler could no longer be detached.
                var pc = Properties;
                // When SetProperty returns true, the cache built from the old collection is
                // dropped and the change handler moves to the new collection. Without detaching,
                // edits to a discarded collection would keep clearing this entity's cache. Without
                // attaching, adds or removals in the new one would leave stale lookups.
                if (SetProperty(value)) {
                    m_propCacheByName = null;
                    if (pc != null)
                        pc.CollectionChanged -= PropertiesCollectionChanged;
                    if (value != null)
                        value.CollectionChanged += PropertiesCollectionChanged;
                } 
            }
        }

        /// <summary>
        /// Any add, remove, replace, move or reset in Properties drops the name cache. Changing a
        /// property's FieldName in place does not raise CollectionChanged, so it does not refresh
        /// the cache.
        /// </summary>
        private void PropertiesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            m_propCacheByName = null;
        }

        /// <summary>
        /// Returns every property whose FieldName equals fieldName, building the cache under a lock
        /// on this entity on first use. For example, FieldNames A, B, A give {A: [first, third], B:
        /// [second]}, so GetProperties("A") yields two items in collection order. A name that is
        /// not present gives an empty array.
        /// </summary>
        public IEnumerable<ERPEntityPropertyBase> GetProperties(string fieldName) {
            lock (this) {
                if (m_propCacheByName == null) {
                    var pc = Properties;
                    // A null collection returns an empty array without caching anything, so the
                    // next call checks Properties again.
                    if (pc == null)
                        return new ERPEntityPropertyBase[0];
                    // ToDictionary throws on a null key, so every property needs a non-null
                    // FieldName here. Duplicate names are fine because GroupBy gathers them into
                    // one array first.
                    m_propCacheByName = pc.GroupBy(p => p.FieldName)
                                         .ToDictionary(k => k.Key, v => v.ToArray());
                }
            }
            // fieldName must not be null, since ContainsKey rejects a null key.
            if (!m_propCacheByName.ContainsKey(fieldName))
                return new ERPEntityPropertyBase[0];
            return m_propCacheByName[fieldName];
        }
        /// <summary>
        /// Same lookup as the non-generic overload and shares its cache. OfType&lt;T&gt; then keeps
        /// only items of type T, so a name holding mixed property kinds returns a subset, and a
        /// name with no T items returns an empty sequence.
        /// </summary>
        public IEnumerable<T> GetProperties<T>(string fieldName) where T : ERPEntityPropertyBase{
            lock(this){
                if (m_propCacheByName == null) {
                    var pc = Properties;
                    if (pc == null)
                        return new T[0];
                    m_propCacheByName = pc.GroupBy(p => p.FieldName)
                                         .ToDictionary(k => k.Key, v => v.ToArray());
                }
            }
            if (!m_propCacheByName.ContainsKey(fieldName))
                return new T[0];
            return m_propCacheByName[fieldName].OfType<T>();
        }

        /// <summary>
        /// Builds a new entity with each metadata property assigned through its setter. When
        /// Properties is set, the clone gets a fresh collection of item clones, so adding or
        /// removing items on the clone leaves the source's collection untouched. The clone's own
        /// Properties setter attaches its change handler.
        /// </summary>
        public ERPEntity Clone() {
            ERPEntity clone = new ERPEntity();
            clone.Id = Id;
            clone.Created = Created;
            clone.CreatedBy = CreatedBy;
            clone.CreatedByDisplay = CreatedByDisplay;
            clone.CreatedOnBehalfOf = CreatedOnBehalfOf;
            clone.CreatedOnBehalfOfDisplay = CreatedOnBehalfOfDisplay;
            clone.Modified = Modified;
            clone.ModifiedBy = ModifiedBy;
            clone.ModifiedByDisplay = ModifiedByDisplay;
            clone.ModifiedOnBehalfOf = ModifiedOnBehalfOf;
            clone.ModifiedOnBehalfOfDisplay = ModifiedOnBehalfOfDisplay;
            clone.Archived = Archived;
            clone.ArchivedBy = ArchivedBy;
            clone.ArchivedByDisplay = ArchivedByDisplay;
            clone.ArchivedOnBehalfOf = ArchivedOnBehalfOf;
            clone.ArchivedOnBehalfOfDisplay = ArchivedOnBehalfOfDisplay;
            clone.ExpirationDate = ExpirationDate;
            clone.State = State;
            clone.ExtendedInfo = ExtendedInfo;
            clone.LockedBy = LockedBy;
            clone.ActionReference = ActionReference;
            clone.ReferenceState = ReferenceState;
            clone.ReferenceChangeReference = ReferenceChangeReference;
            clone.__PrivateData = __PrivateData;
            // If the source has no collection, the clone's Properties is never assigned.
            if (Properties != null)
                clone.Properties = new ObservableCollection<ERPEntityPropertyBase>(Properties.Select(p => p.Clone()));
            return clone;
        }
    }
}
