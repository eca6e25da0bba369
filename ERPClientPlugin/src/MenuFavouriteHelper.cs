/*
 * Adds a menu item's id to the user's favourites, or removes it, in a list kept as JSON in user
 * configuration. The list lives in the item's application configuration when the item has an
 * AppId, and in the root configuration otherwise. The public methods run the read-modify-write on
 * a thread-pool task while a wait window is shown. A static lock makes concurrent updates run one
 * after another, so one cannot overwrite another's change.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.ERP.Connection;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.SystemItems;
using DevExpress.Xpf.Grid;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class MenuFavouriteHelper
    {
        public MenuFavouriteHelper()
        {
        }

        /// <summary>
        /// Shared by all callers; guards the whole read-modify-write in UpdateUserConfig.
        /// </summary>
        private static object _sync = new object();

        public static bool AddFavourite(SubMenuItem item, ConnectionAddon addon, SME.GUI.ISMEHelperService helperservice)
        {
            return Internal(item, addon, true, helperservice);
        }

        public static bool RemoveFavourite(SubMenuItem item, ConnectionAddon addon, SME.GUI.ISMEHelperService helperservice)
        {
            return Internal(item, addon, false, helperservice);
        }

        /// <summary>
        /// Returns true once the wait window returns. Any exception that reaches this method is
        /// logged, shown to the user as an error message, and turns the result into false.
        /// </summary>
        private static bool Internal(SubMenuItem item, ConnectionAddon addon, bool isFavourite, SME.GUI.ISMEHelperService helperservice)
        {
            try
            {
                var task = Task.Run(() => UpdateUserConfig(item, addon, isFavourite));
                WaitWindow.Show(Common.tr._("Bearbeite Daten..."), task, helperservice);
                return true;
            }
            catch(Exception ex)
            {
                Common.Logging.WriteException(ex);
                helperservice.ShowMessage(tr._("Wahrend der Bearbeitung der Benutzerkonfiguration ist ein Fehler aufgetreten"), tr._("Fehler"), MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
                return false;
            }
        }

        private static void UpdateUserConfig(SubMenuItem item, ConnectionAddon addon, bool isFavourite)
        {
            lock (_sync)
            {
                var appId = item.AppId;
                // With an AppId, the configuration comes from the first application returned for
                // that id; otherwise it comes from the root properties. The save below makes the
                // same choice of configuration type.
                var userConfig = appId.HasValue ? addon.ERPConnection.GetApplications(string.Empty, new[] { appId.Value }).FirstOrDefault().UserConfiguration : addon.ERPConnection.GetRootProperties().UserConfiguration;

                SME.SharedTypes.Menu.RootUserConfiguration config = null;
                if (!string.IsNullOrEmpty(userConfig))
                {
                    // JSON that can't be parsed is logged and replaced by an empty configuration,
                    // so a later save overwrites the stored text.
                    try
                    {
                        config = JsonConvert.DeserializeObject<SME.SharedTypes.Menu.RootUserConfiguration>(userConfig);
                    }
                    catch (Exception ex)
                    {
                        Common.Logging.WriteException(ex);
                    }
                }
                if (config == null)
                {
                    config = new SME.SharedTypes.Menu.RootUserConfiguration();
                }

                // Saves only when the list really changed: adding an id that is already present,
                // or removing one that is absent, writes nothing.
                bool hasChanges = false;
                if (isFavourite)
                {
                    if (config.Favourites?.Contains(item.Id) != true)
                    {
                        if (config.Favourites == null)
                        {
                            config.Favourites = new List<string>();
                        }
                        config.Favourites.Add(item.Id);
                        hasChanges = true;
                    }
                }
                else
                {
                    if (config.Favourites?.Contains(item.Id) == true)
                    {
                        config.Favourites.Remove(item.Id);
                        hasChanges = true;
                    }
                }

                if(hasChanges)
                {
                    var json = JsonConvert.SerializeObject(config);
                    addon.ERPConnection.SaveUserConfiguration(appId.HasValue ? UserConfigurationType.Application : UserConfigurationType.Root, appId, json);
                }
            }
        }
    }
}
