/*
 * Produces a new MgmtCounter from an existing one by assigning each listed value, from Name
 * through IsReadOnly, including StartValue, NextValue and Timestamp, to a fresh instance. The
 * result is always a distinct object from the source.
 */
namespace MelnoTec.ERP.Connection.Mappers
{
    [global::MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(global::MelnoTec.ERP.Connection.MgmtCounter), typeof(global::MelnoTec.ERP.Connection.MgmtCounter))]
    internal class MgmtCounterMgmtCounterMapper : global::MelnoTec.Mapping.Abstractions.TypeMapperBase<global::MelnoTec.ERP.Connection.MgmtCounter, global::MelnoTec.ERP.Connection.MgmtCounter>
    {
        protected override global::MelnoTec.ERP.Connection.MgmtCounter Map(global::MelnoTec.ERP.Connection.MgmtCounter source, global::MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            // A null source yields null instead of an empty MgmtCounter, so callers must check the
            // result before reading its values.
            if(source is null)
                return null;
            
            return new global::MelnoTec.ERP.Connection.MgmtCounter()
            {
                Name = source.Name,
                DisplayName = source.DisplayName,
                Mask = source.Mask,
                StartValue = source.StartValue,
                NextValue = source.NextValue,
                Timestamp = source.Timestamp,
                ApplicationId = source.ApplicationId,
                State = source.State,
                IsReadOnly = source.IsReadOnly
            };
        }
    }
}
