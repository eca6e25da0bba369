/*
 * Duplicates a MgmtInterfaceField by creating a new instance and assigning each listed property,
 * from Id to IsSystemField, from the source. Id is carried over as well, so the copy keeps the
 * same Id as the original rather than receiving a new one.
 */
namespace MelnoTec.ERP.Connection.Mappers
{
    [global::MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(global::MelnoTec.ERP.Connection.MgmtInterfaceField), typeof(global::MelnoTec.ERP.Connection.MgmtInterfaceField))]
    internal class MgmtInterfaceFieldMgmtInterfaceFieldMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MelnoTec.ERP.Connection.MgmtInterfaceField, global::MelnoTec.ERP.Connection.MgmtInterfaceField>
    {
        protected override global::MelnoTec.ERP.Connection.MgmtInterfaceField Map(global::MelnoTec.ERP.Connection.MgmtInterfaceField source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            // A null field maps to null, so a missing source passes through as null instead of
            // becoming an empty field.
            if(source is null)
                return null;
            
            return new global::MelnoTec.ERP.Connection.MgmtInterfaceField()
            {
                // Mandatory, IsReadOnly and IsSystemField are copied unchanged along with Id, so
                // the copy keeps all of the original's flags as well as its identity.
                Id = source.Id,
                FieldName = source.FieldName,
                DisplayName = source.DisplayName,
                Description = source.Description,
                Mandatory = source.Mandatory,
                IsReadOnly = source.IsReadOnly,
                Type = source.Type,
                StorageType = source.StorageType,
                MappingType = source.MappingType,
                Mapping = source.Mapping,
                State = source.State,
                ExtendedConfiguration = source.ExtendedConfiguration,
                IsSystemField = source.IsSystemField
            };
        }
    }
}
