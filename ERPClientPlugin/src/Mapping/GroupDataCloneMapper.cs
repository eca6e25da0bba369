/*
 * Clones a GroupData entry by copying its file and subfile ids, versions, deletion fields,
 * LastName and Flags into a new instance. FileDataInfoCloneMapper requests this pair for entries
 * of both GroupData and AttachmentData.
 */
using MelnoTec.DMS.App.Connect;

namespace MelnoTec.DMS.ClientPlugin.ERP.Mapping
{
    #region GroupData

    [MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(GroupData), typeof(GroupData))]
    class GroupDataCloneMapper : MelnoTec.Mapping.Abstractions.TypeMapperBase<GroupData, GroupData>
    {
        protected override GroupData Map(GroupData source, MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if (source == null) return null;
            // A null source returns null rather than an empty GroupData.
            return new GroupData()
            {
                FileId = source.FileId,
                Version = source.Version,
                SubfileId = source.SubfileId,
                SubfileVersion = source.SubfileVersion,
                Deleted = source.Deleted,
                DeletedBy = source.DeletedBy,
                DeletedOnBehalfOf = source.DeletedOnBehalfOf,
                LastName = source.LastName,
                Flags = source.Flags,
            };
        }
    }
    #endregion //GroupData
}
