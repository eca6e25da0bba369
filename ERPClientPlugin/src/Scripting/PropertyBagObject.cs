/*
 * Wraps a value of type T behind a single Value property whose reads and writes pass through
 * overridable ConvertGet and ConvertSet hooks, and the setter rejects writes on read-only
 * instances before any hook runs. One subclass supplies the hooks as delegates and is read-only
 * exactly when no setter delegate is given. The other reads and writes a reflected property on a
 * stored target object and is always writable.
 */
using System;
using System.Reflection;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scripting
{
    public abstract class PropertyBagObjectBase<T> : IPropertyBagObject
    {
        private readonly bool _isReadOnly;
        private T _object;

        public PropertyBagObjectBase(T obj, bool isReadOnly)
        {
            Object = obj;
            _isReadOnly = isReadOnly;
        }

        public bool IsReadOnly => _isReadOnly;

        public T Object
        {
            get { return _object; }
            protected set { _object = value; }
        }

        protected virtual object ConvertGet()
        {
            return Object;
        }

        /// <summary>
        /// Writes are discarded unless a subclass overrides this.
        /// </summary>
        protected virtual void ConvertSet(object value)
        {
        }

        public object Value
        {
            get { return ConvertGet(); }
            set
            {
                if (IsReadOnly)
                    throw new InvalidOperationException("You cannot set arguments");

                ConvertSet(value);
            }
        }
    }

    public class PropertyBagObject<T> : PropertyBagObjectBase<T>
    {
        private Func<T, object> _convertGet;
        private Action<T, object> _convertSet;

        /// <summary>
        /// Passing no convertSet makes the instance read-only, so setting Value throws
        /// InvalidOperationException instead of doing nothing.
        /// </summary>
        public PropertyBagObject(T o, Func<T, object> convertGet, Action<T, object> convertSet = null) :
            base(o, convertSet == null)
        {
            _convertGet = convertGet;
            _convertSet = convertSet;
        }

        protected override object ConvertGet()
        {
            return _convertGet(Object);
        }

        protected override void ConvertSet(object value)
        {
            _convertSet?.Invoke(Object, value);
        }
    }

    public class PropertyInfoPropertyBagObject : PropertyBagObjectBase<PropertyInfo>
    {
        private object _callee;

        /// <summary>
        /// Always writable; PropertyInfo.SetValue throws if the property has no setter or the
        /// value's type does not fit.
        /// </summary>
        public PropertyInfoPropertyBagObject(PropertyInfo prop, object callee) : base(prop, false)
        {
            _callee = callee;
        }

        protected override object ConvertGet()
        {
            return Object.GetValue(_callee);
        }

        protected override void ConvertSet(object value)
        {
            Object.SetValue(_callee, value);
        }
    }
}
