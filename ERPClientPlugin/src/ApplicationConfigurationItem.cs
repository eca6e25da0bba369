/*
 * Builds and keeps in sync one application's node in the configuration tree. The constructor sets
 * the node's id, name, icon and control wrapper, then calls Update. Update reconciles the child
 * nodes against the cache: a ".config" child, and a ".perm" child with ".perm.perms" and
 * ".perm.appint" sub-nodes, where ".perm.appint" is expanded recursively from the permission item
 * tree. Existing children are found by composed Id strings and reused, stale ones are removed.
 * Each wrapper created here shares this node's lock commands and context-menu factory; the menu's
 * rename action calls the ERP connection, refreshes the cache and runs Update again.
 */
using MelnoTec.DMS.ClientPlugin.API;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Configuration;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs.Configuration;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Eintrag in der Konfiguration
    /// </summary>
    public class ApplicationConfigurationItem : ConfigurationItem, IGetConfApp
    {
        /// <summary>
        /// The application last passed to Update; the rename handler, IsUnlocked and the
        /// ConfApplication property all read it.
        /// </summary>
        private ConfApplication _confApplication;
        private ConfCache _configCache;
        private ConfigurationManager _configurationManager;

        /// <summary>
        /// Child ids are built from this Id, so every later lookup depends on this prefix. Example:
        /// root id "cfg" and app Id 5 give "cfg.app_5", and the children are "cfg.app_5.config",
        /// "cfg.app_5.perm" and so on.
        /// </summary>
        internal ApplicationConfigurationItem(ConfigurationManager mgr, ConfCache cache, ConfApplication app)
        {
            this.Id = mgr.RootItem.Id + ".app_" + app.Id;
            this.Name = app.DisplayName;
            this.ImageName = "app-16x16.png";
            var controlWrapper = new ApplicationControlWrapper(mgr, cache, app);
            // The factory builds fresh entries on each call, so the menu label follows the unlock
            // state at the moment the menu is opened.
            controlWrapper.AdditionalContextMenuItems = () =>
            {
                return new ObservableCollection<IContextMenuItemModel>(this.CreateAdditionalContextMenuEntries());
            };

            // The wrapper, cache and manager are all assigned before Update runs, because Update
            // reads each of them.
            this.ControlWrapper = controlWrapper;
            this._configCache = cache;
            this._configurationManager = mgr;

            this.Update(app);
        }

        /// <summary>
        /// Can be called again with fresh data: existing children are reused and re-rendered rather
        /// than recreated, and children whose data has gone are removed.
        /// </summary>
        internal void Update(ConfApplication app)
        {
            this._confApplication = app;

            if (app.PermissionDenied)
            {
                ImageName = "appdenied-16x16.png";
            } 
            else
            {
                ImageName = "app-16x16.png";
            }

            // Configuration

            IConfigItem configItem = null;

            // A configuration node is wanted when the app has a root view group or the cache holds
            // a configuration for its Id.
            if (_confApplication.RootViewGroup != null || _configCache.GetConfiguration(app.Id) != null)
            {
                configItem = ChildItems.FirstOrDefault(a => a.Id.Equals(Id + ".config"));

                if (configItem == null)
                {
                    // Create may return null; the child is then not added, and the pass below
                    // removes any leftover ".config" node.
                    configItem = AppConfigItem.Create(_configCache, this.Id, this._configurationManager.Addon, this, this.ControlWrapper.AcquireLockCommand, this.ControlWrapper.ReleaseLockCommand,
                       () =>
                       {
                           return new ObservableCollection<IContextMenuItemModel>(this.CreateAdditionalContextMenuEntries());
                       });

                    if (configItem != null)
                    {
                        this.ChildItems.Add(configItem);
                    }
                }
                else
                {
                    // A reused node is reloaded and then dropped if it has no children left and no
                    // app configuration.
                    if (configItem is ConfigurationItem)
                    {
                        (configItem as ConfigurationItem).Reload();

                        if (configItem is AppConfigItem)
                        {
                            var ci = configItem as AppConfigItem;

                            // Wenn es keine Unterpunkte gibt und auch keine AppIntegration, diesen Link entfernen
                            if ((ci.ChildItems?.Any() == false) && ci.HasAppConfig == false)
                            {
                                ChildItems.Remove(configItem);
                            }
                        }
                    }

                    ReRenderItem(configItem);
                }
            }

            // Reached when no configuration node is wanted or none could be created; any existing
            // ".config" child is removed.
            if (configItem == null)
            {
                // Item muss entfernt sein...
                configItem = ChildItems.FirstOrDefault(a => a.Id.Equals(Id + ".config"));

                if (configItem != null)
                {
                    ChildItems.Remove(configItem);
                }
            }

            // Rechte

            ConfApplicationPermissions permissions = _configCache.GetPermissions(app.Id);

            // Without cached permissions the whole ".perm" branch is removed in the else part
            // below.
            if (permissions != null)
            {
                // Mandantenrechte

                ConfigurationItem permItem = ChildItems.FirstOrDefault(a => a.Id.Equals(Id + ".perm")) as ConfigurationItem;

                // A new permItem is not attached yet; the check at the end adds it only if it ends
                // up with children.
                if (permItem == null)
                {
                    var permControlWrapper = new DummyControlWrapper(this._configurationManager.Addon);
                    permControlWrapper.LockId = permissions.ConfigurationId;
                    permControlWrapper.AcquireLockCommand = ControlWrapper.AcquireLockCommand;
                    permControlWrapper.ReleaseLockCommand = ControlWrapper.ReleaseLockCommand;

                    permControlWrapper.AdditionalContextMenuItems = () =>
                    {
                        return new ObservableCollection<IContextMenuItemModel>(this.CreateAdditionalContextMenuEntries());
                    };

                    permItem = new ConfigurationItem()
                    {
                        Id = Id + ".perm",
                        Name = tr._("Berechtigungen"),
                        ImageName = "appperm-16x16.png",
                        SortIndex = 30,
                        ControlWrapper = permControlWrapper
                    };
                }
                else
                {
                    ReRenderItem(permItem);
                }

                // Name and wrapper are replaced on every Update, so a switch between virtual
                // groups and physical permissions is picked up on the next call.
                if (permissions.VirtualGroups?.Length > 0) // Virtuell
                {
                    permItem.Name = tr._("Virtuelle Gruppen");
         
                    var permControlWrapper = new EditApplicationVirtualGroupsControlWrapper(_configCache, permissions);
                    permControlWrapper.LockId = permissions.ConfigurationId;
                    permControlWrapper.AcquireLockCommand = ControlWrapper.AcquireLockCommand;
                    permControlWrapper.ReleaseLockCommand = ControlWrapper.ReleaseLockCommand;

                    permControlWrapper.AdditionalContextMenuItems = () =>
                    {
                        return new ObservableCollection<IContextMenuItemModel>(this.CreateAdditionalContextMenuEntries());
                    };

                    permItem.ControlWrapper = permControlWrapper;
                }
                else // Physisch
                {
                    permItem.Name = tr._("Berechtigungen");

                    var permControlWrapper = new DummyControlWrapper(this._configurationManager.Addon);
                    permControlWrapper.LockId = permissions.ConfigurationId;
                    permControlWrapper.AcquireLockCommand = ControlWrapper.AcquireLockCommand;
                    permControlWrapper.ReleaseLockCommand = ControlWrapper.ReleaseLockCommand;

                    permControlWrapper.AdditionalContextMenuItems = () =>
                    {
                        return new ObservableCollection<IContextMenuItemModel>(this.CreateAdditionalContextMenuEntries());
                    };

                    permItem.ControlWrapper = permControlWrapper;
                }

                // Permissions

                if (permissions.PermissionGroups != null)
                {
                    // Mandanten Rechte - Untergruppe Berechtigungen

                    IConfigItem aitem = permItem.ChildItems.FirstOrDefault(a => a.Id.Equals(Id + ".perm.perms"));

                    // The ".perm.perms" node is created once and then reused; it stays as long as
                    // PermissionGroups is not null.
                    if (aitem == null)
                    {
                        var permControlWrapper = new EditApplicationPermissionsControlWrapper(_configCache, permissions);
                        permControlWrapper.LockId = permissions.ConfigurationId;
                        permControlWrapper.AcquireLockCommand = ControlWrapper.AcquireLockCommand;
                        permControlWrapper.ReleaseLockCommand = ControlWrapper.ReleaseLockCommand;

                        permControlWrapper.AdditionalContextMenuItems = () =>
                        {
                            return new ObservableCollection<IContextMenuItemModel>(this.CreateAdditionalContextMenuEntries());
                        };

                        aitem = new ConfigurationItem()
                        {
                            Id = Id + ".perm.perms",
                            Name = tr._("App-Berechtigungen"),
                            ImageName = "appperm-16x16.png",
                            SortIndex = 30,
                            ControlWrapper = permControlWrapper
                        };

                        permItem.ChildItems.Add(aitem);
                    }
                    else
                    {
                        ReRenderItem(aitem);
                    }
                }
                else
                {
                    // Entfernen

                    foreach(IConfigItem ritem in permItem.ChildItems.Where(a => a.Id.Equals(Id + ".perm.perms")).ToArray())
                    {
                        // The loop runs over a copied array, so removing from ChildItems does not
                        // break the enumeration.
                        permItem.ChildItems.Remove(ritem);
                    }

                }

                // App-Integration rights

                if (permissions.RootItem != null)
                {
                    // The ".perm.appint" node is the root of the dynamic tree built from
                    // permissions.RootItem.
                    IConfigItem appIntItem = permItem.ChildItems.FirstOrDefault(a => a.Id.Equals(Id + ".perm.appint"));

                    if (appIntItem == null)
                    {
                        var permControlWrapper = new EditViewGroupPermissionsControlWrapper(_configCache, permissions, permissions.RootItem);
                        permControlWrapper.LockId = permissions.ConfigurationId;
                        permControlWrapper.AcquireLockCommand = ControlWrapper.AcquireLockCommand;
                        permControlWrapper.ReleaseLockCommand = ControlWrapper.ReleaseLockCommand;

                        permControlWrapper.AdditionalContextMenuItems = () =>
                        {
                            return new ObservableCollection<IContextMenuItemModel>(this.CreateAdditionalContextMenuEntries());
                        };

                        appIntItem = new ConfigurationItem()
                        {
                            Id = Id + ".perm.appint",
                            Name = tr._("Keine Gruppen-Rechte"),
                            ImageName = "folder-16x16.png",
                            SortIndex = 40,
                            ControlWrapper = permControlWrapper
                        };

                        permItem.ChildItems.Add(appIntItem);
                    }
                    else
                    {
                        ReRenderItem(appIntItem);
                    }

                    // A null SubItems becomes an empty array, so the recursive Update then removes
                    // every dynamic child under this node.
                    Update(appIntItem, Id, permissions.ConfigurationId, permissions, permissions.RootItem.SubItems ?? new CredDescriptionObject[0]);
                }
                else
                {
                    //Entfernen
                    foreach(IConfigItem ritem in permItem.ChildItems.Where(a => a.Id.Equals(Id + ".perm.appint")).ToArray())
                    {
                        permItem.ChildItems.Remove(ritem);
                    }
                }

                // The permission node is shown only when it has at least one child. Example:
                // permissions exist but PermissionGroups and RootItem are both null, so no
                // sub-node remains and ".perm" is removed.
                if (permItem.ChildItems.Count == 0)
                {
                    if (ChildItems.Contains(permItem))
                    {
                        ChildItems.Remove(permItem);
                    }
                }
                else
                {
                    if (!ChildItems.Contains(permItem))
                    {
                        ChildItems.Add(permItem);
                    }
                }
            }
            else
            {
                IConfigItem permItem = ChildItems.FirstOrDefault(a => a.Id.Equals(Id + ".perm"));

                if (permItem != null)
                {
                    ChildItems.Remove(permItem);
                }
            }

            // The ControlWrapper is refreshed after all child changes, so it sees the final tree.
            ControlWrapper.Update();

            // If this node has no lock id, it takes the lock id of the first child that has one,
            // so locking the app node locks the same configuration as its children.
            if (String.IsNullOrEmpty(ControlWrapper.LockId))
            {
                if (ChildItems.Any(a => !String.IsNullOrEmpty(a.ControlWrapper?.LockId)))
                {
                    ControlWrapper.LockId = ChildItems.First(a => !String.IsNullOrEmpty(a.ControlWrapper?.LockId)).ControlWrapper.LockId;
                }
            }
        }

        /// <summary>
        /// Untergruppen-Rechte etc. im TreeView
        /// </summary>
        private IConfigItem Update(IConfigItem inew, string parentid, string permissionid, ConfApplicationPermissions permissions, CredDescriptionObject[] baseitems)
        {
            // Dynamischen Baum entfernen, falls er nicht mehr in den Daten vorkommt...

            var removeItems = new List<IConfigItem>();

            // Stale children are collected first and removed in a second loop, because changing
            // ChildItems inside its own foreach would throw.
            foreach(IConfigItem item in inew.ChildItems)
            {
                // Id example: inew.Id "cfg.app_5.perm.appint" and cdo.Id 7 give
                // "cfg.app_5.perm.appint.appint.7"; any child not matching an item of baseitems
                // this way is stale.
                if (baseitems.FirstOrDefault(a => (inew.Id + ".appint." + a.Id.ToString()).Equals(item.Id)) == null)
                {
                    removeItems.Add(item);
                }
            }

            foreach(IConfigItem item in removeItems)
            {
                inew.ChildItems.Remove(item);
            }

            foreach (CredDescriptionObject cdo in baseitems)
            {
                IConfigItem item = inew.ChildItems.FirstOrDefault(a => a.Id.Equals(inew.Id + ".appint." + cdo.Id));

                if (item == null)
                {
                    var permControlWrapper = new EditViewGroupPermissionsControlWrapper(_configCache, permissions, cdo);
                    permControlWrapper.LockId = permissionid;
                    permControlWrapper.AcquireLockCommand = ControlWrapper.AcquireLockCommand;
                    permControlWrapper.ReleaseLockCommand = ControlWrapper.ReleaseLockCommand;

                    permControlWrapper.AdditionalContextMenuItems = () =>
                    {
                        return new ObservableCollection<IContextMenuItemModel>(this.CreateAdditionalContextMenuEntries());
                    };

                    item = new ConfigurationItem()
                    {
                        Id = inew.Id + ".appint." + cdo.Id,
                        Name = cdo.DisplayName,
                        ImageName = (cdo.SubItems == null) ? "folder2-16x16.png" : "folder-16x16.png",
                        ControlWrapper = permControlWrapper
                    };

                    inew.ChildItems.Add(item);

                }
                else
                {
                    ReRenderItem(item);
                }

                // The recursion descends one level per SubItems array and passes the same lock id
                // and permissions object down to every level.
                if (cdo.SubItems != null)
                {
                    Update(item, item.Id, permissionid, permissions, cdo.SubItems);
                }
            }

            // Returns the node it was given, now in sync with baseitems.
            return inew;
        }

        /// <summary>
        /// AppNamen ändern
        /// </summary>
        private void ChangeApplicationNameHandler()
        {
            var dialog = new QueryStringDialog();
            dialog.DialogTitle = tr._("App-Name ändern");

            var qsp = new QueryStringValuesProperties
            {
                AdditionalText = tr._("Robotics bietet die Möglichkeit durch unterschiedliche Namen einzelne Apps einrichten zu können, die auf die selben Schnittstellen mit gleichen Parametern zugreifen. Hierzu müssen jeweils eigene Servicebenutzer als Instanziierung identifiziert werden."),
                ValueName = tr._("App-Name"),
                Criteria = (a) =>
                {
                    // The name is accepted only while shorter than 128 characters; a null value
                    // gives false because the lifted comparison is false.
                    return a?.Length < 128;
                },
            };

            dialog.Values = new[] { qsp };

            bool isChanging = false;
            string message = String.Empty;
            var appWindow = Helper.MelveVo.GetAppWindow();

            if (appWindow.HostDialog(dialog) == true)
            {
                // The server call runs on a background task; isChanging and message are captured
                // by it and read once WaitWindow.Show returns.
                Task task = Task.Run(() =>
                {
                    try
                    {
                        Logging.WriteInfo("Change application name for {0}", new Object[] { this._confApplication.Name });
                        // If the manager, addon or connection is missing, the null-conditional
                        // chain yields false, which counts as a refused change.
                        isChanging = (this._configurationManager?.Addon?.ERPConnection?.UnlockExtendedService(this._confApplication.Id, qsp.NewValue) ?? false);
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                        message = ex.Message;
                    }

                    // The cache is refreshed only after a successful change, so IsUnlocked and
                    // Update below see the new state.
                    if (isChanging)
                    {
                        _configCache.Refresh(this._configurationManager?.Addon?.ERPConnection?.GetViewStructure());
                    }
                });

                WaitWindow.Show(tr._("Werte werden gesendet..."), task);

                // A refused or failed change is logged and shown to the user, and the method
                // returns without updating the tree.
                if (isChanging == false)
                {
                    Logging.WriteError(String.Format("Lizenzserver lehnt App-Namensänderung für {0} ab.", this._confApplication.Name) + (String.IsNullOrEmpty(message) ? "" : "(" + message));

                    string text = tr._("Lizenzserver für die Aktualisierung des App-Displaynamen konnte auf diesem Rechner nicht lizenziert werden. Bitte prüfen Sie ob die Einstellungen der Intranet-Anmeldung korrekt sind.");

                    if (!String.IsNullOrEmpty(message))
                    {
                        text = text + " -- " + message;
                    }

                    appWindow.ShowMessage(text, tr._("Lizenzserver-Fehler"), MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                // Notifies bindings on VisualDisplayName so the changed name is shown.
                RaisePropertyChanged("VisualDisplayName");

                // Rebuilds the node's children from the refreshed cache.
                Update(this._confApplication);
            }
        }

        private bool CanChangeApplicationName()
        {
            // Renaming is offered only while the app's extended service is not yet unlocked.
            return !IsUnlocked();
        }

        private bool IsUnlocked()
        {
            if (this._confApplication == null || this._configCache == null) return false;

            // Looks the app up again in the cache by Id, so a state changed by Refresh is seen
            // even though _confApplication itself was not replaced.
            return this._configCache.Applications.FirstOrDefault(a => a.Id == this._confApplication.Id)?.ExtendedServiceUnlocked == true;

        }

        public ConfApplication ConfApplication
        {
            get
            {
                return _confApplication;
            }
        }

        /// <summary>
        /// Builds the single context-menu entry shared by this node and every child wrapper; its
        /// label and command state depend on IsUnlocked at build time.
        /// </summary>
        private APIContextMenuItemWrapper[] CreateAdditionalContextMenuEntries()
        {
            var items = new List<ContextMenuItem>()
            {
                new ContextMenuItem
                {
                    Name = IsUnlocked() ? tr._("Licensed as {0}") : tr._("App-Name ändern"),
                    IconName = "appinstance-16x16.png",
                    Command = new DevExpress.Mvvm.DelegateCommand(ChangeApplicationNameHandler, CanChangeApplicationName),
                    Highlight = false,
                    IsSeparator = false
                }
            };

            // Each entry is wrapped for the API's context-menu model.
            return items.Select(entry => new APIContextMenuItemWrapper(entry)).ToArray();
        }

        /// <summary>
        /// Only ConfigurationItem nodes can be told to redraw; any other IConfigItem is left
        /// unchanged.
        /// </summary>
        private void ReRenderItem(IConfigItem item)
        {
            var configurationItem = item as ConfigurationItem;

            if (configurationItem != null)
            {
                configurationItem.RaiseUpdateItem();
            }
        }

    }
}
