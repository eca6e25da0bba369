// Stand-in for DevExpress (DevExpress.Mvvm.UI.Interactivity): behaviors attached to elements through
// Interaction.Behaviors, and ServiceBase, the behavior that registers itself as a service of the view model
// found in the element's DataContext.
using System;
using System.Windows;
using System.Windows.Media.Animation;
using DevExpress.Mvvm.UI.Interactivity;

namespace DevExpress.Mvvm.UI.Interactivity
{
    public abstract class Behavior : Animatable
    {
        readonly Type associatedType;
        DependencyObject associatedObject;

        protected Behavior(Type associatedType)
        {
            this.associatedType = associatedType;
        }

        protected Type AssociatedType => associatedType;

        public DependencyObject AssociatedObject => associatedObject;

        public bool IsAttached => associatedObject != null;

        public void Attach(DependencyObject obj)
        {
            if (obj == associatedObject)
                return;
            if (associatedObject != null)
                throw new InvalidOperationException("This behavior is already attached to another object.");
            if (obj != null && !associatedType.IsInstanceOfType(obj))
                throw new InvalidOperationException("The behavior cannot be attached to an object of type " + obj.GetType());
            associatedObject = obj;
            OnAttached();
        }

        public void Detach()
        {
            if (associatedObject == null)
                return;
            OnDetaching();
            associatedObject = null;
        }

        protected virtual void OnAttached() { }
        protected virtual void OnDetaching() { }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior() : base(typeof(T)) { }

        public new T AssociatedObject => (T)base.AssociatedObject;
    }

    public sealed class BehaviorCollection : FreezableCollection<Behavior>
    {
        DependencyObject owner;

        internal BehaviorCollection() : base()
        {
            ((System.Collections.Specialized.INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        internal void Attach(DependencyObject obj)
        {
            owner = obj;
            foreach (var behavior in this)
                behavior.Attach(obj);
        }

        void OnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (owner == null)
                return;
            if (e.OldItems != null)
                foreach (Behavior behavior in e.OldItems)
                    behavior.Detach();
            if (e.NewItems != null)
                foreach (Behavior behavior in e.NewItems)
                    behavior.Attach(owner);
        }

        protected override Freezable CreateInstanceCore() => new BehaviorCollection();
    }
}

namespace DevExpress.Mvvm.UI
{
    public static class Interaction
    {
        public static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("BehaviorsInternal", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null));

        public static BehaviorCollection GetBehaviors(DependencyObject d)
        {
            var behaviors = (BehaviorCollection)d.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection();
                d.SetValue(BehaviorsProperty, behaviors);
                behaviors.Attach(d);
            }
            return behaviors;
        }
    }

    public abstract class ServiceBase : Behavior<FrameworkElement>
    {
        ISupportServices registeredIn;

        public bool YieldToParent { get; set; }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.DataContextChanged += OnDataContextChanged;
            Register(AssociatedObject.DataContext);
        }

        protected override void OnDetaching()
        {
            AssociatedObject.DataContextChanged -= OnDataContextChanged;
            Unregister();
            base.OnDetaching();
        }

        void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Unregister();
            Register(e.NewValue);
        }

        void Register(object dataContext)
        {
            registeredIn = dataContext as ISupportServices;
            registeredIn?.ServiceContainer.RegisterService(this, YieldToParent);
        }

        void Unregister()
        {
            registeredIn?.ServiceContainer.UnregisterService(this);
            registeredIn = null;
        }
    }
}
