using MelnoTec.DMS.ClientPlugin.API;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Defines a configuration item that can be represented in the ERP configuration tab
    /// </summary>
    public class ConfigurationItem : ViewModelBase ,IConfigItem
    {
        /// <summary>
        /// Internal event
        /// </summary>
        private EventHandler UpdateItemI;

        /// <summary>
        /// Event occures after data has changed
        /// </summary>
        public event EventHandler UpdateItem
        {
            // The explicit accessors keep the delegate field private so only this class can raise
            // the event, through RaiseUpdateItem.
            add { UpdateItemI += value; }
            remove { UpdateItemI -= value; }
        }

        /// <summary>
        /// <see cref="ChildItems"/>
        /// </summary>
        private readonly ObservableCollection<IConfigItem> m_childItems;

        /// <summary>
        /// Initializes a new instance
        /// </summary>
        internal ConfigurationItem()
        {
            // Base items own a fixed child list; the generic subclass overrides ChildItems and
            // does not use this list.
            m_childItems = new ObservableCollection<IConfigItem>();
        }

        /// <see cref="IConfigItem.ChildItems"/>
        public virtual ObservableCollection<IConfigItem> ChildItems
        {
            get { return m_childItems; }
        }

        /// <see cref="IConfigItem.ImageName"/>
        public string ImageName
        {
            // GetValue and SetValue store the value by property name and raise change
            // notifications, so bound tree nodes update when the value is set.
            get { return GetValue<string>(); }
            internal set { SetValue(value); }
        }

        /// <see cref="IConfigItem.Id"/>
        public string Id
        {
            get { return GetValue<string>(); }
            internal set { SetValue(value); }
        }

        /// <summary>
        /// Is called when the user interface requests a refresh of the item
        /// </summary>
        public virtual void Reload()
        { }



        /// <see cref="IConfigItem.Name"/>
        public string Name
        {
            get { return GetValue<string>(); }
            internal set { SetValue(value); }
        }

        /// <see cref="IConfigItem.SortIndex"/>
        public int SortIndex
        {
            get { return GetValue<int>(); }
            internal set { SetValue(value); }
        }

        /// <see cref="IConfigItem.ControlWrapper"/>
        public virtual IConfigItemControlWrapper ControlWrapper
        {
            get { return GetValue<IConfigItemControlWrapper>(); }
            // Set once per item by derived classes; assigning it notifies the bound user interface
            // that the embedded view changed.
            internal set { SetValue(value); }
        }

        /// <summary>
        /// Calls <see cref="UpdateItemI"/>
        /// </summary>
        internal void RaiseUpdateItem()
        {
            // The event is raised with null event args; handlers must not rely on the args.
            UpdateItemI?.Invoke(this, null);
        }
    }

    /// <summary>
    /// Represents a Configuration-Item that holds child items
    /// </summary>
    /// <typeparam name="T">The type the <see cref="LinkedCollectionBase{T, U}"/> holds</typeparam>
    /// <typeparam name="U">The type of the <see cref="ConfigurationItem"/> the LinkedList-Item</typeparam>
    abstract class ConfigurationItem<T, U> : ConfigurationItem where T : class where U : ConfigurationItem
    {
        /// <summary>
        /// <see cref="GetCollection"/>
        /// </summary>
        LinkedCollectionConfigItem<T, U> m_collection;

        /// <summary>
        /// Gets the parent item holding all required <see cref="ConfigurationItem"/>s
        /// </summary>
        /// <returns></returns>
        protected abstract LinkedCollectionConfigItem<T, U> GetCollection();

        /// <summary>
        /// Initializes a new item
        /// </summary>
        public ConfigurationItem()
            : base()
        {
            // GetCollection is an abstract call from the base constructor, so overrides run before
            // the derived constructor body and cannot depend on fields it assigns.
            m_collection = GetCollection();
        }




        /// <see cref="ConfigurationItem.ChildItems"/>
        public override ObservableCollection<IConfigItem> ChildItems
        {
            // Children come from the linked collection, so they always mirror the last collection
            // passed to ChangeCollection.
            get { return m_collection.Collection; }
        }

        /// <summary>
        /// Changes the data-source-collection and all required child-items
        /// </summary>
        /// <param name="collection"></param>
        public void ChangeCollection(IEnumerable<T> collection)
        {
            m_collection.ChangeCollection(collection);
        }
    }
}
