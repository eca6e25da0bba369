using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers
{
    /// <summary>
    /// Copies a dialog together with its table, interface, fields and actions. The ids such as
    /// TableId and InterfaceId are copied apart from the nested objects, so the copy keeps whatever
    /// id and object the source had, even where they disagree.
    /// </summary>
    [global::MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(global::MgmtDialog), typeof(global::MgmtDialog))]
    internal class MgmtDialogMgmtDialogMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MgmtDialog, global::MgmtDialog>
    {
        protected override global::MgmtDialog Map(global::MgmtDialog source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if(source is null)
                return null;
            
            return new global::MgmtDialog()
            {
                Id = source.Id,
                State = source.State,
                IsInternal = source.IsInternal,
                Timestamp = source.Timestamp,
                ApplicationId = source.ApplicationId,
                TableId = source.TableId,
                Table = mapper.Map<global::MgmtTable, global::MgmtTable>(source.Table),
                InterfaceId = source.InterfaceId,
                Interface = mapper.Map<global::MgmtInterface, global::MgmtInterface>(source.Interface),
                Name = source.Name,
                InternalName = source.InternalName,
                TableName = source.TableName,
                IsReadOnly = source.IsReadOnly,
                Title = source.Title,
                HelpText = source.HelpText,
                LayoutConfig = source.LayoutConfig,
                Script = source.Script,
                ShowSystemFields = source.ShowSystemFields,
                Fields = source.Fields?.Select(a => mapper.Map<global::MgmtDialogField, global::MgmtDialogField>(a))?.ToArray(),
                Actions = source.Actions?.Select(a => mapper.Map<global::MgmtDialogAction, global::MgmtDialogAction>(a))?.ToArray(),
                IconName = source.IconName,
                ExtendedConfiguration = source.ExtendedConfiguration,
                SingleEntityOnly = source.SingleEntityOnly,
                HasError = source.HasError
            };
        }
    }
}
