using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers
{
    /// <summary>
    /// Copies the root properties. The ScanTemplates elements are copied as they are, while
    /// CredRules and Menu entries are each mapped.
    /// </summary>
    [global::MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(global::MgmtRootProperties), typeof(global::MgmtRootProperties))]
    internal class MgmtRootPropertiesMgmtRootPropertiesMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MgmtRootProperties, global::MgmtRootProperties>
    {
        protected override global::MgmtRootProperties Map(global::MgmtRootProperties source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if(source is null)
                return null;
            
            return new global::MgmtRootProperties()
            {
                State = source.State,
                ExtendedConfiguration = source.ExtendedConfiguration,
                ScanTemplates = source.ScanTemplates?.ToArray(),
                CredRules = source.CredRules?.Select(a => mapper.Map<global::ERPCredRule, global::ERPCredRule>(a))?.ToArray(),
                UserConfiguration = source.UserConfiguration,
                Menu = source.Menu?.Select(a => mapper.Map<global::IERPMenu, global::IERPMenu>(a))?.ToArray()
            };
        }
    }
}
