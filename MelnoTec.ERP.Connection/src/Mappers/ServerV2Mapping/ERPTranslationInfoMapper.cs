/*
 * Maps translation info in both directions between the server and client types.
 * ERPTranslationInfoMapper goes from server to client, and ERPTranslationInfoMapper1 goes back
 * again. Both copy the same three members (culture code, translation id and hash) by plain
 * assignment, so a member added to either type has to be added in both classes to survive the
 * trip.
 */
using System.Linq;
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping;

[GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.ERPTranslationInfo), typeof(Connection.ERPTranslationInfo))]
internal partial class ERPTranslationInfoMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MelnoTec.ERP.Connection.ServerV2.ERPTranslationInfo, global::MelnoTec.ERP.Connection.ERPTranslationInfo>
{
    protected override global::MelnoTec.ERP.Connection.ERPTranslationInfo Map(global::MelnoTec.ERP.Connection.ServerV2.ERPTranslationInfo source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
    {
        // A null server object maps to null, and no client object is created.
        if (source is null)
            return null;

        return new global::MelnoTec.ERP.Connection.ERPTranslationInfo
        {
            CultureCode = source.CultureCode,
            TranslationId = source.TranslationId,
            Hash = source.Hash,
        };
    }
}

[GeneratedMapper(typeof(Connection.ERPTranslationInfo), typeof(MelnoTec.ERP.Connection.ServerV2.ERPTranslationInfo))]
internal partial class ERPTranslationInfoMapper1 : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MelnoTec.ERP.Connection.ERPTranslationInfo, global::MelnoTec.ERP.Connection.ServerV2.ERPTranslationInfo>
{
    /// <summary>
    /// Reverse direction of the mapper above, from client to server. A null client object maps to a
    /// null server object.
    /// </summary>
    protected override global::MelnoTec.ERP.Connection.ServerV2.ERPTranslationInfo Map(global::MelnoTec.ERP.Connection.ERPTranslationInfo source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
    {
        if (source is null)
            return null;

        return new global::MelnoTec.ERP.Connection.ServerV2.ERPTranslationInfo
        {
            // Same three members as the forward mapping, with no nested mapper calls.
            CultureCode = source.CultureCode,
            TranslationId = source.TranslationId,
            Hash = source.Hash,
        };
    }
}
