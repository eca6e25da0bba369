using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.API
{
    /// <summary>
    /// Id doubles as the key for the window, so a duplicate Id across plugins collides.
    /// </summary>
    public interface IAppWindow
    {
        /// <summary>
        /// must be unique across all user and plugin windows, suggested: &lt;plugin-name&gt;.&lt;window-name&gt;
        /// </summary>
        string Id { get; }

        /// <summary>
        /// window type ('UserWindow', 'GlobalWindow')
        /// </summary>
        string Type { get; }

        /// <summary>
        /// Creates the dialog's UIElement.
        /// This is only used to create the visual representation.
        /// </summary>
        UIElement Control { get; }
    }
}
