namespace TorroNix
{
    using MelnoTec.DMS.ClientPlugin.API;
    using System.Collections.Generic;

    /// <summary>
    /// Container for the action sets a view exposes. All three collections start empty and are
    /// never null.
    /// </summary>
    internal class ViewActions
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ViewActions"/> class.
        /// </summary>
        public ViewActions()
        {
            this.DefaultActions = new HashSet<string>();
            this.AdditionalActions = new List<IAction>();
            this.AdditionalToolbarActions = new List<IToolbarAction>();
        }

        /// <summary>
        /// Gets the default actions.
        /// </summary>
        /// <value>The default actions.</value>
        public HashSet<string> DefaultActions { get; private set; }

        /// <summary>
        /// Gets the additional actions.
        /// </summary>
        /// <value>The additional actions.</value>
        public List<IAction> AdditionalActions { get; private set; }

        /// <summary>
        /// Gets the additional toolbar actions.
        /// </summary>
        /// <value>The additional actions.</value>
        public List<IToolbarAction> AdditionalToolbarActions { get; private set; }
    }
}
