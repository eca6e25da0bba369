using System.Windows;
using System.Windows.Data;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Pushes a (read-only) property of a target object to a binding source: TargetPropertyMirror
    /// follows the property named TargetProperty of the target and is bound to the source
    /// (OneWayToSource) where the push binding is declared.
    /// </summary>
    public class PushBinding : Freezable
    {
        public static readonly DependencyProperty TargetPropertyMirrorProperty =
            DependencyProperty.Register(nameof(TargetPropertyMirror), typeof(object), typeof(PushBinding));

        public static readonly DependencyProperty TargetPropertyListenerProperty =
            DependencyProperty.Register("TargetPropertyListener", typeof(object), typeof(PushBinding),
                new PropertyMetadata(null, (d, e) => ((PushBinding)d).TargetPropertyMirror = e.NewValue));

        public string TargetProperty { get; set; }

        public object TargetPropertyMirror
        {
            get => GetValue(TargetPropertyMirrorProperty);
            set => SetValue(TargetPropertyMirrorProperty, value);
        }

        /// <summary>
        /// Starts following the property of the target object.
        /// </summary>
        public void SetupTargetBinding(DependencyObject targetObject)
        {
            if (targetObject == null || string.IsNullOrEmpty(TargetProperty))
                return;
            BindingOperations.SetBinding(this, TargetPropertyListenerProperty, new Binding(TargetProperty) { Source = targetObject, Mode = BindingMode.OneWay });
        }

        protected override Freezable CreateInstanceCore() => new PushBinding();
    }
}
