/*
 * Maps export configurations in both directions between the client model and ServerV2. The
 * client-to-server mapper builds the server object in one initializer and then runs AfterMapping,
 * which rebuilds Tables and Fields from the source; nested fields and tables go through the
 * injected mapper. The server-to-client mapper copies the scalar settings, fills in a display icon
 * when the server sends none, and always gives the client a non-null Tables array.
 */
using MelnoTec.Mapping.Abstractions;
using System.Linq;
using MgmtExportConfigurationServerV2 = MelnoTec.ERP.Connection.ServerV2.MgmtExportConfiguration;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    /// <summary>
    /// Converts server data structures to client data structures for mgmt export configuration
    /// </summary>
    [GeneratedMapper(typeof(MgmtExportConfiguration), typeof(MgmtExportConfigurationServerV2))]
    class MgmtExportConfigurationMapper : TypeMapperBase<MgmtExportConfiguration, MgmtExportConfigurationServerV2>
    {
        /// <summary>
        /// Replaces the destination's Tables and Fields with freshly mapped arrays from the source;
        /// a null source list sets the destination list to null.
        /// </summary>
        void AfterMapping(MgmtExportConfiguration source, MgmtExportConfigurationServerV2 destination, IMapper mapper)
        {
            destination.Tables = source.Tables?.Select(t => mapper.Map<MgmtExportTable, ERP.Connection.ServerV2.MgmtExportTable>(t)).ToArray();
            destination.Fields = source.Fields?.Select(f => mapper.Map<MgmtExportField, ERP.Connection.ServerV2.MgmtExportField>(f)).ToArray();
        }
        protected override MgmtExportConfigurationServerV2 Map(MgmtExportConfiguration source, IMapper mapper)
        {
            // A null client configuration maps to null, and AfterMapping is skipped.
            if (source is null)
                return null;
            var retval = new MgmtExportConfigurationServerV2
            {
                InternalName = source.InternalName,
                DisplayName = source.DisplayName,
                ExportTypeId = source.ExportTypeId,
                Version = source.Version,
                MultiExport = source.MultiExport,
                AdditioanlConfigJson = source.AdditioanlConfigJson,
                IsActive = source.IsActive,
                IsActiveExpression = source.IsActiveExpression,
                Fields = source.Fields?.Select(a => mapper.Map<MgmtExportField, ERP.Connection.ServerV2.MgmtExportField>(a)).ToArray(),
                IconName = source.IconName,
                IsReadOnly = source.IsReadOnly,
                RootDisplayName = source.RootDisplayName,
                Tables = source.Tables?.Select(a => mapper.Map<MgmtExportTable, ERP.Connection.ServerV2.MgmtExportTable>(a)).ToArray(),
                ConfigurationVersion = source.ConfigurationVersion,
                PostOperation = source.PostOperation,
                DataProcessingFunction = source.DataProcessingFunction,
            };
            // Runs after the initializer, so whatever AfterMapping assigns is what the caller
            // receives.
            AfterMapping(source, retval, mapper);
            return retval;
        }
    }

    /// <summary>
    /// Maps Server V2 configurations
    /// </summary>
    class MgmtExportConfigurationMapper1 : TypeMapperBase<ServerV2.MgmtExportConfiguration, MgmtExportConfiguration>
    {
        /// <summary>
        /// Fields is mapped as a whole array through the injected mapper, while the icon and Tables
        /// are handled in the steps below.
        /// </summary>
        protected override MgmtExportConfiguration Map(ServerV2.MgmtExportConfiguration source, IMapper mapper)
        {
            var retVal = new MgmtExportConfiguration
            {
                AdditioanlConfigJson = source.AdditioanlConfigJson,
                DisplayName = source.DisplayName,
                InternalName = source.InternalName,
                ExportTypeId = source.ExportTypeId,
                Fields = mapper.Map<ServerV2.MgmtExportField[], MgmtExportField[]>(source.Fields),
                RootDisplayName = source.RootDisplayName,
                IsActive = source.IsActive,
                IsActiveExpression = source.IsActiveExpression,
                MultiExport = source.MultiExport,
                Version = source.Version,
                IconName = source.IconName,
                IsReadOnly = source.IsReadOnly,
            };

            // Only a missing icon gets a default; an icon sent by the server is kept as is, even
            // for a known InternalName.
            if (retVal.IconName is null)
            {
                // Picks the icon by InternalName: for example "__datev_online" gets
                // "far-money-bill-alt" and "__clipboard" gets "far-clipboard". Any name not
                // listed, including null, falls through to "fas-upload".
                switch (source.InternalName)
                {
                    case "__sepa": retVal.IconName = "fas-euro-sign"; break;
                    case "__datev_export":
                    case "__datev_online":
                    case "__datev_pro":
                        retVal.IconName = "far-money-bill-alt"; break;
                    case "__clipboard": retVal.IconName = "far-clipboard"; break;
                    default:
                        retVal.IconName = "fas-upload"; break;
                }
            }

            // A null server table list becomes an empty array, so client code can iterate Tables
            // without a null check; a non-null list is mapped as a whole array.
            if (source.Tables is object)
            {
                retVal.Tables = mapper.Map<ServerV2.MgmtExportTable[], MgmtExportTable[]>(source.Tables);
            }
            else
            {
                retVal.Tables = System.Array.Empty<MgmtExportTable>();
            }

            // These three values are copied unchanged. None of the earlier steps reads them, so
            // their position after the icon and table logic does not matter.
            retVal.ConfigurationVersion = source.ConfigurationVersion;
            retVal.PostOperation = source.PostOperation;
            retVal.DataProcessingFunction = source.DataProcessingFunction;

            return retVal;
        }
    }
}
