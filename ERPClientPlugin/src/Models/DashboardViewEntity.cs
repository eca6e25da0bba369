using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    /// <summary>
    /// A row of a dashboard view: its Id names the view the row leads to, ObjectName the object it stands for
    /// ("action_" + name) and ActionType the action to run on it (TYPE_DASHBOARD_ACTION: the view's default action,
    /// as DashboardEntityContainer reads "default").
    /// </summary>
    internal class DashboardViewEntity : ERPViewEntity
    {
        public const string TYPE_DASHBOARD_ACTION = "default";

        public string ObjectName { get; set; }

        public string ActionType { get; set; }
    }
}
