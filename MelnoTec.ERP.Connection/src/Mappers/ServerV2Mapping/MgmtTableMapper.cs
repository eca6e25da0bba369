/*
 * Converts an unqualified MgmtTable, together with everything nested in it, into the ServerV2
 * MgmtTable. Plain fields are copied. A nullable Timestamp is collapsed to a plain value. State is
 * passed to the IMapper. Each of the seven nested collections (columns, scan profiles, import and
 * export configurations, cred rules, post operations, interface mappings) is mapped entry by entry
 * through the same IMapper. The column entries reach the pair that MgmtTableColumnMapper is
 * declared for, and the post operations reach the pair that MgmtScriptActionMapping1 is declared
 * for.
 */
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;
using System;
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    [GeneratedMapper(typeof(MgmtTable), typeof(MelnoTec.ERP.Connection.ServerV2.MgmtTable))]
    internal class MgmtTableMapper : TypeMapperBase<MgmtTable, MelnoTec.ERP.Connection.ServerV2.MgmtTable>
    {
        protected override MelnoTec.ERP.Connection.ServerV2.MgmtTable Map(MgmtTable source, IMapper mapper)
        {
            // A null table gives null, and none of its nested collections are touched.
            if (source == null)
            {
                return null;
            }

            // GetValueOrDefault turns a missing Timestamp into the default value of its underlying
            // type instead of throwing. Each collection is fully mapped in this call because
            // ToArray forces the lazy Select, so the element order is kept. A null collection
            // stays null, and an empty one becomes an empty array. ExtendedConfiguration and
            // ImportDataRef are assigned as they are, without the IMapper.
            var target = new MelnoTec.ERP.Connection.ServerV2.MgmtTable
            {
                State = mapper.Map<MgmtChangeState,MelnoTec.ERP.Connection.ServerV2.MgmtChangeState>(source.State),
                Id = source.Id,
                Timestamp = source.Timestamp.GetValueOrDefault(),
                ApplicationId = source.ApplicationId,
                TableName = source.TableName,
                DisplayName = source.DisplayName,
                IsReadOnly = source.IsReadOnly,
                TableColumns = source.TableColumns?.Select(a => mapper.Map<MgmtTableColumn,MelnoTec.ERP.Connection.ServerV2.MgmtTableColumn>(a)).ToArray<MelnoTec.ERP.Connection.ServerV2.MgmtTableColumn>(),
                StopInheritance = source.StopInheritance,
                ScanProfiles = source.ScanProfiles?.Select(a => mapper.Map<MgmtScanProfile,MelnoTec.ERP.Connection.ServerV2.MgmtScanProfile>(a)).ToArray<MelnoTec.ERP.Connection.ServerV2.MgmtScanProfile>(),
                ImportConfigurations = source.ImportConfigurations?.Select(a => mapper.Map<MgmtImportConfiguration,MelnoTec.ERP.Connection.ServerV2.MgmtImportConfiguration>(a)).ToArray<MelnoTec.ERP.Connection.ServerV2.MgmtImportConfiguration>(),
                ExportConfigurations = source.ExportConfigurations?.Select(a => mapper.Map<MgmtExportConfiguration,MelnoTec.ERP.Connection.ServerV2.MgmtExportConfiguration>(a)).ToArray<MelnoTec.ERP.Connection.ServerV2.MgmtExportConfiguration>(),
                CredRules = source.CredRules?.Select(a => mapper.Map<ERPCredRule,MelnoTec.ERP.Connection.ServerV2.ERPCredRule>(a)).ToArray<MelnoTec.ERP.Connection.ServerV2.ERPCredRule>(),
                ExtendedConfiguration = source.ExtendedConfiguration,
                PostOperations = source.PostOperations?.Select(a => mapper.Map<MgmtScriptAction,MelnoTec.ERP.Connection.ServerV2.MgmtScriptAction>(a)).ToArray<MelnoTec.ERP.Connection.ServerV2.MgmtScriptAction>(),
                ImportDataRef = source.ImportDataRef,
                InterfaceMapping = source.InterfaceMapping?.Select(a => mapper.Map<MgmtInterfaceMapping,MelnoTec.ERP.Connection.ServerV2.MgmtInterfaceMapping>(a)).ToArray<MelnoTec.ERP.Connection.ServerV2.MgmtInterfaceMapping>(),
                HasError = source.HasError,
                StaticTable = source.StaticTable,
            };

            return target;
        }
    }
}
