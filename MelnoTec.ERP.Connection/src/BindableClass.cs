using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Collections.Concurrent;

namespace MelnoTec.ERP.Connection
{
    /// <summary>
    /// supports property change notification in a generic manner.
    /// </summary>
    public abstract class BindableClass : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised when a property on this object has a new value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Holds property values by name. Concurrent access to this map does not throw, but a get
        /// followed by a set is not atomic, and PropertyChanged is raised on the thread that calls
        /// the setter.
        /// </summary>
        private ConcurrentDictionary<string, object> m_propertyValues = new ConcurrentDictionary<string, object>();

        protected BindableClass() { }

        /// <summary>
        /// returns a property.
        /// </summary>
        /// <typeparam name="T">Type (will automatically be deducted by the compiler)</typeparam>
        /// <param name="name">name of the property (will automatically be deducted by the compiler)</param>
        protected T GetProperty<T>([CallerMemberName]string name = null)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            object val;
            // The cast throws InvalidCastException when a property name was stored with a
            // different T; each name must always be used with the same type.
            if (m_propertyValues.TryGetValue(name, out val))
                return (T)val;

            // A property that was never set returns default(T), e.g. 0 or null, and no value is
            // stored for it.
            return default(T);
        }

        /// <summary>
        /// Sets the value of a property to the specified value..
        /// </summary>
        /// <typeparam name="T">Type (will automatically be deducted by the compiler)</typeparam>
        /// <param name="value">value to set the property to</param>
        /// <param name="propName">name of the property (will automatically be deducted by the compiler)</param>
        /// <returns>true, if the property was actually changed as the new value is different than the current value</returns>
        protected bool SetProperty<T>(T value, [CallerMemberName()]string propName = null)
        {
            if (propName == null)
                throw new ArgumentNullException("name");

            // When nothing is stored yet, the value is compared with default(T), so setting a
            // fresh property to its default returns false and raises no event.
            T currentValue = default(T);

            object val;
            if (m_propertyValues.TryGetValue(propName, out val))
                currentValue = (T)val;

            // Object.Equals uses value equality, so assigning an equal but separate instance does
            // not raise PropertyChanged.
            if (Object.Equals(currentValue, value))
                return false;

            // The value is stored before the event is raised, so handlers that read the property
            // see the new value.
            m_propertyValues[propName] = value;

            RaisePropertyChanged(propName);

            return true;
        }

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="propertyName">name of property that has changed.</param>
        protected void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event for all specified property names.
        /// </summary>
        /// <param name="propertyNames">name of properties that have changed.</param>
        protected void RaisePropertiesChanged(params string[] propertyNames)
        {
            // An empty property name tells data-binding listeners that every property has changed.
            if (propertyNames == null || propertyNames.Length == 0)
            {
                RaisePropertyChanged(string.Empty);
                return;
            }

            foreach(var propertyName in propertyNames)
                RaisePropertyChanged(propertyName);
        }
    }

}
//BindableClass.cs
