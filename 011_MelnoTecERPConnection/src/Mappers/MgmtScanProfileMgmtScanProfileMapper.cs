using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers
{
    /// <summary>
    /// Copies a scan profile. Configs and FieldAssignment become new arrays of mapped entries in
    /// the same order.
    /// </summary>
    [global::MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(global::MgmtScanProfile), typeof(global::MgmtScanProfile))]
    internal class MgmtScanProfileMgmtScanProfileMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MgmtScanProfile, global::MgmtScanProfile>
    {
        protected override global::MgmtScanProfile Map(global::MgmtScanProfile source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if(source is null)
                return null;
            
            return new global::MgmtScanProfile()
            {
                Id = source.Id,
                TableId = source.TableId,
                Name = source.Name,
                DisplayName = source.DisplayName,
                Description = source.Description,
                AddToExistingEntry = source.AddToExistingEntry,
                DoOCR = source.DoOCR,
                IsBarcodeProfile = source.IsBarcodeProfile,
                IsDirectProfile = source.IsDirectProfile,
                Configs = source.Configs?.Select(a => mapper.Map<global::MgmtScanConfig, global::MgmtScanConfig>(a))?.ToArray(),
                State = source.State,
                IsReadOnly = source.IsReadOnly,
                ExtendedConfiguration = source.ExtendedConfiguration,
                FieldAssignment = source.FieldAssignment?.Select(a => mapper.Map<global::MgmtScanProfileFieldAssignment, global::MgmtScanProfileFieldAssignment>(a))?.ToArray()
            };
        }
    }
}
