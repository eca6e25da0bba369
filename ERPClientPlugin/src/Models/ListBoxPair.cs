/*
 * Generic list entry pairing a value with its display name. Both live in the DevExpress property
 * store, so changing either after construction notifies bound controls.
 */
using DevExpress.Mvvm;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    /// <summary>
    /// A view model for a list box item
    /// </summary>
    class ListBoxPair<T> : ViewModelBase
    {
        public ListBoxPair(T value, string name)
        {
            this.Value = value;
            this.DisplayName = name;
        }

        #region XAML-Bindings

        public T Value
        {
            get { return GetValue<T>(); }
            set { SetValue(value);  }
        }

        public string DisplayName
        {
            get { return GetValue<string>(); }
            set { SetValue(value);  }
        }

        #endregion
    }
}
