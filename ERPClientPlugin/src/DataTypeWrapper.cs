using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using System;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// A Wrapper to hold a single datatype.
    /// </summary>
    class DataTypeWrapper : ViewModelBase
    {
        /// <summary>
        /// The display name is computed once at construction, so a later change to DataType does
        /// not update DisplayName.
        /// </summary>
        public DataTypeWrapper(ERPDataType type)
        {
            this.DataType = type;
            this.DisplayName = TypeHelpers.GetDisplayName(type);
        }
        /// <summary>
        /// Gets/sets the DisplayName String.
        /// </summary>
        public string DisplayName { get => GetValue<string>(); set => SetValue(value); }
        /// <summary>
        /// Gets/sets the datatype.
        /// </summary>
        public ERPDataType DataType { get => GetValue<ERPDataType>(); set => SetValue(value); }
    }
}
