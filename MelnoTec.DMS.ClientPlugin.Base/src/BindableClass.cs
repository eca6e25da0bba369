/*
 * Keeps property values in a private dictionary keyed by property name and raises PropertyChanged
 * so bindings can follow them. A name comes either from a plain string or from a lambda such as ()
 * => Title, which GetPropertyNameFast reduces to its member name. Getters return the stored value,
 * or default(T) when nothing was stored under that name. Setters compare the new value with the
 * stored one, or with default(T) if none, and only store it and raise the event when the two
 * differ.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.Base
{
    public abstract class BindableClass : INotifyPropertyChanged
    {
        public static string GetPropertyName<T>(Expression<Func<T>> expression)
        {
            return GetPropertyNameFast(expression);
        }

        /// <summary>
        /// Only a lambda whose body is a plain member access is accepted. A field whose name starts
        /// with "$VB$Local_" has those 10 characters removed, so "$VB$Local_Title" yields "Title".
        /// </summary>
        internal static string GetPropertyNameFast(LambdaExpression expression)
        {
            MemberExpression memberEx = expression.Body as MemberExpression;

            // A body such as () => GetTitle() is a method call, not a MemberExpression, and ends
            // up here.
            if (memberEx == null)
                throw new ArgumentException("expression is not a valid non-static property expression");
            var mi = memberEx.Member;
            if (mi.MemberType == MemberTypes.Field &&
                mi.Name != null &&
                mi.Name.StartsWith("$VB$Local_"))
            {
                return mi.Name.Substring(10);
            }
            else
            {
                return mi.Name;
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Backing store for every property routed through GetProperty/SetProperty; a missing key
        /// reads as default(T).
        /// </summary>
        private Dictionary<string, object> _values = new Dictionary<string, object>();

        protected BindableClass()
        {

        }

        protected T GetProperty<T>(Expression<Func<T>> expression)
        {
            string name = GetPropertyName(expression);
            object value;
            if (_values.TryGetValue(name, out value))
            {
                // The cast assumes the value was stored under this name with a compatible type; a
                // different type makes the cast throw.
                return (T)value;
            }
            else
            {
                return default(T);
            }
        }

        protected T GetProperty<T>(string name)
        {
            object value;
            if (_values.TryGetValue(name, out value))
            {
                return (T)value;
            }
            else
            {
                return default(T);
            }
        }

        protected bool SetProperty<T>(Expression<Func<T>> expression, T value)
        {
            string name = GetPropertyName(expression);
            T comparevalue = default(T);
            object outvalue;
            if (_values.TryGetValue(name, out outvalue))
                comparevalue = (T)outvalue;

            // On a fresh object, setting a property to its default (e.g. 0 or null) matches
            // default(T), so it returns false, stores nothing and raises nothing.
            if (object.Equals(comparevalue, value))
                return false;

            _values[name] = value;
            RaisePropertyChanged(name);
            return true;
        }

        /// <summary>
        /// Shares the dictionary with the expression overload, so a string equal to the member name
        /// reads and writes the same slot.
        /// </summary>
        protected bool SetProperty<T>(string propName, T value)
        {
            T comparevalue = default(T);
            object outvalue;
            if (_values.TryGetValue(propName, out outvalue))
                comparevalue = (T)outvalue;

            if (object.Equals(comparevalue, value))
                return false;

            _values[propName] = value;
            RaisePropertyChanged(propName);
            return true;
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> expression)
        {
            RaisePropertyChanged(GetPropertyName(expression));
        }

        protected void RaisePropertiesChanged(params string[] propertyNames)
        {
            // An empty property name is the INotifyPropertyChanged convention for "all properties
            // changed", used when no names are passed.
            if (propertyNames == null || propertyNames.Length == 0)
            {
                RaisePropertyChanged(string.Empty);
            }
            else
            {
                foreach (string x in propertyNames)
                    RaisePropertyChanged(x);
            }
        }
    }
}
