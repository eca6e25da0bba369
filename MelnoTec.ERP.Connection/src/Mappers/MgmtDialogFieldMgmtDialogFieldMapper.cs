/*
 * Copies a dialog field by asking the given mapper for copies of its column, interface field and
 * view, and for each entry of its Configuration list, while names, expressions and flags are
 * assigned directly. How deep the nested copies go is decided by the mappings that the mapper uses
 * for those types, not by this class.
 */
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers
{
    /// <summary>
    /// Copies a dialog field and sends its nested column, interface field and view through the
    /// mapper, so they come back as copies and not as shared references.
    /// </summary>
    [global::MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(global::MelnoTec.ERP.Connection.MgmtDialogField), typeof(global::MelnoTec.ERP.Connection.MgmtDialogField))]
    internal class MgmtDialogFieldMgmtDialogFieldMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MelnoTec.ERP.Connection.MgmtDialogField, global::MelnoTec.ERP.Connection.MgmtDialogField>
    {
        /// <summary>
        /// The mapper argument is passed into every nested Map call and each Select lambda, so all
        /// nested objects are copied through the same mapper instance.
        /// </summary>
        protected override global::MelnoTec.ERP.Connection.MgmtDialogField Map(global::MelnoTec.ERP.Connection.MgmtDialogField source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            // Returns null for a null field before touching any member, so none of the nested Map
            // calls run.
            if(source is null)
                return null;
            
            return new global::MelnoTec.ERP.Connection.MgmtDialogField()
            {
                // Configuration is built eagerly, because ToArray runs the Select at once. The
                // copy therefore holds a finished array and not a query still tied to the source's
                // list; a null Configuration stays null, and three entries give a new array of
                // three mapped entries.
                State = source.State,
                Field = mapper.Map<global::MelnoTec.ERP.Connection.MgmtTableColumn, global::MelnoTec.ERP.Connection.MgmtTableColumn>(source.Field),
                InterfaceField = mapper.Map<global::MelnoTec.ERP.Connection.MgmtInterfaceField, global::MelnoTec.ERP.Connection.MgmtInterfaceField>(source.InterfaceField),
                Name = source.Name,
                DisplayName = source.DisplayName,
                IsReadOnlyExpr = source.IsReadOnlyExpr,
                IsVisibleExpr = source.IsVisibleExpr,
                View = mapper.Map<global::MelnoTec.ERP.Connection.MgmtView, global::MelnoTec.ERP.Connection.MgmtView>(source.View),
                IsReadOnly = source.IsReadOnly,
                Configuration = source.Configuration?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.MgmtDialogFieldConfig, global::MelnoTec.ERP.Connection.MgmtDialogFieldConfig>(a))?.ToArray()
            };
        }
    }
}
