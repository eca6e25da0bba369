using System.Collections.Generic;

namespace MelnoTec.DMS.ClientPlugin.API
{
    public interface IScanImportElementResult
    {
        /// <summary>
        /// Count of succesful/invalid/failed imports
        /// </summary>
        int Count { get; }

        /// <summary>
        /// import element name
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Detail text describing what happened during the import process
        /// </summary>
        string Detail { get; }
    }

    public interface IScanImportResult
    {
        /// <summary>
        /// Each list groups element results by outcome; an empty list means no element had that
        /// outcome.
        /// </summary>
        IReadOnlyList<IScanImportElementResult> Sucessfull { get; }

        IReadOnlyList<IScanImportElementResult> Failed { get; }

        /// <summary>
        /// Invalid is kept apart from Failed, so sum Count across all three lists to get the total.
        /// </summary>
        IReadOnlyList<IScanImportElementResult> Invalid { get; }
    }
}
