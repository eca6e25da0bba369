using System;
using System.Reflection;

namespace MelnoTec.Common
{
    public static class EventHandlerExt
    {
        public static void Raise(this EventHandler handler, object sender)
        {
            Raise(handler, sender, EventArgs.Empty);
        }

        public static void Raise(this EventHandler handler, object sender, EventArgs e)
        {
            handler?.Invoke(sender, e);
        }

        public static void Raise<T>(this EventHandler<T> handler, object sender, T e)
        {
            handler?.Invoke(sender, e);
        }

        /// <summary>
        /// Returns a handler that holds the target of eventHandler only weakly. Once the target
        /// has been collected, the next event calls unregister with the returned handler.
        /// </summary>
        public static EventHandler<E> MakeWeak<E>(EventHandler<E> eventHandler, UnregisterDelegate<EventHandler<E>> unregister) where E : EventArgs
        {
            if (eventHandler == null)
                throw new ArgumentNullException(nameof(eventHandler));
            // A static method or a null target leaves no instance to hold weakly.
            if (eventHandler.Method.IsStatic || eventHandler.Target == null)
                throw new ArgumentException("Only instance methods are supported.", nameof(eventHandler));

            return new WeakEventHandler<E>(eventHandler, unregister).Handler;
        }

        private sealed class WeakEventHandler<E> : IWeakEventHandler<E> where E : EventArgs
        {
            private readonly WeakReference m_target;
            private readonly MethodInfo m_method;
            private UnregisterDelegate<EventHandler<E>> m_unregister;
            private readonly EventHandler<E> m_handler;

            public WeakEventHandler(EventHandler<E> eventHandler, UnregisterDelegate<EventHandler<E>> unregister)
            {
                // Only the target is held weakly. The method is kept strongly.
                m_target = new WeakReference(eventHandler.Target);
                m_method = eventHandler.Method;
                m_unregister = unregister;
                // Stored once so that unregister receives the same delegate that was subscribed.
                // Whoever holds this delegate keeps this object alive, but not the target.
                m_handler = Invoke;
            }

            public EventHandler<E> Handler
            {
                get { return m_handler; }
            }

            private void Invoke(object sender, E e)
            {
                // Read into a local so that the target cannot be collected between the check and
                // the call. A new delegate is created by reflection on every event.
                object target = m_target.Target;
                if (target != null)
                {
                    ((EventHandler<E>)Delegate.CreateDelegate(typeof(EventHandler<E>), target, m_method))(sender, e);
                }
                else if (m_unregister != null)
                {
                    m_unregister(m_handler);
                    // Cleared so unregister runs only once. Later events, or those with no
                    // unregister given, do nothing after the target is gone.
                    m_unregister = null;
                }
            }
        }
    }
}
