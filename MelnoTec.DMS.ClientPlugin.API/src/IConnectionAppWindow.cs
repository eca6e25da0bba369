/*
 * Extends IAppWindow with an AddonId string.
 */
namespace MelnoTec.DMS.ClientPlugin.API
{
    public interface IConnectionAppWindow : IAppWindow
    {
        string AddonId { get; }
    }
}
