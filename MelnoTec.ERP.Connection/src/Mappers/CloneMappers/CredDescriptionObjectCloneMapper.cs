/*
 * Copies a CredDescriptionObject tree. Scalar fields are assigned directly, and each CredRule goes
 * to mapper.Map as an ERPCredRule. Each SubItem is sent back to mapper.Map as a
 * CredDescriptionObject, the pairing this class is declared for, so the copy walks down the whole
 * tree.
 */
using MelnoTec.Mapping;

using MelnoTec.Mapping.Abstractions;
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers.CloneMappers
{
    [GeneratedMapper(typeof(CredDescriptionObject), typeof(CredDescriptionObject))]
    internal class CredDescriptionObjectCloneMapper : TypeMapperBase<CredDescriptionObject, CredDescriptionObject>
    {
        protected override CredDescriptionObject Map(CredDescriptionObject source, IMapper mapper)
        {
            if (source == null) {
                return null;
            }
            var returnValue = new CredDescriptionObject();
            returnValue.Id = source.Id;
            returnValue.DisplayName = source.DisplayName;
            // The walk stops at items whose SubItems is null or empty. For example, a root with
            // two childless children leads to three Map calls in all.
            returnValue.SubItems = source.SubItems?.Select(a => mapper.Map<CredDescriptionObject, CredDescriptionObject>(a)).ToArray();
            returnValue.WithInheritance = source.WithInheritance;
            returnValue.InheritRules = source.InheritRules;
            returnValue.CredRules = source.CredRules?.Select(a => mapper.Map<ERPCredRule, ERPCredRule>(a)).ToArray();
            returnValue.Timestamp = source.Timestamp;
            return returnValue;
        }

        #region Statics
        #endregion
    }
}
