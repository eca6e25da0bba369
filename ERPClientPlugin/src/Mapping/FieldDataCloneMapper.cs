/*
 * Clones a FieldData holding FieldId and Data; FileDataInfoCloneMapper requests this type pair for
 * every FieldData entry it copies, and a null source yields null.
 */
using MelnoTec.DMS.App.Connect;

namespace MelnoTec.DMS.ClientPlugin.ERP.Mapping
{
    #region FieldData

    [MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(FieldData), typeof(FieldData))]
    class FieldDataCloneMapper : MelnoTec.Mapping.Abstractions.TypeMapperBase<FieldData, FieldData>
    {
        protected override FieldData Map(FieldData source, MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if (source == null) return null;
            return new FieldData()
            {
                FieldId = source.FieldId,
                Data = source.Data,
            };
        }
    }
    #endregion //FieldData
}
