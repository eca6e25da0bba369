/*
 * Abstract base for the management editor's per-configuration view models. It keeps the connection
 * add-on, a display name that subclasses set and a bindable change flag. Subclasses must report
 * whether they are supported and contribute a view action.
 */
using MelnoTec.Common;
using MelnoTec.ERP.Connection;
using MelnoTec.DMS.ClientPlugin.ERP.Models.Mgmt;
using DevExpress.Mvvm;
using System.Collections.Generic;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal abstract class MgmtConfigViewModelBase : ViewModelBase
    {
        protected ConnectionAddon Addon { get; }
        public string DisplayName
        {
            get;
            protected set;
        }

        public bool HasChanged
        {
            get { return GetValue<bool>(); }
            protected set { SetValue(value); }
        }
        public abstract MgmtViewAction AddAction(List<MgmtViewAction> actions);
        public abstract bool IsSupported { get; }

        public MgmtConfigViewModelBase(ConnectionAddon addon)
        {
            Addon = addon;
        }
    }
}
