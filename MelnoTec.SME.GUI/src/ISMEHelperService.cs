using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;

namespace MelnoTec.SME.GUI
{
    /// <summary>
    /// Helper service of the SME views (<see cref="SMEHelperService"/>): the view's helper service
    /// (messages, owner window, dispatcher, loading decorator) that is at the same time the parent
    /// window handed to plugin code, progress jobs and hosted dialogs.
    /// </summary>
    public interface ISMEHelperService : IHelperService, IParentWindow
    {
    }
}
