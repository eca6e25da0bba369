/*
 * A mail configuration identified by Name, with a DisplayName to show.
 */
namespace MelnoTec.DMS.ClientPlugin.API
{
    public interface IMailConfiguration
    {
        string Name { get; }
        string DisplayName { get; }
    }
}
