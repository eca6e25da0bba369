/*
 * An ItemsControl whose private InternalHasErrors property follows its own HasErrors through a
 * binding created in the constructor. The change callback of InternalHasErrors writes the value
 * back into HasErrors. Because the value written back is the same, the dependency property system
 * raises no further change, so the two values cannot loop.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    public class ItemsControlWithErrors : ItemsControl
    {
        public ItemsControlWithErrors()
        {
            // The binding's source is this control, so InternalHasErrors tracks HasErrors.
            Binding internalHasErrorsBinding = new Binding("HasErrors");
            internalHasErrorsBinding.Source = this;
            this.SetBinding(InternalHasErrorsProperty, internalHasErrorsBinding);
        }

        public static readonly DependencyProperty InternalHasErrorsProperty =
            DependencyProperty.Register("InternalHasErrors", typeof (Boolean), typeof (ItemsControlWithErrors), new PropertyMetadata(false, (a,b) => {((ItemsControlWithErrors)(a)).OnInternalHasErrors();}));

        public static readonly DependencyProperty HasErrorsProperty =
            DependencyProperty.Register("HasErrors", typeof(bool), typeof(ItemsControlWithErrors), new PropertyMetadata());

        public bool HasErrors
        {
            get { return (bool)GetValue(HasErrorsProperty); }
            set { SetValue(HasErrorsProperty, value); }
        }

        /// <summary>
        /// Copies the bound value into HasErrors; setting it locally replaces any non-two-way
        /// binding on HasErrors.
        /// </summary>
        private void OnInternalHasErrors()
        {
            HasErrors = (Boolean)GetValue(InternalHasErrorsProperty);
        }
    }
}
