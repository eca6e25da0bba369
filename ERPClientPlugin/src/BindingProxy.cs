using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP {
    /// <summary>
    /// Being a Freezable, it can carry a DataContext into places outside the visual tree, such as
    /// resources or column definitions, through Data.
    /// </summary>
    internal class BindingProxy : Freezable {
        /// <summary>
        /// Freezable requires this override to create copies when the object is cloned or frozen.
        /// </summary>
        protected override Freezable CreateInstanceCore() {
            return new BindingProxy();
        }

        public object Data
        {
            get { return GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Data.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register(nameof(Data), typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));
    }
}
