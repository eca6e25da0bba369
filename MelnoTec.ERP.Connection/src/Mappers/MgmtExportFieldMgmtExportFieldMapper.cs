/*
 * Copies an export field. All of its scalar settings are assigned directly, and each entry of
 * SubFields is sent back through the mapper as another MgmtExportField. The copy of a group
 * therefore gets a new SubFields array of mapped children, built one nested Map call per level.
 */
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers
{
    /// <summary>
    /// Copies an export field. SubFields go back through this same mapping, so a whole tree of
    /// groups and fields is copied to any depth.
    /// </summary>
    [global::MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(global::MelnoTec.ERP.Connection.MgmtExportField), typeof(global::MelnoTec.ERP.Connection.MgmtExportField))]
    internal class MgmtExportFieldMgmtExportFieldMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MelnoTec.ERP.Connection.MgmtExportField, global::MelnoTec.ERP.Connection.MgmtExportField>
    {
        /// <summary>
        /// The mapper argument is handed to the recursive Map call for every child, so the whole
        /// tree is copied through the same mapper.
        /// </summary>
        protected override global::MelnoTec.ERP.Connection.MgmtExportField Map(global::MelnoTec.ERP.Connection.MgmtExportField source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            // A null field returns null, and a field with null SubFields ends the recursion at
            // that branch.
            if(source is null)
                return null;
            
            return new global::MelnoTec.ERP.Connection.MgmtExportField()
            {
                // IsGroup is copied as a flag and is not checked against whether SubFields is
                // present. For example, a group with SubFields [a, b], where a has no SubFields,
                // gives a copy with a new two-entry array; the copy of a keeps SubFields null.
                Name = source.Name,
                DisplayName = source.DisplayName,
                TableColumnName = source.TableColumnName,
                Expression = source.Expression,
                DMSField = source.DMSField,
                DMSSubField = source.DMSSubField,
                CanBeExpression = source.CanBeExpression,
                CanBeRef = source.CanBeRef,
                IsDynamicField = source.IsDynamicField,
                CanBeSystemField = source.CanBeSystemField,
                DataType = source.DataType,
                Optional = source.Optional,
                ShowInDialog = source.ShowInDialog,
                IsGroup = source.IsGroup,
                SubFields = source.SubFields?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.MgmtExportField, global::MelnoTec.ERP.Connection.MgmtExportField>(a))?.ToArray()
            };
        }
    }
}
