using System.Linq;

namespace MelnoTec.SME.SharedTypes.Menu
{
    /// <summary>
    /// Where a menu entry takes its badge count from: a view of an application and a filter on it.
    /// </summary>
    public interface IIndicatorConfig
    {
        string IndicatorAppName { get; set; }
        string IndicatorViewName { get; set; }
        string IndicatorFilter { get; set; }
    }

    /// <summary>
    /// Kind of an entry in the legacy menu configuration (the "menu" array of an application's or
    /// the root's extended configuration).
    /// </summary>
    public enum MenuConfigType
    {
        ViewItem = 0,
        GroupItem = 1,
        RefItem = 2,
        ActionItem = 3,
        Application = 4,
        Action = 5,
    }

    /// <summary>
    /// One main entry of the legacy menu configuration; its actions are the sub entries.
    /// </summary>
    public class MainMenuConfig : IIndicatorConfig
    {
        public MenuConfigType Type { get; set; }
        public string Name { get; set; }
        public string Icon { get; set; }
        public string MergeGroup { get; set; }
        public string AppName { get; set; }
        public string ViewName { get; set; }
        public bool Hidden { get; set; }
        public string IndicatorAppName { get; set; }
        public string IndicatorViewName { get; set; }
        public string IndicatorFilter { get; set; }
        public SubMenuConfig[] Actions { get; set; }

        /// <summary>
        /// Copies the entry and each of its actions, so the copy can be changed alone.
        /// </summary>
        public MainMenuConfig Clone()
        {
            var copy = (MainMenuConfig)MemberwiseClone();
            copy.Actions = Actions?.Select(a => a?.Clone()).ToArray();
            return copy;
        }
    }

    /// <summary>
    /// One action of a legacy main menu entry: a view to open, optionally with a view action.
    /// </summary>
    public class SubMenuConfig : IIndicatorConfig
    {
        public MenuConfigType Type { get; set; }
        public string Name { get; set; }
        public string Icon { get; set; }
        public string AppName { get; set; }
        public string ViewName { get; set; }
        public string ViewAction { get; set; }
        public string ViewActionParameter { get; set; }
        public bool SelectEntites { get; set; }
        public string SelectionFilter { get; set; }
        public string IndicatorAppName { get; set; }
        public string IndicatorViewName { get; set; }
        public string IndicatorFilter { get; set; }

        public SubMenuConfig Clone() => (SubMenuConfig)MemberwiseClone();
    }

    /// <summary>
    /// A user's own settings of the menu (stored as the user configuration of the root or of an
    /// application): the ids of the entries marked as favourites.
    /// </summary>
    public class RootUserConfiguration
    {
        public System.Collections.Generic.List<string> Favourites { get; set; }
    }
}
