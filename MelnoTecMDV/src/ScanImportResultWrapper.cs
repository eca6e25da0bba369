using System.Collections.Generic;
using System.Linq;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.Connection.Types;

namespace TorroNix
{
    /// <summary>The server's scan import result as plug-ins see it.</summary>
    internal class ScanImportResultWrapper : IScanImportResult
    {
        /// <summary>
        /// The results are copied into these, so plug-ins never hold the server's result objects.
        /// </summary>
        private class Element : IScanImportElementResult
        {
            public int Count { get; set; }
            public string Name { get; set; }
            public string Detail { get; set; }
        }

        public ScanImportResultWrapper(ScanImportResult result)
        {
            // A null list from the server becomes an empty one, so plug-ins never see null.
            IReadOnlyList<IScanImportElementResult> Wrap(List<ScanImportElementResult> l) => (l ?? new List<ScanImportElementResult>()).Select(a => new Element { Count = a.Count, Name = a.Name, Detail = a.Detail }).ToList();
            Sucessfull = Wrap(result.Sucessfull);
            Failed = Wrap(result.Failed);
            Invalid = Wrap(result.Invalid);
        }

        /// <summary>
        /// The spelling matches the IScanImportResult member this implements.
        /// </summary>
        public IReadOnlyList<IScanImportElementResult> Sucessfull { get; }
        public IReadOnlyList<IScanImportElementResult> Failed { get; }
        public IReadOnlyList<IScanImportElementResult> Invalid { get; }
    }

    /// <summary>A server's SMTP configuration as plug-ins see it.</summary>
    internal class MailConfigurationWrapper : IMailConfiguration
    {
        public MailConfigurationWrapper(SmtpConnectionConfiguration configuration)
        {
            Name = configuration.Name;
            DisplayName = configuration.DisplayName;
        }

        public string Name { get; }
        public string DisplayName { get; }
    }

    /// <summary>Codes of the connection errors the host gives plug-ins (beside -101 internal, -103 outdated client).</summary>
    internal enum ConnectionError : long
    {
        /// <summary>
        /// These are fixed codes that plug-ins compare against. Renumbering would break that.
        /// </summary>
        UnknownConnectionURI = -102,
        NotAutenticated = -105,
    }
}
