using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.SME.GUI.Views;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views
{
    /// <summary>
    ///     ERP connections page
    /// </summary>
    /// <seealso cref="AppWindow" />
    /// <seealso cref="IConnectionAppWindow" />
    public class ConnectionAppWindow : AppWindow, IConnectionAppWindow
    {
        /// <summary>
        /// Null when built by the parameterless constructor, in which case AddonId is null.
        /// </summary>
        private ConnectionAddon m_addon;

        /// <summary>
        ///     Initializes a new instance of the <see cref="ConnectionAppWindow" /> class.
        /// </summary>
        public ConnectionAppWindow() { }

        /// <inheritdoc />
        internal ConnectionAppWindow(ConnectionAddon addon, string type) : base(type)
        {
            m_addon = addon;
        }

        /// <inheritdoc />
        public string AddonId => m_addon?.AddonId;
    }
}
