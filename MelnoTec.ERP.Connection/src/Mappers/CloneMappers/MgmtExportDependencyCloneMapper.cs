/*
 * Copies an MgmtExportDependency by assigning PackageName, Version and ExportID to a new instance.
 * It returns null for a null source, so Dependencies arrays in MgmtExportHistoryEntry copies keep
 * their null entries in place.
 */
using System;


using MelnoTec.Mapping;

using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.CloneMappers
{
    [GeneratedMapper(typeof(MgmtExportDependency), typeof(MgmtExportDependency))]
    internal class MgmtExportDependencyCloneMapper : TypeMapperBase<MgmtExportDependency, MgmtExportDependency>
    {
        protected override MgmtExportDependency Map(MgmtExportDependency source, IMapper mapper)
        {
            if (source == null) {
                return null;
            }
            var returnValue = new MgmtExportDependency();
            returnValue.PackageName = source.PackageName;
            returnValue.Version = source.Version;
            returnValue.ExportID = source.ExportID;
            return returnValue;
        }

        #region Statics
        #endregion
    }
}
