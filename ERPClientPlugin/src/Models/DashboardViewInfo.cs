/*
 * Bindable container for one dashboard entry: its view group, view, path, dashboard configurations
 * and element cache, each stored through ViewModelBase so that setting a property raises change
 * notification. It holds no logic of its own.
 */
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;


namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    

    internal class DashboardViewInfo : ViewModelBase
    {
        public DashboardViewInfo()
        {
        }

        public MgmtViewGroup ViewGroup
        {
            get => GetValue<MgmtViewGroup>();
            set => SetValue(value);
        }

        public MgmtView View
        {
            get => GetValue<MgmtView>();
            set => SetValue(value);
        }

        public string Path
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public DashboardConfiguration[] Config
        {
            get => GetValue<DashboardConfiguration[]>();
            set => SetValue(value);
        }

        public MgmtCache ElementCache
        {
            get => GetValue<MgmtCache>();
            set => SetValue(value);
        }
    }
}
