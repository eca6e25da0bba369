/*
 * Converts the ServerV2 ValidateImportVersionResult into the local ValidateImportVersionResult.
 * Map copies the version, the import flags and the text fields. It maps Error from the ServerV2
 * ImportError to the local ImportError. Then it calls AfterMapping, which fills Changelog from the
 * source's ChangeLog, a name that differs only in casing.
 */
using System;


using MelnoTec.Mapping;

using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    /// <summary>
    /// Changelog is in IgnoredMembers because no source member has that exact spelling;
    /// AfterMapping sets it by hand instead.
    /// </summary>
    [GeneratedMapper(typeof(global::MelnoTec.ERP.Connection.ServerV2.ValidateImportVersionResult), typeof(ValidateImportVersionResult), IgnoredMembers = new string[] { "Changelog" })]
    internal class ValidateImportVersionResultMapper : TypeMapperBase<global::MelnoTec.ERP.Connection.ServerV2.ValidateImportVersionResult, ValidateImportVersionResult>
    {
        // This runs last in Map, after every other member is set, so its Changelog value is the
        // one the result keeps.
        private void AfterMapping(global::MelnoTec.ERP.Connection.ServerV2.ValidateImportVersionResult source, ValidateImportVersionResult destination, IMapper mapper)
        {
            destination.Changelog = source.ChangeLog;
        }

        protected override ValidateImportVersionResult Map(global::MelnoTec.ERP.Connection.ServerV2.ValidateImportVersionResult source, IMapper mapper)
        {
            if (source == null) {
                return null;
            }
            var returnValue = new ValidateImportVersionResult();
            returnValue.Version = source.Version;
            returnValue.CanImport = source.CanImport;
            returnValue.ContainsData = source.ContainsData;
            returnValue.Description = source.Description;
            returnValue.Copyright = source.Copyright;
            // Error changes type here, so mapper.Map is called with different source and target
            // types rather than a clone pairing.
            returnValue.Error = mapper.Map<global::MelnoTec.ERP.Connection.ServerV2.ImportError, ImportError>(source.Error);
            AfterMapping(source, returnValue, mapper);
            return returnValue;
        }

        #region Statics
        #endregion
    }
}
