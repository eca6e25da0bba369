/*
 * Copies a dialog by sending Table, Interface, each entry of Fields and each entry of Actions
 * through the given mapper. Ids, names, title, help text, layout, script and flags are assigned
 * directly. Fields and Actions become new arrays that keep the source order, and a null list stays
 * null. Whatever the mapper does with dialog fields, such as copying their nested columns and
 * views, happens during this one call.
 */
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers
{
    /// <summary>
    /// Copies a dialog together with its table, interface, fields and actions. The ids such as
    /// TableId and InterfaceId are copied apart from the nested objects, so the copy keeps whatever
    /// id and object the source had, even where they disagree.
    /// </summary>
    [global::MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(global::MelnoTec.ERP.Connection.MgmtDialog), typeof(global::MelnoTec.ERP.Connection.MgmtDialog))]
    internal class MgmtDialogMgmtDialogMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MelnoTec.ERP.Connection.MgmtDialog, global::MelnoTec.ERP.Connection.MgmtDialog>
    {
        /// <summary>
        /// Every nested copy goes through the mapper passed in, so this method only decides which
        /// members are mapped and which are assigned.
        /// </summary>
        protected override global::MelnoTec.ERP.Connection.MgmtDialog Map(global::MelnoTec.ERP.Connection.MgmtDialog source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            // A null dialog returns null at once, so no nested Map call runs for it.
            if(source is null)
                return null;
            
            return new global::MelnoTec.ERP.Connection.MgmtDialog()
            {
                // Id, TableId and InterfaceId are copied unchanged, so the copy carries the same
                // identity and links as the source. LayoutConfig, Script and ExtendedConfiguration
                // are assigned directly and are shared if they are reference types. For example, a
                // dialog with four fields and two actions gives new arrays of four and two mapped
                // entries, each filled by ToArray before this method returns.
                Id = source.Id,
                State = source.State,
                IsInternal = source.IsInternal,
                Timestamp = source.Timestamp,
                ApplicationId = source.ApplicationId,
                TableId = source.TableId,
                Table = mapper.Map<global::MelnoTec.ERP.Connection.MgmtTable, global::MelnoTec.ERP.Connection.MgmtTable>(source.Table),
                InterfaceId = source.InterfaceId,
                Interface = mapper.Map<global::MelnoTec.ERP.Connection.MgmtInterface, global::MelnoTec.ERP.Connection.MgmtInterface>(source.Interface),
                Name = source.Name,
                InternalName = source.InternalName,
                TableName = source.TableName,
                IsReadOnly = source.IsReadOnly,
                Title = source.Title,
                HelpText = source.HelpText,
                LayoutConfig = source.LayoutConfig,
                Script = source.Script,
                ShowSystemFields = source.ShowSystemFields,
                Fields = source.Fields?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.MgmtDialogField, global::MelnoTec.ERP.Connection.MgmtDialogField>(a))?.ToArray(),
                Actions = source.Actions?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.MgmtDialogAction, global::MelnoTec.ERP.Connection.MgmtDialogAction>(a))?.ToArray(),
                IconName = source.IconName,
                ExtendedConfiguration = source.ExtendedConfiguration,
                SingleEntityOnly = source.SingleEntityOnly,
                HasError = source.HasError
            };
        }
    }
}
