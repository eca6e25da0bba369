/*
 * Builds a new MgmtTable from an existing one. Plain properties are assigned directly. Each
 * collection property is rebuilt as a new array by mapping its elements through the supplied
 * mapper: columns, scan profiles, import and export configurations, cred rules, post operations
 * and interface mappings. TableColumns elements go to the MgmtTableColumn mapper, so copying a
 * table also copies its columns together with their configurations and permissions.
 */
using MelnoTec.Mapping.Abstractions;
using System;
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers
{
    /// <summary>
    /// Registers this class as the MgmtTable to MgmtTable mapper.
    /// </summary>
    [GeneratedMapper(typeof(MgmtTable), typeof(MgmtTable))]
    internal class MgmtTableMgmtTableMapper : TypeMapperBase<MgmtTable, MgmtTable>
    {
        /// <summary>
        /// A null source gives null. Each collection uses the null-conditional operator, so null
        /// stays null. For example, a table with three columns and null ScanProfiles gets a
        /// three-element TableColumns array and a null ScanProfiles. ImportInformationJson and
        /// ExtendedConfiguration are assigned as they stand and are not passed through the mapper.
        /// </summary>
        protected override MgmtTable Map(MgmtTable source, IMapper mapper)
            => source == null
            ? null
            : new MgmtTable
            {
                State = source.State,
                Id = source.Id,
                Timestamp = source.Timestamp,
                ApplicationId = source.ApplicationId,
                TableName = source.TableName,
                IsReadOnly = source.IsReadOnly,
                DisplayName = source.DisplayName,
                ImportDataRef = source.ImportDataRef,
                TableColumns = source.TableColumns?.Select(a => mapper.Map<MgmtTableColumn, MgmtTableColumn>(a)).ToArray(),
                ImportInformationJson = source.ImportInformationJson,
                ScanProfiles = source.ScanProfiles?.Select(a => mapper.Map<MgmtScanProfile, MgmtScanProfile>(a)).ToArray(),
                ImportConfigurations = source.ImportConfigurations?.Select(a => mapper.Map<MgmtImportConfiguration, MgmtImportConfiguration>(a)).ToArray(),
                ExportConfigurations = source.ExportConfigurations?.Select(a => mapper.Map<MgmtExportConfiguration, MgmtExportConfiguration>(a)).ToArray(),
                CredRules = source.CredRules?.Select(a => mapper.Map<ERPCredRule, ERPCredRule>(a)).ToArray(),
                StopInheritance = source.StopInheritance,
                ExtendedConfiguration = source.ExtendedConfiguration,
                PostOperations = source.PostOperations?.Select(a => mapper.Map<MgmtScriptAction, MgmtScriptAction>(a)).ToArray(),
                InterfaceMapping = source.InterfaceMapping?.Select(a => mapper.Map<MgmtInterfaceMapping, MgmtInterfaceMapping>(a)).ToArray(),
                HasError = source.HasError,
                StaticTable = source.StaticTable,
            };
    }
}
