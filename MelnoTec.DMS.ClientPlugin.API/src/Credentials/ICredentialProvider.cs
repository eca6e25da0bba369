/*
 * Supplies credential infos, objects and rules, and accepts a replacement rule set through
 * SetCredentialRules. It also offers an AcquireLock/ReleaseLock pair, where AcquireLock reports
 * success as a bool.
 */
using System.Collections.Generic;
namespace MelnoTec.DMS.ClientPlugin.API.Credentials
{
    public interface ICredentialProvider
    {
        bool AcquireLock();

        void ReleaseLock();

        IEnumerable<ICredentialInfo> GetCredentialInfos();

        IEnumerable<ICredentialObject> GetCredentialObjects();

        IEnumerable<ICredentialRule> GetCredentialRules();

        void SetCredentialRules(IEnumerable<ICredentialRule> rules);

        bool UseInheritance();

        string GetName();
    }
}
