/*
 * Holds PushBinding items that are bound to one target DependencyObject. When the collection is
 * created with a target, each item added later gets SetupTargetBinding called with that target.
 * The parameterless constructor subscribes to nothing, so items added to such a collection are
 * never set up.
 */
using System;
using System.Collections.Specialized;
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    public class PushBindingCollection : System.Windows.FreezableCollection<PushBinding>
    {
        public PushBindingCollection()
        {
        }

        public PushBindingCollection(DependencyObject targetObject)
        {
            TargetObject = targetObject;

            ((INotifyCollectionChanged)this).CollectionChanged += new NotifyCollectionChangedEventHandler(CollectionChanged);
            
        }

        /// <summary>
        /// Only Add is handled. Removing or replacing items does not undo a setup that was already
        /// done.
        /// </summary>
        private void CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (PushBinding itemForBehavior in e.NewItems)
                {
                    itemForBehavior.SetupTargetBinding(TargetObject);
                }
            }
        }

        public DependencyObject TargetObject { get; private set; }
    }
}
