/*
 * Pairs an import conflict type with a readable name for display in lists.
 */
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    class ImportFileConflictWrapper : ViewModelBase
    {
        public ImportFileConflictWrapper(MgmtImportFileConflictType type)
        {
            this.ConflictType = type;
            // The name is looked up only here, so setting ConflictType later does not refresh
            // DisplayName.
            this.DisplayName = TypeHelpers.GetDisplayName(type);
        }

        public string DisplayName
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public MgmtImportFileConflictType ConflictType
        {
            get { return GetValue<MgmtImportFileConflictType>(); }
            set { SetValue(value); }
        }
    }
}
