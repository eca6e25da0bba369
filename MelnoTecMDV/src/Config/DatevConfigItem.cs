using System.Windows;
using MelnoTec.Common;
using TorroNix.DatevExport;
using TorroNix.DatevExport.Config;

namespace TorroNix.Config
{
    /// <summary>The DATEV online page of the local configuration: this user's DATEV connection (its tokens in the TokenSafe).</summary>
    internal class DatevConfigItem : ConfigTreeItemBase
    {
        public DatevConfigItem(ConfigTreeItemBase parent) : base(parent, "LocalDatev", tr._("DATEV Online"))
        {
            IconName = "Datev";
        }

        public override FrameworkElement EditControl => new DatevManager { DataContext = new DatevManagerModel(DatevOnlineHelper.UseSandbox, DatevOnlineHelper.OfflineAccess, Singleton<TokenSafe>.Instance) };

        public override int SortIndex => 140;
    }
}
