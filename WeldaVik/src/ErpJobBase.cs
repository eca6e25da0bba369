/*
 * Base for import jobs that need an ERP connection. Connect checks the configuration, asks the
 * shared DmsSessionManager for a connection under the profile given at construction, and exposes
 * it as ERPConnection. Wait messages go only to the info log, and ProgressStatus is a shared dummy
 * instance.
 */
using MelnoTec.Common;
using MelnoTec.Common.Expression;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.DMSXImport;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.DMS.PAC;
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Util;
using Newtonsoft.Json;

abstract class ErpJobBase : ImportJobBase
{
    private string erpProfile;

    protected ErpJobBase(string name, IConfig config, string erpProfile) : base(name, config)
    {
        this.erpProfile = erpProfile;
    }

    public MelnoTec.ERP.Connection.ERPConnection ERPConnection { get; private set; }

    public MelnoTec.Common.IProgressStatus ProgressStatus { get { return Singleton<DummyProgressStatus, DummyProgressStatus>.Instance; } }

    public void SetWaitMessage(string message)
    {
        Logging.WriteInfo(message);
    }

    public void SetWaitSubMessage(string submessage)
    {
        Logging.WriteInfo(submessage);
    }

    /// <summary>
    /// Returns 0 on success and 4 when the required configuration section is missing or no
    /// connection is obtained; on the missing-section path ERPConnection keeps whatever value it
    /// had.
    /// </summary>
    protected int Connect()
    {
        if (!Config.HasSection(StringTable.Get(-1086278350)))
        {
            Logging.WriteError(StringTable.Get(-1086279376));
            return 4;
        }

        ERPConnection = Singleton<DmsSessionManager, DmsSessionManager>.Instance.GetErpConnection(DmsSessionManager.GetImportSection(Config), erpProfile, DmsSessionManager.ResolveServerName(Config));

        if (ERPConnection == null)
            return 4;

        return 0;
    }
}
