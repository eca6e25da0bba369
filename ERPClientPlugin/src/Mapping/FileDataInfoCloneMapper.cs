/*
 * Clones FileDataInfo file metadata, the type that DatevProLedgerMapper passes through the mapper
 * for its File property. Name, Id, the Imported, Created, Modified and Archived fields, Size, Hash
 * and Path are assigned directly. FieldData, GroupData and AttachmentData are rebuilt into new
 * arrays by mapping every entry, and GuidPath is copied into a new array holding the same items.
 */
using MelnoTec.DMS.App.Connect;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.Mapping
{
    #region FileDataInfo

    #region FileDataInfoCloneMapper

    [MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(FileDataInfo), typeof(FileDataInfo))]
    class FileDataInfoCloneMapper : MelnoTec.Mapping.Abstractions.TypeMapperBase<FileDataInfo, FileDataInfo>
    {
        protected override FileDataInfo Map(FileDataInfo source, MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if (source == null) return null;
            // AttachmentData entries are GroupData too, so they use the same GroupData clone. A
            // null collection stays null through the ?. operator, and an empty one becomes an
            // empty array.
            return new FileDataInfo()
            {
                Name = source.Name,
                Id = source.Id,
                FieldData = source.FieldData?.Select(a => mapper.Map<FieldData, FieldData>(a)).ToArray(),
                Imported = source.Imported,
                ImportedBy = source.ImportedBy,
                Created = source.Created,
                CreatedBy = source.CreatedBy,
                CreatedOnBehalfOf = source.CreatedOnBehalfOf,
                Modified = source.Modified,
                ModifiedBy = source.ModifiedBy,
                ModifiedOnBehalfOf = source.ModifiedOnBehalfOf,
                Archived = source.Archived,
                ArchivedBy = source.ArchivedBy,
                ArchivedOnBehalfOf = source.ArchivedOnBehalfOf,
                ExpirationDate = source.ExpirationDate,
                Size = source.Size,
                Hash = source.Hash,
                GroupData = source.GroupData?.Select(a => mapper.Map<GroupData, GroupData>(a)).ToArray(),
                AttachmentData = source.AttachmentData?.Select(a => mapper.Map<GroupData, GroupData>(a)).ToArray(),
                OnLastVersion = source.OnLastVersion,
                MaxVersion = source.MaxVersion,
                Path = source.Path,
                GuidPath = source.GuidPath?.ToArray(),
                AdditionalInformationen = source.AdditionalInformationen,
            };
        }
    }
    #endregion

    #endregion //FileDataInfo
}
