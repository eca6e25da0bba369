/*
 * Converts package import information between the client and server types, with one converter for
 * each direction. Scalar members are copied directly. The History and Dependencies arrays are
 * rebuilt element by element through the shared mapper, which passes each element to the converter
 * for its type, such as the history-entry converters. The ?. operator keeps a null array null, and
 * an empty array becomes a new empty array. Only the server-to-client direction runs an extra step
 * after the object is built, and that step fills the client's IsReadonly flag.
 */
using System.Linq;
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    [GeneratedMapper(typeof(MgmtImportInformation), typeof(MelnoTec.ERP.Connection.ServerV2.MgmtImportInformation))]
    internal partial class MgmtImportInformationMapper : TypeMapperBase<MgmtImportInformation, MelnoTec.ERP.Connection.ServerV2.MgmtImportInformation>
    {
        /// <summary>
        /// This converts client to server. ToArray builds new arrays, so the result shares no array
        /// instance with the source.
        /// </summary>
        protected override global::MelnoTec.ERP.Connection.ServerV2.MgmtImportInformation Map(global::MelnoTec.ERP.Connection.MgmtImportInformation source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if (source is null)
                return null;

            return new global::MelnoTec.ERP.Connection.ServerV2.MgmtImportInformation
            {
                // Example: a History with three entries gives a new array of three mapped entries
                // in the same order, and a null History leaves the target's History null.
                ExportID = source.ExportID,
                PackageName = source.PackageName,
                Version = source.Version,
                ImportId = source.ImportId,
                IsReadOnly = source.IsReadOnly,
                IsLocked = source.IsLocked,
                History = source.History?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.MgmtImportHistoryEntry, global::MelnoTec.ERP.Connection.ServerV2.MgmtImportHistoryEntry>(a)).ToArray(),
                Dependencies = source.Dependencies?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.MgmtExportDependency, global::MelnoTec.ERP.Connection.ServerV2.MgmtExportDependency>(a)).ToArray(),
            };
        }
    }

    [GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.MgmtImportInformation), typeof(MgmtImportInformation), IgnoredMembers = new[] { "IsReadonly" })]
    internal partial class MgmtImportInformationMapper1 : TypeMapperBase<MelnoTec.ERP.Connection.ServerV2.MgmtImportInformation, MgmtImportInformation>
    {
        // IsReadonly is excluded from the generated copy because the names differ in case
        // (IsReadOnly vs IsReadonly), so it is set by hand here.
        private void AfterMapping(MelnoTec.ERP.Connection.ServerV2.MgmtImportInformation source, MgmtImportInformation destination, IMapper mapper)
        {
            // The reverse mapper has no such hook, so this flag does not travel back to the server
            // type.
            destination.IsReadonly = source.IsReadOnly;
        }

        // This converts server to client. Unlike the reverse direction, the result is held in a
        // local so that AfterMapping can complete it before it is returned.
        protected override global::MelnoTec.ERP.Connection.MgmtImportInformation Map(global::MelnoTec.ERP.Connection.ServerV2.MgmtImportInformation source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if (source is null)
                return null;

            var result = new global::MelnoTec.ERP.Connection.MgmtImportInformation
            {
                // IsReadOnly is copied here, and AfterMapping then copies the same source value
                // into IsReadonly, so both client flags agree after mapping.
                IsLocked = source.IsLocked,
                Version = source.Version,
                ImportId = source.ImportId,
                PackageName = source.PackageName,
                IsReadOnly = source.IsReadOnly,
                ExportID = source.ExportID,
                History = source.History?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.MgmtImportHistoryEntry, global::MelnoTec.ERP.Connection.MgmtImportHistoryEntry>(a)).ToArray(),
                Dependencies = source.Dependencies?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.MgmtExportDependency, global::MelnoTec.ERP.Connection.MgmtExportDependency>(a)).ToArray(),
            };
            // This must run after the initializer, because it writes into the finished destination
            // object.
            AfterMapping(source, result, mapper);
            return result;
        }
    }
}
