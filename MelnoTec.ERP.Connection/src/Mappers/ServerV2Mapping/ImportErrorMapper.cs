/*
 * Converts a ServerV2 ImportError into this library's ImportError, and only this direction appears
 * here. Map passes Params through the shared IMapper as a string-to-string dictionary, and
 * AfterMapping then sets Type, which IgnoredMembers excludes. A null source gives null.
 */
using System;
using System.Collections.Generic;
using MelnoTec.Mapping.Abstractions;

#nullable enable

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping;

[GeneratedMapper(typeof(MelnoTec.ERP.Connection.ServerV2.ImportError), typeof(ImportError), IgnoredMembers = new string[] { "Type" })]
internal class ImportErrorMapper
    : TypeMapperBase<MelnoTec.ERP.Connection.ServerV2.ImportError, ImportError>
{
    private void AfterMapping(MelnoTec.ERP.Connection.ServerV2.ImportError source, ImportError destination, IMapper mapper)
    {
        // Type is not copied as is: it is turned into text with the "g" format string and stored
        // as a string.
        destination.Type = source.Type.ToString("g");
    }

    protected override ImportError? Map(MelnoTec.ERP.Connection.ServerV2.ImportError? source, IMapper mapper)
    {
        if (source is null)
            return null;

        var destination = new ImportError
        {
            Params = mapper.Map<System.Collections.Generic.Dictionary<string, string>, System.Collections.Generic.Dictionary<string, string>>(source.Params),
        };
        AfterMapping(source, destination, mapper);
        return destination;
    }
}
