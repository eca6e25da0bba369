/*
 * Keeps a named property of one INotifyPropertyChanged object in step with a property of another,
 * in one or both directions, without keeping either object alive. BindProperty creates a binding.
 * Its constructor finds both properties by reflection, copies the current value once, subscribes
 * through PropertyChangedEventManager and records the binding in a static list. Change handlers
 * copy values through an optional IValueConverter and a type fallback. Once either object has been
 * collected, the next event or UnbindProperty scan calls Destroy, which drops the handlers and the
 * list entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Data;

namespace MelnoTec.Common.WPF
{
    public class ModelBinding
    {
        #region Class vars
        /// <summary>
        /// Both ends are held weakly so a binding never keeps its objects alive; every use first
        /// resolves them with TryGetTarget and treats a missing target as a dead binding.
        /// </summary>
        private WeakReference<INotifyPropertyChanged> m_srcWeak;
        private WeakReference<INotifyPropertyChanged> m_dstWeak;
        private IValueConverter m_converter;
        private object m_converterParameter;
        private ModelBindingDirection m_dir;
        /// <summary>
        /// Resolved once in the constructor; their Name values are reused as the property filter
        /// when handlers are removed and when incoming events are checked.
        /// </summary>
        private PropertyInfo m_srcProp;
        private PropertyInfo m_dstProp;

        /// <summary>
        /// Guards m_bindings. Destroy takes it too, which works from inside UnbindProperty because
        /// Monitor locks are reentrant on the same thread.
        /// </summary>
        private static object m_linkedlocker = new object();
        /// <summary>
        /// Holds a strong reference to every live binding. The weak event manager holds handler
        /// targets weakly, so without this entry a binding could be collected while both ends are
        /// still alive.
        /// </summary>
        private static LinkedList<ModelBinding> m_bindings = new LinkedList<ModelBinding>();
        #endregion Class vars

        #region Constructor
        /// <summary>
        /// Private: bindings are created only through BindProperty, and afterwards the instance is
        /// reachable only through m_bindings.
        /// </summary>
        private ModelBinding(
            INotifyPropertyChanged source, 
            string property,
            INotifyPropertyChanged destination, 
            string dstProperty = null, 
            ModelBindingDirection direction = ModelBindingDirection.TwoWay, 
            IValueConverter converter = null, 
            object converterParameter = null)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            if (destination == null)
                throw new ArgumentNullException("destination");
            if (string.IsNullOrWhiteSpace(property))
                throw new ArgumentException("property");
            // A blank destination name falls back to the source name, so BindProperty(a, "Name",
            // b) binds a.Name to b.Name.
            if (string.IsNullOrWhiteSpace(dstProperty))
                dstProperty = property;

            // Lookup is by exact, case-sensitive name among public instance properties, including
            // inherited ones; a missing property throws ArgumentException before any state is
            // stored or handler registered.
            m_srcProp = source.GetType()
                .GetProperty(property, BindingFlags.Public | BindingFlags.FlattenHierarchy | BindingFlags.Instance);
            if (m_srcProp == null)
                throw new ArgumentException("Property '" + property + "' not found in " + source.GetType().Name + ".");

            m_dstProp = destination.GetType()
                .GetProperty(dstProperty, BindingFlags.Public | BindingFlags.FlattenHierarchy | BindingFlags.Instance);

            if (m_dstProp == null)
                throw new ArgumentException("Property '" + dstProperty + "' not found in " + destination.GetType().Name + ".");

            m_srcWeak = new WeakReference<INotifyPropertyChanged>(source);
            m_dstWeak = new WeakReference<INotifyPropertyChanged>(destination);
            m_dir = direction;
            m_converter = converter;
            m_converterParameter = converterParameter;

            // Initial sync: TwoWay and SrcToDst push the source value to the destination, while
            // DstToSrc pulls the destination value into the source. With a.Count = 3 and b.Count =
            // 0, a TwoWay bind leaves both at 3.
            switch (m_dir)
            {
                case ModelBindingDirection.TwoWay:
                case ModelBindingDirection.SrcToDst:
                    {
                        SrcToDst(source, destination);
                        break;
                    }
                case ModelBindingDirection.DstToSrc:
                    {
                        DstToSrc(source, destination);
                        break;
                    }

            }

            if (m_dir == ModelBindingDirection.TwoWay || m_dir == ModelBindingDirection.SrcToDst)
            {
                // The property name limits which notifications reach the handler; the handlers
                // still compare e.PropertyName themselves before copying.
                PropertyChangedEventManager.AddHandler(source, OnSrcPropertyChanged, property);
            }

            if (m_dir == ModelBindingDirection.TwoWay || m_dir == ModelBindingDirection.DstToSrc)
            {
                PropertyChangedEventManager.AddHandler(destination, OnDstPropertyChanged, dstProperty);
            }

            lock (m_linkedlocker)
            {
                m_bindings.AddLast(this);
            }
        }
        #endregion Constructor

        #region BindUnBind Functions
        /// <summary>
        /// Unsubscribes only from ends that are still alive, then removes the binding from
        /// m_bindings, after which nothing here keeps it reachable.
        /// </summary>
        public void Destroy()
        {
            INotifyPropertyChanged source; m_srcWeak.TryGetTarget(out source);
            if (source != null)
            {
                if (m_dir == ModelBindingDirection.TwoWay || m_dir == ModelBindingDirection.SrcToDst)
                {
                    // Removes by m_srcProp.Name, which equals the name used at registration
                    // because the lookup was case-sensitive.
                    PropertyChangedEventManager.RemoveHandler(source, OnSrcPropertyChanged, m_srcProp.Name);
                }
            }

            INotifyPropertyChanged destination; m_dstWeak.TryGetTarget(out destination);
            if (destination != null)
            {
                if (m_dir == ModelBindingDirection.TwoWay || m_dir == ModelBindingDirection.DstToSrc)
                {
                    PropertyChangedEventManager.RemoveHandler(destination, OnDstPropertyChanged, m_dstProp.Name);
                }
            }

            lock (m_linkedlocker)
            {
                m_bindings.Remove(this);
            }
        }

        /// <summary>
        /// Copies source to destination: read, optionally Convert, then store. A null result
        /// becomes the default of a value type, e.g. 0 for an int property. A value of an
        /// assignable type is stored as is. Anything else goes through Convert.ChangeType, so the
        /// string "42" becomes 42 for an int target, while an unconvertible value throws.
        /// </summary>
        private void SrcToDst(INotifyPropertyChanged src, INotifyPropertyChanged dst)
        {
            object value = m_srcProp.GetValue(src);
            if (m_converter != null)
                value = m_converter.Convert(value, m_dstProp.PropertyType, m_converterParameter, System.Threading.Thread.CurrentThread.CurrentCulture);
            if (value == null)
            {
                if (m_dstProp.PropertyType.IsValueType)
                    m_dstProp.SetValue(dst, Activator.CreateInstance(m_dstProp.PropertyType));
                else
                    m_dstProp.SetValue(dst, null);
            }
            else if (m_dstProp.PropertyType.IsAssignableFrom(value.GetType()))
                m_dstProp.SetValue(dst, value);
            else
                m_dstProp.SetValue(dst, Convert.ChangeType(value, m_dstProp.PropertyType));
        }

        /// <summary>
        /// Mirror of SrcToDst in the other direction, using ConvertBack with the source property
        /// type as the target type.
        /// </summary>
        private void DstToSrc(INotifyPropertyChanged src, INotifyPropertyChanged dst)
        {
            object value = m_dstProp.GetValue(dst);
            if (m_converter != null)
                value = m_converter.ConvertBack(value, m_srcProp.PropertyType, m_converterParameter, System.Threading.Thread.CurrentThread.CurrentCulture);
            if (value == null)
                if (m_srcProp.PropertyType.IsValueType)
                    m_srcProp.SetValue(src, Activator.CreateInstance(m_srcProp.PropertyType));
                else
                    m_srcProp.SetValue(src, null);
            else if (m_srcProp.PropertyType.IsAssignableFrom(value.GetType()))
                m_srcProp.SetValue(src, value);
            else
                m_srcProp.SetValue(src, Convert.ChangeType(value, m_srcProp.PropertyType));
        }

        /// <summary>
        /// Returns nothing; the binding stays alive through m_bindings until UnbindProperty or a
        /// collected end destroys it.
        /// </summary>
        public static void BindProperty(INotifyPropertyChanged source, string property, INotifyPropertyChanged destination, string dstProperty = null, ModelBindingDirection direction = ModelBindingDirection.TwoWay, IValueConverter converter = null, object converterParameter = null)
        {
            new ModelBinding(source, property, destination, dstProperty, direction, converter, converterParameter);
        }

        /// <summary>
        /// A null source or destination acts as a wildcard, as does a null or empty property name;
        /// when both ends are null the call does nothing.
        /// </summary>
        public static void UnbindProperty(INotifyPropertyChanged source, string property, INotifyPropertyChanged destination = null)
        {
            if (source == null && destination == null)
                return;

            lock (m_linkedlocker)
            {
                LinkedListNode<ModelBinding> cur = m_bindings.First;
                LinkedListNode<ModelBinding> last;
                while (cur != null)
                {
                    last = cur;
                    // cur is advanced before Destroy can remove the current node, so the walk
                    // continues past removed nodes.
                    cur = cur.Next;

                    INotifyPropertyChanged src; last.Value.m_srcWeak.TryGetTarget(out src);
                    INotifyPropertyChanged dst; last.Value.m_dstWeak.TryGetTarget(out dst);

                    // A binding whose source or destination has been collected is destroyed during
                    // the scan, whatever the match arguments are.
                    if (src == null || dst == null)
                    {
                        last.Value.Destroy();
                        continue;
                    }

                    // First match: the binding's source is the given source, and property names
                    // its source property.
                    if ((src == source || source == null)
                        && (string.IsNullOrEmpty(property) || property == last.Value.m_srcProp.Name)
                        && (dst == destination || destination == null))
                    {
                        last.Value.Destroy();
                    }
                    else if ((src == destination || destination == null)
                        && (string.IsNullOrEmpty(property) || property == last.Value.m_dstProp.Name)
                        && (dst == source || source == null))
                    {
                        last.Value.Destroy();
                    }
                }
            }
        }
        #endregion BindUnBind Functions

        #region Event Functions
        /// <summary>
        /// A notification that arrives after an end has been collected tears the binding down
        /// instead of copying.
        /// </summary>
        private void OnSrcPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            INotifyPropertyChanged src; m_srcWeak.TryGetTarget(out src);
            INotifyPropertyChanged dst; m_dstWeak.TryGetTarget(out dst);
            if(src == null || dst == null)
            {
                Destroy();
                return;
            }

            // The name check skips changes to other properties; the direction check matches the
            // subscription made in the constructor.
            if(e.PropertyName == m_srcProp.Name && (m_dir == ModelBindingDirection.TwoWay || m_dir == ModelBindingDirection.SrcToDst))
            {
                SrcToDst(src, dst);
            }
        }

        /// <summary>
        /// Destination-side counterpart of OnSrcPropertyChanged, copying back through DstToSrc.
        /// </summary>
        private void OnDstPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            INotifyPropertyChanged src; m_srcWeak.TryGetTarget(out src);
            INotifyPropertyChanged dst; m_dstWeak.TryGetTarget(out dst);
            if (src == null || dst == null)
            {
                Destroy();
                return;
            }

            if (e.PropertyName == m_dstProp.Name && (m_dir == ModelBindingDirection.TwoWay || m_dir == ModelBindingDirection.DstToSrc))
            {
                DstToSrc(src, dst);
            }
        }
        #endregion Event Functions
    }

    /// <summary>
    /// Extension methods for easy model binding
    /// </summary>
    public static class ModelBindingExtensions
    {
        /// <summary>
        /// Binds property of this source to destination.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="property"></param>
        /// <param name="destination"></param>
        /// <param name="dstProperty">if null will match source property name. Will still throw error is it can't find it.</param>
        /// <param name="direction"></param>
        /// <param name="converter"></param>
        /// <param name="converterParameter"></param>
        public static void BindProperty(this INotifyPropertyChanged source, string property, INotifyPropertyChanged destination, string dstProperty = null, ModelBindingDirection direction = ModelBindingDirection.TwoWay, IValueConverter converter = null, object converterParameter = null)
        {
            ModelBinding.BindProperty(source, property, destination, dstProperty, direction, converter, converterParameter);
        }

        /// <summary>
        /// Unbinds Binding from this source to destination.
        /// </summary>
        /// <param name="source">Can be null to match with all sources</param>
        /// <param name="property">Can be null to match with all properties</param>
        /// <param name="destination">Can be null to match with all destinations</param>
        public static void UnbindProperty(this INotifyPropertyChanged source, string property, INotifyPropertyChanged destination = null)
        {
            ModelBinding.UnbindProperty(source, property, destination);
        }
    }
}
