using System.Windows.Forms;

namespace MelnoTec.DMS.ClientPlugin.API
{
	/// <summary>
	/// Public interface to a plugin's dialog creator
	/// </summary>
    public interface IAppParentWindow : IParentWindowEx
    {
        /// <summary>
        /// Title and IconName can be set, so the plugin can change the window's caption and icon
        /// after creation.
        /// </summary>
        string Title { get; set; }
        /// <summary>
        /// IconName is a resource name and not a file path.
        /// </summary>
        string IconName { get; set; } //forLocal client plugins -> resource mapping needed
    }
}
