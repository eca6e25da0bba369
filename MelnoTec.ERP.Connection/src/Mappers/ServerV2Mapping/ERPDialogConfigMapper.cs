/*
 * Maps a whole dialog configuration in both directions between the ServerV2 and Connection types.
 * Each Map copies the scalar members (id, title, help text, layout, script, translation context,
 * icon and the configuration strings) directly and maps the Fields and Actions arrays entry by
 * entry through IMapper. Those entries are handled by the field and action mapper pairs in
 * ERPDialogFieldMapper and ERPDialogActionMapper, so a dialog converted in either direction uses
 * the matching field and action mapper for the same direction.
 */
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    [GeneratedMapper(typeof(ServerV2.ERPDialogConfig), typeof(ERPDialogConfig))]
    internal class ERPDialogConfigMapper : TypeMapperBase<ServerV2.ERPDialogConfig, ERPDialogConfig>
    {
        protected override ERPDialogConfig Map(ServerV2.ERPDialogConfig source, IMapper mapper)
        {
            if (source is null) return null;
            // Fields and Actions stay null when the source has none; otherwise each entry is
            // mapped on its own and collected with ToArray, so the order of entries is kept. A
            // source with three fields gives a three-element array in the same order.
            return new ERPDialogConfig()
            {
                Id                    = source.Id,
                Title                 = source.Title,
                HelpText              = source.HelpText,
                Fields                = source.Fields?.Select(a=>mapper.Map<ServerV2.ERPDialogField, ERPDialogField>(a)).ToArray(),
                LayoutConfig          = source.LayoutConfig,
                Script                = source.Script,
                TranslationContext    = source.TranslationContext,
                ShowSystemFields      = source.ShowSystemFields,
                Actions               = source.Actions?.Select(a=>mapper.Map<ServerV2.ERPDialogAction, ERPDialogAction>(a)).ToArray(),
                IconName              = source.IconName,
                ExtendedConfiguration = source.ExtendedConfiguration,
                ApplicationConfiguration = source.ApplicationConfiguration,
                ApplicationRootDir       = source.ApplicationRootDir,
            };
        }
    }

    [GeneratedMapper(typeof(ERPDialogConfig), typeof(ServerV2.ERPDialogConfig))]
    internal class ERPDialogConfigMapper1 : TypeMapperBase<ERPDialogConfig, ServerV2.ERPDialogConfig>
    {
        /// <summary>
        /// Reverse direction of ERPDialogConfigMapper with the same member list; a member added to
        /// one needs adding to the other.
        /// </summary>
        protected override ServerV2.ERPDialogConfig Map(ERPDialogConfig source, IMapper mapper)
        {
            if (source is null) return null;
            // Here the field and action entries go through the Connection-to-ServerV2 mappers,
            // ERPDialogFieldMapper1 and ERPDialogActionMapper1.
            return new ServerV2.ERPDialogConfig()
            {
                Id                    = source.Id,
                Title                 = source.Title,
                HelpText              = source.HelpText,
                Fields                = source.Fields?.Select(a=>mapper.Map<ERPDialogField, ServerV2.ERPDialogField>(a)).ToArray(),
                LayoutConfig          = source.LayoutConfig,
                Script                = source.Script,
                TranslationContext    = source.TranslationContext,
                ShowSystemFields      = source.ShowSystemFields,
                Actions               = source.Actions?.Select(a=>mapper.Map<ERPDialogAction, ServerV2.ERPDialogAction>(a)).ToArray(),
                IconName              = source.IconName,
                ExtendedConfiguration = source.ExtendedConfiguration,
                ApplicationConfiguration = source.ApplicationConfiguration,
                ApplicationRootDir       = source.ApplicationRootDir,
            };
        }
    }
}
