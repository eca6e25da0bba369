/*
 * Ties one ICredentialObject to string collections of allowed and denied entries, kept separately
 * as direct, inherited and handed-down values.
 */
using System.Collections.Generic;
using System.ServiceModel;
namespace MelnoTec.DMS.ClientPlugin.API.Credentials
{
    public interface ICredentialRule
    {
        bool IsReadOnly { get; }

        ICredentialObject Object { get; set; }

        /// <summary>
        /// The six collections are get-only, so they change by adding and removing items, not by
        /// being replaced.
        /// </summary>
        ICollection<string> Allowed { get; }

        ICollection<string> Denied { get; }

        ICollection<string> InheritedAllowed { get; }

        ICollection<string> InheritedDenied { get; }

        ICollection<string> HandDownAllowed { get; }

        ICollection<string> HandDownDenied { get; }

        string SourceName { get; set; }

        string SourceDisplayName { get; set; }
    }
}
