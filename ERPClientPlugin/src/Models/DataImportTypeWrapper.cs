/*
 * Pairs an import type value with a display name for lists such as the import type choices. The
 * name is looked up once in the constructor, so assigning Type later leaves DisplayName unchanged.
 */
using MelnoTec.ERP;
using DevExpress.Mvvm;
using System;


namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    internal class DataImportTypeWrapper : ViewModelBase
    {
        public DataImportTypeWrapper(MelnoTec.ERP.DataImportType type)
        {
            Type = type;
            DisplayName = TypeHelpers.GetDisplayName(type);
        }

        public string DisplayName
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public MelnoTec.ERP.DataImportType Type
        {
            get => GetValue<MelnoTec.ERP.DataImportType>();
            set => SetValue(value);
        }
    }
}
