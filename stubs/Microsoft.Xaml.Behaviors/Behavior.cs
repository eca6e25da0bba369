// Stand-in for Microsoft.Xaml.Behaviors: the base class of a behavior, which is attached to one element of type T
// and told when it is attached and detached.
using System;
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>A piece of behavior attached to one element.</summary>
    public abstract class Behavior<T> : DependencyObject where T : DependencyObject
    {
        /// <summary>The element the behavior is attached to; null while detached.</summary>
        protected T AssociatedObject { get; private set; }

        /// <summary>Attaches the behavior to the element.</summary>
        public void Attach(DependencyObject dependencyObject)
        {
            if (ReferenceEquals(dependencyObject, AssociatedObject))
                return;
            if (AssociatedObject != null)
                throw new InvalidOperationException("The behavior is attached to another element already.");
            if (!(dependencyObject is T element))
                throw new InvalidOperationException("The behavior can only be attached to a " + typeof(T).Name + ".");
            AssociatedObject = element;
            OnAttached();
        }

        /// <summary>Detaches the behavior from its element.</summary>
        public void Detach()
        {
            if (AssociatedObject == null)
                return;
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }
}
