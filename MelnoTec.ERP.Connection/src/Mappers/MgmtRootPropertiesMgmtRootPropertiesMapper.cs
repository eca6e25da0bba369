/*
 * Copies the root properties. ScanTemplates gets a new array holding the same elements, while each
 * CredRules entry and each Menu entry is sent through the given mapper. State,
 * ExtendedConfiguration and UserConfiguration are assigned directly.
 */
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers
{
    /// <summary>
    /// Copies the root properties. The ScanTemplates elements are copied as they are, while
    /// CredRules and Menu entries are each mapped.
    /// </summary>
    [global::MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(global::MelnoTec.ERP.Connection.MgmtRootProperties), typeof(global::MelnoTec.ERP.Connection.MgmtRootProperties))]
    internal class MgmtRootPropertiesMgmtRootPropertiesMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MelnoTec.ERP.Connection.MgmtRootProperties, global::MelnoTec.ERP.Connection.MgmtRootProperties>
    {
        protected override global::MelnoTec.ERP.Connection.MgmtRootProperties Map(global::MelnoTec.ERP.Connection.MgmtRootProperties source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            // A null source returns null before any of its lists are read.
            if(source is null)
                return null;
            
            return new global::MelnoTec.ERP.Connection.MgmtRootProperties()
            {
                // Menu entries are mapped with IERPMenu as both the source and target type, so
                // which mapping handles each concrete menu entry is decided by the mapper. A null
                // list stays null, and each non-null list becomes a new array in the same order.
                State = source.State,
                ExtendedConfiguration = source.ExtendedConfiguration,
                ScanTemplates = source.ScanTemplates?.ToArray(),
                CredRules = source.CredRules?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.ERPCredRule, global::MelnoTec.ERP.Connection.ERPCredRule>(a))?.ToArray(),
                UserConfiguration = source.UserConfiguration,
                Menu = source.Menu?.Select(a => mapper.Map<global::MelnoTec.ERP.Connection.IERPMenu, global::MelnoTec.ERP.Connection.IERPMenu>(a))?.ToArray()
            };
        }
    }
}
