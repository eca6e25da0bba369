/*
 * Exposes a managed object to scripts as a property bag and as a string-keyed dictionary. The
 * constructor reflects over the runtime type, so subclasses contribute their own [ScriptMember]
 * properties and methods, each mapped from a script name to an IPropertyBagObject in one table.
 * AddProperty can add entries afterwards. The indexer, TryGetValue and TrySetValue all read and
 * write through those entries, and assignment never creates a key.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Microsoft.ClearScript;
using MelnoTec.Common;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scripting {
	/// <summary>
	/// Provides methods to create and use script objects from the managed code.
	/// </summary>
	[NoDefaultScriptAccess]
	public class JSDynamicObject : IPropertyBag, IDictionary<string, object> {
		/// <summary>
		/// Keyed by script name: the attribute's name when one is set, otherwise the CLR member
		/// name. A later registration under the same key replaces the earlier one, so a method wins
		/// over a property with the same script name.
		/// </summary>
		private Dictionary<string, IPropertyBagObject> m_properties;

		/// <summary>
		/// Initializes a new instance of the <see cref="JSDynamicObject"/> class.
		/// </summary>
		public JSDynamicObject() {
			m_properties = new Dictionary<string, IPropertyBagObject>();

			// GetType returns the most derived type, so members declared on subclasses are found
			// here too.
			var runtimeType = GetType();
			var properties = runtimeType.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.FlattenHierarchy);
			foreach (var property in properties) {
				var attr = property.GetCustomAttributes(true).OfType<ScriptMemberAttribute>().FirstOrDefault();
				if (attr == null)
					continue;
				if (string.IsNullOrWhiteSpace(attr.Name))
					m_properties[property.Name] = new PropertyInfoPropertyBagObject(property, this);
				else
					m_properties[attr.Name] = new PropertyInfoPropertyBagObject(property, this);
			}
			var methodNames = new HashSet<string>();
			var methods = runtimeType.GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.FlattenHierarchy);
			foreach (var method in methods) {
				var attr = method.GetCustomAttributes(true).OfType<ScriptMemberAttribute>().FirstOrDefault();
				if (attr == null)
					continue;
				// A method with any optional, out or retval parameter is logged and left
				// unregistered.
				if (method.GetParameters().Any(a => a.IsOptional || a.IsOut || a.IsRetval)) {
					// doesn't work properly, can and will lead to invalid IL code
					Logging.WriteWarn("Method property with optional parameters isn't supported. Method: '{0}'", method.Name);
					continue;
				}
				// The delegate type is built from the parameter types followed by the return type,
				// so (string, int) returning bool gives Func<string, int, bool> and a void return
				// gives an Action type. The delegate is bound to this instance.
				var delegateObject = Delegate.CreateDelegate(
									System.Linq.Expressions.Expression.GetDelegateType(
										method.GetParameters().Select(a => a.ParameterType).Concat(new[] { method.ReturnType }).ToArray()),
									this, method);
				// Deduplication uses the CLR method name rather than the script name, so among
				// overloads only the first one that reflection returns is registered.
				if (methodNames.Contains(method.Name)){
					Logging.WriteWarn("Method with the same name has been added already. Method: '{0}'", method.Name);
					continue;
				}
				methodNames.Add(method.Name);
				if (string.IsNullOrWhiteSpace(attr.Name))
					m_properties[method.Name] = new SimplePropertyBagObject(delegateObject, true);
				else
					m_properties[attr.Name] = new SimplePropertyBagObject(delegateObject, true);
			}
		}

		protected void AddProperty(string key, IPropertyBagObject prop) {
			m_properties[key] = prop;
		}

		public ICollection<string> Keys {
			get { return m_properties.Keys; }
		}

		/// <summary>
		/// Builds a new list by reading every entry's Value at call time.
		/// </summary>
		public ICollection<object> Values {
			get { return new List<object>(m_properties.Values.Select(a => a.Value)); }
		}

		public int Count {
			get { return m_properties.Count; }
		}

		public bool IsReadOnly {
			get { return true; }
		}

		public void Add(string key, object value) {
			throw new NotImplementedException();
		}

		public void Add(KeyValuePair<string, object> item) {
			throw new NotImplementedException();
		}

		public void Clear() {
			m_properties.Clear();
		}

		public bool Contains(KeyValuePair<string, object> item) {
			throw new NotImplementedException();
		}

		public bool ContainsKey(string key) {
			return m_properties.ContainsKey(key);
		}

		public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) {
			throw new NotImplementedException();
		}

		public IEnumerator<KeyValuePair<string, object>> GetEnumerator() {
			throw new NotImplementedException();
		}

		public bool Remove(string key) {
			throw new NotImplementedException();
		}

		public bool Remove(KeyValuePair<string, object> item) {
			throw new NotImplementedException();
		}

		public object this[string key] {
			get {
				object res;
				if (TryGetValue(key, out res))
					return res;
				else
					throw new KeyNotFoundException("'" + key + "' not found");
			}
			// Only existing keys can be set; an unknown key throws instead of adding an entry.
			set {
				if (!TrySetValue(key, value))
					throw new KeyNotFoundException("'" + key + "' not found");
			}
		}

		public bool TryGetValue(string key, out object value) {
			IPropertyBagObject p;
			if (m_properties.TryGetValue(key, out p)) {
				value = p.Value;
				return true;
			}
			else {
				value = null;
				return false;
			}
		}

		private bool TrySetValue(string key, object value) {
			IPropertyBagObject p;
			if (m_properties.TryGetValue(key, out p)) {
				p.Value = value;
				return true;
			}
			else
				return false;
		}

		IEnumerator IEnumerable.GetEnumerator() {
			throw new NotImplementedException();
		}

		/// <summary>
		/// Subclasses can override this to hand scripts a primitive value; by default it is the
		/// result of ToString.
		/// </summary>
		[ScriptMember("valueOf")]
		public virtual object ValueOf() {
			return ToString();
		}
	}
}
