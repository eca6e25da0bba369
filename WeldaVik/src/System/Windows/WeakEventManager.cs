// Stand-in for WindowsBase's System.Windows.WeakEventManager<TEventSource, TEventArgs> (not the
// real class): Mono's WindowsBase lacks it, and DmsSessionManager subscribes to the ERP
// connection's notifications through it. Adds and removes the handler on the named event.
using System;
using System.Reflection;

namespace System.Windows
{
    internal static class WeakEventManager<TEventSource, TEventArgs> where TEventArgs : EventArgs
    {
        public static void AddHandler(TEventSource source, string eventName, EventHandler<TEventArgs> handler)
        {
            Event(eventName).AddEventHandler(source, Convert(eventName, handler));
        }

        public static void RemoveHandler(TEventSource source, string eventName, EventHandler<TEventArgs> handler)
        {
            Event(eventName).RemoveEventHandler(source, Convert(eventName, handler));
        }

        private static EventInfo Event(string eventName)
        {
            return typeof(TEventSource).GetEvent(eventName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }

        private static Delegate Convert(string eventName, EventHandler<TEventArgs> handler)
        {
            return Delegate.CreateDelegate(Event(eventName).EventHandlerType, handler.Target, handler.Method);
        }
    }
}
