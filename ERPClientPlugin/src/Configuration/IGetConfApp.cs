using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP.Configuration
{
    /// <summary>
    /// A configuration item that belongs to an application's configuration.
    /// </summary>
    internal interface IGetConfApp
    {
        ConfApplication ConfApplication { get; }
    }
}
