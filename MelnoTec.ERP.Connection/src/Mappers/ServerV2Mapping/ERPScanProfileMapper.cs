/*
 * Turns a server scan profile into the client profile. Flags and texts are copied, while its two
 * arrays, Configs and FieldAssignment, are rebuilt element by element through the shared mapper,
 * which resolves the scan config and field assignment type pairs. ExtendedConfiguration is
 * assigned as is rather than mapped.
 */
using System.Linq;
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping;

[GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.ERPScanProfile), typeof(Connection.ERPScanProfile))]
internal partial class ERPScanProfileMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MelnoTec.ERP.Connection.ServerV2.ERPScanProfile, global::MelnoTec.ERP.Connection.ERPScanProfile>
{
    protected override global::MelnoTec.ERP.Connection.ERPScanProfile Map(global::MelnoTec.ERP.Connection.ServerV2.ERPScanProfile source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
    {
        if (source is null)
            return null;

        return new global::MelnoTec.ERP.Connection.ERPScanProfile
        {
            // A null Configs or FieldAssignment array stays null, while an empty one becomes a new
            // empty array, so callers can still tell the two apart.
            Id = source.Id,
            Name = source.Name,
            DisplayName = source.DisplayName,
            Description = source.Description,
            AddToExistingEntry = source.AddToExistingEntry,
            DoOCR = source.DoOCR,
            IsBarcodeProfile = source.IsBarcodeProfile,
            IsDirectProfile = source.IsDirectProfile,
            Configs = source.Configs?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.ERPScanConfig, global::MelnoTec.ERP.Connection.ERPScanConfig>(a)).ToArray(),
            FieldAssignment = source.FieldAssignment?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.ERPScanProfileFieldAssignment, global::MelnoTec.ERP.Connection.ERPScanProfileFieldAssignment>(a)).ToArray(),
            ExtendedConfiguration = source.ExtendedConfiguration,
        };
    }
}
