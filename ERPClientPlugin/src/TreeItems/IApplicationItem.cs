using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP.TreeItems
{
    /// <summary>
    /// A designer tree item that belongs to an application and follows its changes.
    /// </summary>
    internal interface IApplicationItem
    {
        void SetApplication(MgmtApplication app);
    }
}
