/*
 * Watches one property of a source object by binding this object's own Value dependency property
 * one-way to that property path. WPF then updates Value whenever the source property changes. The
 * property-changed callback turns each update into the ValueChanged event. The source is also kept
 * through a weak reference for PropertySource, and Dispose clears the binding so Value stops
 * following the source.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	/// <summary>
	/// Watches a dependency property for changes.
	/// You may passively listen (using ValueChanged) or bind its Value to other dependentency properties,
	/// thereby forcing them to reevaluate whenever the watched value changes.
	/// </summary>
	public sealed class PropertyChangeNotifier : DependencyObject, IDisposable
	{
		#region PropertySource variable + property and PropertyChangeNotifier constructors

		/// <summary>
		/// Used only by the PropertySource getter; the binding set in the constructor references
		/// the source separately until Dispose clears it.
		/// </summary>
		private WeakReference propertySource;

		public PropertyChangeNotifier(DependencyObject propertySource, string path)
			: this(propertySource, new PropertyPath(path))
		{
		}

		public PropertyChangeNotifier(DependencyObject propertySource, DependencyProperty property)
			: this(propertySource, new PropertyPath(property))
		{
		}

		public PropertyChangeNotifier(DependencyObject propertySource, PropertyPath property)
		{
			// Both arguments are checked before any binding is made; the string overload turns its
			// path into a PropertyPath first.
			if (propertySource == null) throw new ArgumentNullException("propertySource");
			if (property == null) throw new ArgumentNullException("property");

			this.propertySource = new WeakReference(propertySource);

			Binding binding = new Binding();
			binding.Path = property;
			// OneWay lets changes flow from the source into Value only; assigning Value never
			// writes back to the source.
			binding.Mode = BindingMode.OneWay;
			binding.Source = propertySource;
			BindingOperations.SetBinding(this, PropertyChangeNotifier.ValueProperty, binding);
		}

		public DependencyObject PropertySource
		{
			get
			{
				try
				{
					// Returns null once the source has been collected, and the catch maps any
					// exception from the weak reference to null as well.
					return this.propertySource.IsAlive ? this.propertySource.Target as DependencyObject : null;
				}
				catch
				{
					return null;
				}
			}
		}

		#endregion

		#region Value DependencyProperty

		/// <summary>
		/// SetBinding in the constructor evaluates the binding at once, so a non-null initial value
		/// fires the callback before any handler can be attached.
		/// </summary>
		public static readonly DependencyProperty ValueProperty =
			DependencyProperty.Register("Value", typeof(object), typeof(PropertyChangeNotifier), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnValueChanged)));

		[System.ComponentModel.Description("Returns / sets the value of the property")]
		[System.ComponentModel.Category("Behavior")]
		[System.ComponentModel.Bindable(true)]
		public object Value
		{
			get { return GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		/// <summary>Event raised when the value of the property changes</summary>
		public event EventHandler ValueChanged;

		private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// The cast holds because ValueProperty is registered with PropertyChangeNotifier as
			// its owner type. Handlers get EventArgs.Empty and must read Value for the new value.
			PropertyChangeNotifier notifier = (PropertyChangeNotifier)d;
			if (notifier.ValueChanged != null)
			{
				notifier.ValueChanged(notifier, EventArgs.Empty);
			}
		}
		#endregion

		public void Dispose()
		{
			BindingOperations.ClearBinding(this, PropertyChangeNotifier.ValueProperty); // release the strong binding
		}
	}
}
