/*
 * Wraps any object as a dynamic object for data binding. Member reads and writes are forwarded by
 * reflection to the wrapped object's properties, using read and write maps cached once per type.
 * The wrapped object's change notifications are re-raised as this proxy's own. While the parent's
 * SurpressChangeNotifications is true, the names are queued instead and raised once the parent
 * reports the flag or a whole-object change and the flag is false. AssignObject attaches a new
 * object and detaches the previous one from events and from its parent link.
 */
using System.Linq;
using System.Collections.Generic;
using DevExpress.Mvvm;
using System.ComponentModel;
using System;
using System.Dynamic;
using System.Reflection;
using System.Collections;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	public class PropertyChangeProxy : DynamicObject, INotifyPropertyChanged, ISupportParentViewModel, ISupportServices
	{
		/// <summary>
		/// Queued names are stored as given, except that a null name (whole-object change) is kept
		/// as the empty string.
		/// </summary>
		HashSet<string> propertiesChanged = new HashSet<string>();
		TypeDescription typeDescription;
		readonly IPropertyChangeProxyParent parent;
		/// <summary>
		/// Shared by all instances and guarded by the lock in GetTypeDescription; entries are added
		/// and never removed.
		/// </summary>
		static Dictionary<Type, TypeDescription> cachedTypes = new Dictionary<Type, TypeDescription>();

		public PropertyChangeProxy(IPropertyChangeProxyParent parent)
		{
			this.parent = parent;
			this.Parent.PropertyChanged += (s, e) =>
			{
				// Example flush: queued {"A","B"} raises A then B; queued {"A",""} raises a single
				// null-name change instead.
				if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == nameof(IPropertyChangeProxyParent.SurpressChangeNotifications))
				{
					if (!this.Parent.SurpressChangeNotifications && this.propertiesChanged.Any())
					{
						if (this.propertiesChanged.Contains(string.Empty))
						{
                            this.RaisePropertyChanged(null);
						}
						else
						{
							foreach (var property in this.propertiesChanged)
							{
								this.RaisePropertyChanged(property);
							}
						}
					}
				}
			};
		}

		static TypeDescription GetTypeDescription(Type type)
		{
			lock (cachedTypes)
			{
				if (!cachedTypes.ContainsKey(type))
				{
					var descr = new TypeDescription();
					descr.readPropertiesMap = new Dictionary<string, PropertyInfo>();
					descr.writePropertiesMap = new Dictionary<string, PropertyInfo>();
					// Includes non-public instance properties. If several properties share a name,
					// the first one returned for each map wins.
					foreach (var prop in type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
					{
						if (prop.CanRead && !descr.readPropertiesMap.ContainsKey(prop.Name))
							descr.readPropertiesMap[prop.Name] = prop;
						if (prop.CanWrite && !descr.writePropertiesMap.ContainsKey(prop.Name))
							descr.writePropertiesMap[prop.Name] = prop;
					}
					// The union of readable and writable names, each listed once: a read-only X, a
					// write-only Y and a read/write Z give X, Y, Z.
					descr.propertyNames = descr.readPropertiesMap.Keys.Concat(descr.writePropertiesMap.Keys).Distinct().ToArray();
					cachedTypes[type] = descr;
				}
				return cachedTypes[type];
			}
		}

		public void AssignObject(object obj)
		{
			// Detaching first means the old object no longer forwards events and no longer points
			// back to this proxy as its parent.
			if (Object is INotifyPropertyChanged bindableObject)
			{
				bindableObject.PropertyChanged -= OnObjectPropertyChanged;
			}
			if (Object is ISupportParentViewModel supportParent)
			{
				supportParent.ParentViewModel = null;
			}
			Object = obj;
			propertiesChanged.Clear();
			if (Object != null)
			{
				typeDescription = GetTypeDescription(this.Object.GetType());

				if (Object is INotifyPropertyChanged)
					(Object as INotifyPropertyChanged).PropertyChanged += OnObjectPropertyChanged;
				
				if (Object is ISupportParentViewModel)
					(Object as ISupportParentViewModel).ParentViewModel = this;
				
				// A null property name tells bindings that every property may have changed; while
				// suppressed, it is queued as the empty string.
				OnObjectPropertyChanged(this, new PropertyChangedEventArgs(null));
			}
			else
			{
				// With no object, only the Object change is announced; member reads then fall back
				// to the base and writes are accepted and dropped.
				this.RaisePropertyChanged("Object");
			}
		}

		void OnObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (this.Parent.SurpressChangeNotifications)
			{
				this.propertiesChanged.Add(e.PropertyName ?? string.Empty);
				return;
			}
			if (this.PropertyChanged != null)
				PropertyChanged(this, e);
		}

		private IPropertyChangeProxyParent Parent
		{
			get { return parent; }
		}

		public object Object { get; private set; }

		public object BindingObject
		{
			get
			{
				if (typeDescription != null)
					return this;
				return null;
			}
		}

		#region INotifyPropertyChanged Members
		public event PropertyChangedEventHandler PropertyChanged;
		void RaisePropertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion

		#region DynamicObject Members
		public override IEnumerable<string> GetDynamicMemberNames()
		{
			// Stays empty until an object has been assigned.
			return this.typeDescription?.propertyNames ?? Array.Empty<string>();
		}

		public override bool TryGetMember(GetMemberBinder binder, out object result)
		{
			PropertyInfo prop = null;
			// Unknown names, or no current object, go to the base implementation, which returns
			// false, so a dynamic read fails at runtime.
			if (this.typeDescription != null && this.typeDescription.readPropertiesMap.TryGetValue(binder.Name, out prop) && this.Object != null)
			{
				result = prop.GetValue(this.Object);
				return true;
			}
			return base.TryGetMember(binder, out result);
		}

		public override bool TrySetMember(SetMemberBinder binder, object value)
		{
			PropertyInfo prop = null;
			if (this.typeDescription != null && this.typeDescription.writePropertiesMap.TryGetValue(binder.Name, out prop) && this.Object != null)
			{
				prop.SetValue(this.Object, value);
				return true;
			}
			// Writes made while no object is wrapped report success and are discarded.
			if (this.Object == null)
				return true;
			return base.TrySetMember(binder, value);
		}
		#endregion

		#region ISupportServices Members

		IServiceContainer ISupportServices.ServiceContainer
		{
			get { return ServiceContainer; }
		}

		IServiceContainer serviceContainer;
		protected IServiceContainer ServiceContainer
		{
			// Created on first access, with this proxy as the owner of the container.
			get { return serviceContainer ?? (serviceContainer = new ServiceContainer(this)); }
		}

		#endregion

		#region ISupportParentViewModel
		object parentViewModel;
		object ISupportParentViewModel.ParentViewModel
		{
			get { return parentViewModel; }
			set
			{
				if (parentViewModel == value)
					return;
				// Rejects self-parenting, which would make the parent chain loop back to this
				// proxy.
				if (value == this)
					throw new InvalidOperationException();
				parentViewModel = value;
			}
		}
		#endregion ISupportParentViewModel

		/// <summary>
		/// Unwraps a data context: returns it directly if it is a T, otherwise the proxied object
		/// if that is a T, otherwise default(T).
		/// </summary>
		public static T GetObject<T>(object dataContext)
		{
			{
				if (dataContext is T)
					return (T)dataContext;
			}
			{
				var proxy = dataContext as PropertyChangeProxy;
				if (proxy != null && proxy.Object is T)
					return (T)proxy.Object;
			}
            return default(T);
		}

		private sealed class TypeDescription
		{
			public Dictionary<string, PropertyInfo> readPropertiesMap;
			public Dictionary<string, PropertyInfo> writePropertiesMap;
			public string[] propertyNames;
		}
    }
}
