/*
 * A bindable wrapper around an import conflict type that pairs it with a display name, which is
 * resolved once in the constructor.
 */
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.SharedTypes;
using DevExpress.Data;
using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Wizard;
using System.Collections.Concurrent;
using System.Windows;
namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class ImportDBConflictWrapper : ViewModelBase
    {
        public ImportDBConflictWrapper(MgmtImportDBConflictType type)
        {
            this.ConflictType = type;
            // The name is not recomputed when ConflictType is changed later, so both properties
            // must be set together to stay in step.
            DisplayName = TypeHelpers.GetDisplayName(type);
        }

        public string DisplayName
        {
            get { return this.GetValue<string>(); }
            set { this.SetValue<string>(value); }
        }

        public MgmtImportDBConflictType ConflictType
        {
            get { return this.GetValue<MgmtImportDBConflictType>(); }
            set { this.SetValue<MgmtImportDBConflictType>(value); }
        }
    }
}
