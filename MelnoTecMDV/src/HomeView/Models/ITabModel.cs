namespace TorroNix.HomeView.Models
{
    /// <summary>A tab of a tab window: the home view or an app window (DMS window, plug-in window).</summary>
    internal interface ITabModel
    {
        /// <summary>The tab's window id (unique).</summary>
        string Id { get; }

        /// <summary>The window type ('UserWindow', 'GlobalWindow', ...).</summary>
        string Type { get; }

        string Title { get; }

        string IconName { get; }

        /// <summary>The tab window holding the tab has closed.</summary>
        void OnWindowManagerClosing();
    }
}
