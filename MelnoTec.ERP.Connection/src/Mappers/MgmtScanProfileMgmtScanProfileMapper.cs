/*
 * Copies a scan profile. Each entry of Configs and FieldAssignment is sent through the given
 * mapper, and the ids, names, description, flags, State and ExtendedConfiguration are assigned
 * directly. The two lists become new arrays, and a null list stays null.
 */
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers
{
    /// <summary>
    /// Copies a scan profile. Configs and FieldAssignment become new arrays of mapped entries in
    /// the same order.
    /// </summary>
    [global::MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(global::MelnoTec.ERP.Connection.MgmtScanProfile), typeof(global::MelnoTec.ERP.Connection.MgmtScanProfile))]
    internal class MgmtScanProfileMgmtScanProfileMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MelnoTec.ERP.Connection.MgmtScanProfile, global::MelnoTec.ERP.Connection.MgmtScanProfile>
    {
        /// <summary>
        /// Both Select lambdas capture the mapper argument, so every config and field assignment is
        /// copied through the same mapper.
        /// </summary>
        protected override global::MelnoTec.ERP.Connection.MgmtScanProfile Map(global::MelnoTec.ERP.Connection.MgmtScanProfile source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            // A null profile returns null before Configs or FieldAssignment are read.
            if(source is null)
                return null;
            
            return new global::MelnoTec.ERP.Connection.MgmtScanProfile()
            {
                // AddToExistingEntry, DoOCR, IsBarcodeProfile and IsDirectProfile are copied one
                // by one and are not checked against each other, so the copy keeps whatever
                // combination the source has. For example, two configs and five field assignments
                // give new arrays of two and five mapped entries, built at once by ToArray.
                Id = source.Id,
                TableId = source.TableId,
                Name = source.Name,
                DisplayName = source.DisplayName,
                Description = source.Description,
                AddToExistingEntry = source.AddToExistingEntry,
                DoOCR = source.DoOCR,
                IsBarcodeProfile = source.IsBarcodeProfile,
                IsDirectProfile = source.IsDirectProfile,
                Configs = source.Configs?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.MgmtScanConfig, global::MelnoTec.ERP.Connection.MgmtScanConfig>(a))?.ToArray(),
                State = source.State,
                IsReadOnly = source.IsReadOnly,
                ExtendedConfiguration = source.ExtendedConfiguration,
                FieldAssignment = source.FieldAssignment?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.MgmtScanProfileFieldAssignment, global::MelnoTec.ERP.Connection.MgmtScanProfileFieldAssignment>(a))?.ToArray()
            };
        }
    }
}
