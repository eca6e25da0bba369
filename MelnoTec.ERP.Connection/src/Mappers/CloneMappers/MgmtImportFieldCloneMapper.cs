/*
 * Copies an MgmtImportField by assigning DisplayName and InternalName to a new instance. It
 * returns null for a null source rather than an empty field.
 */
using MelnoTec.Mapping;

using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.CloneMappers
{
    [GeneratedMapper(typeof(MgmtImportField), typeof(MgmtImportField))]
    internal class MgmtImportFieldCloneMapper : TypeMapperBase<MgmtImportField, MgmtImportField>
    {
        protected override MgmtImportField Map(MgmtImportField source, IMapper mapper)
        {
            if (source == null) {
                return null;
            }
            var returnValue = new MgmtImportField();
            returnValue.DisplayName = source.DisplayName;
            returnValue.InternalName = source.InternalName;
            return returnValue;
        }

        #region Statics
        #endregion
    }
}
