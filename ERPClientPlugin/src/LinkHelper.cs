/*
 * Converts ERP view links to and from an encoded string and opens the view they point to.
 * CreateItemLink writes text of the form "VIEW<viewId>@<entityId>/<action>/<actionParam>", encodes
 * it as URL-safe Base64 and passes it to the connection. ProcessLink decodes the same text and
 * hands the parsed parts to ExecuteLinkData. ExecuteLinkData loads the view group on a background
 * task, then runs the action inline, reuses an idle view window, or opens a new one. GetPath
 * builds the chain of item ids from the root down to the view's group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Models;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.SME.GUI;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal static class LinkHelper
    {
        public static void ProcessLink(ConnectionAddon addon, string param, LinkOpenType openType, IParentWindow parentWindow, LinkFlags flags = LinkFlags.None)
        {
            // Reverses the encoding in CreateItemLink: turn URL-safe Base64 back into standard
            // Base64, decode the bytes as UTF-8, then split at '@'. For example, "VIEW12@34/open"
            // gives ["VIEW12", "34/open"]. Input that is not valid Base64 throws from
            // Convert.FromBase64String.
            string[] param2 = Encoding.UTF8.GetString(Convert.FromBase64String(UtilityFunctions.UrlBase64ToBase64(param))).Split('@');

            bool invalid = false;
            int viewId = 0;
            int? entityId = null;
            string action = null;
            string actionParam = null;

            if (param2.Any())
            {
                string entityViewId = param2[0];
                // The view part must start with the "VIEW" prefix, which is cut off before
                // parsing, so "VIEW12" is parsed as 12.
                if (entityViewId.StartsWith("VIEW"))
                {
                    entityViewId = entityViewId.Substring("VIEW".Length);
                    if (int.TryParse(entityViewId, out viewId))
                        invalid = true;
                }

                if (param2.Length > 1 && !string.IsNullOrEmpty(param2[1]))
                {
                    // The second part is split by '/' into entity id, action name and action
                    // parameter. An empty entity id, as in "@/open", leaves entityId null but
                    // still reads the action.
                    string[] namevalue = param2[1].Split('/');
                    string entityIdVal = namevalue[0];

                    int PrimKeyVal = 0;
                    if (entityIdVal.Length > 0)
                    {
                        if (!int.TryParse(entityIdVal, out PrimKeyVal))
                            invalid = false;
                        else
                            entityId = PrimKeyVal;
                    }
                    action = namevalue.Length > 1 ? namevalue[1] : null;
                    // A Normal open type drops the action and never reads an action parameter;
                    // other open types keep both.
                    if (openType == LinkOpenType.Normal)
                        action = null;
                    else if (namevalue.Length > 2)
                        actionParam = namevalue[2];
                }
            }

            if (!invalid)
                throw new Exception(tr._("MelveVo.Link.InvalidParameters"));

            // A parsed entity id becomes a one-element array; null tells ExecuteLinkData to select
            // nothing.
            ExecuteLinkData(addon, viewId, entityId.HasValue ? new int[] { entityId.Value } : null, action, actionParam, parentWindow, flags, null);
        }

        public static void ExecuteLinkData(ConnectionAddon addon, int viewId, int[] entityIds, string action, string actionParam, IParentWindow parentWindow = null, LinkFlags flags = LinkFlags.None, Func<EntityEditModel, Task, WaitWindowStatus, bool> callback = null)
        {
            // This overload always passes doSelection as true.
            ExecuteLinkData(addon, viewId, entityIds, action, true, actionParam, parentWindow, flags, callback);
        }

        /// <param name="doSelection">Optional parameter, only works with action parameter!</param>
        public static void ExecuteLinkData (ConnectionAddon addon, int viewId, int[] entityIds, string action, bool doSelection, string actionParam, IParentWindow parentWindow = null, LinkFlags flags = LinkFlags.None, Func<EntityEditModel, Task, WaitWindowStatus, bool> callback = null )
        {
            try
            {
                // With no parent window given, the application window is used as parent for the
                // wait dialog and the new window.
                if (parentWindow == null)
                    parentWindow = Helper.MelveVo.GetAppWindow();
                MelnoTec.ERP.Connection.ERPViewGroup viewGroup = null;
                MelnoTec.ERP.Connection.ERPApplication erpApplication = null;
                // viewGroup and erpApplication are assigned inside this task and read only after
                // WaitWindow.Show returns. The root item is awaited first so the ERP connection's
                // view tree is available for the lookup.
                Task task = Task.Run (() =>
                {
                    addon.RootItem.WaitInitialized ();
                    // Only the last entry of the view group path is used.
                    viewGroup = addon.ERPConnection.GetViewGroupPath (viewId, out erpApplication).LastOrDefault ();
                });

                WaitWindow.Show (tr._("MelveVo.LoadingERPStructure"), task, parentWindow.ToIWindow ());

                // Without a group or a group view id, the method returns quietly and no window
                // opens.
                if (viewGroup == null || viewGroup.ViewId == null)
                    return;

                // A null or empty id array counts as no selection.
                bool selectEntities = entityIds?.Any() ?? false;
                string selectionFilter = null;

                if (selectEntities)
                {
                    // For ids [3, 7] the filter is "{ISKEY}=3 OR {ISKEY}=7".
                    selectionFilter = string.Join(" OR ", entityIds.Select(a => $"{{ISKEY}}={a}"));
                }

                // Inline execution needs this flag, a parent window that is an IHelperService, at
                // least one entity and CanExecuteInline returning true. If any of these fails, the
                // code falls through to the window path below.
                if (flags.HasFlag(LinkFlags.DoActionInline))
                {
                    if (parentWindow is IHelperService dialogBoxService)
                    {
                        // CurrentDispatcher is the dispatcher of the thread calling this method.
                        var viewActionExecutor = new ViewActionExecutor(addon, dialogBoxService, System.Windows.Threading.Dispatcher.CurrentDispatcher, viewGroup.ViewId.Value);
                        if (selectEntities && viewActionExecutor.CanExecuteInline(action, actionParam))
                        {
                            viewActionExecutor.ExecuteAction(action, doSelection, actionParam, selectEntities, selectionFilter, callback);
                            return;
                        }
                    }
                }

                // An idle window already showing this view group is reused instead of opening a
                // new one.
                var template = Dialogs.ViewWindow.FindIdleWindow(addon, viewGroup);

                // Mit dem bestehenden Fenster arbeiten, wenn wir ein Fenster finden
                if (template != null)
                {
                    template.ParentWindow.Activate();
                    // A reused window receives the same action parameter as a new window.
                    template.ExecuteAction(action, doSelection, actionParam, selectEntities, selectionFilter, callback);
                }
                else
                {
                    Helper.MelveVo.BringWindowToFront();

                    // The factory lambda builds the window. windowParams carries the action and
                    // selection so the new window runs them the same way a reused window does.
                    Helper.MelveVo.ShowAppWindow(parentWindow?.Id, a =>
                    {
                        var windowParams = new Models.ViewWindowParams
                        {
                            DisplayName = viewGroup.DisplayName,
                            IconName = erpApplication?.RootViewGroup?.IconName,
                            RestoreId = "VIEW" + viewGroup.Id.ToString(),
                            RestoreParam = string.Empty,
                            ActionName = action,
                            DoSelection = doSelection,
                            ActionParam = actionParam,
                            SelectEntities = selectEntities,
                            SelectionFilter = selectionFilter,
                            Callback = callback
                        };

                        var window = Dialogs.ViewWindow.CreateViewWindow(addon, viewGroup.ApplicationId, viewGroup.ViewId.Value, windowParams, a);
                        return window.AppWindow;
                    });
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and rethrown, so callers still receive it.
                Logging.WriteException(ex);
                throw;
            }
        }

        public static string CreateItemLink(ConnectionAddon addon, int viewId, int? entityId, string action, string actionParam = null)
        {
            // newVal stays null when there is neither an entity nor an action, so no '@' part is
            // added. Example: viewId 5, entity 9, action "edit" gives "VIEW5@9/edit". Without an
            // entity it gives "VIEW5@/edit". An actionParam is written only together with an
            // action.
            var param = "VIEW" + viewId.ToString();
            var newVal = (string) null;
            if (entityId.HasValue)
                newVal += entityId.Value.ToString();
            if (!string.IsNullOrEmpty(action))
            {
                newVal = newVal + "/" + action;
                if (!string.IsNullOrEmpty(actionParam))
                    newVal = newVal + "/" + actionParam;
            }

            if (newVal != null)
                param = param + '@' + newVal;

            // The text is encoded as URL-safe Base64, which ProcessLink reverses, and wrapped into
            // a plugin link under the internal link name.
            param = UtilityFunctions.Base64ToUrlBase64(Convert.ToBase64String(Encoding.UTF8.GetBytes(param)));
            return addon.Connection.CreatePluginLink(addon.AddonId, PluginAddon.LinkNameInternal, param, LinkFlags.None);
        }

        public static string[] GetPath(ConnectionAddon addon, int viewId)
        {
            return GetPath(addon, viewId, out _);
        }

        /// <summary>
        /// The path is the root item id (null without a RootItem), then "$ERPITEM:" plus the
        /// application id, then "$ERPITEM:" plus each group id in list order. name ends as the last
        /// group's display name. With no groups, the result is an empty array and name stays empty.
        /// </summary>
        public static string[] GetPath(ConnectionAddon addon, int viewId, out string name)
        {
            List<string> path = new List<string>();
            var viewGroupList = addon.ERPConnection.GetViewGroupPath(viewId, out MelnoTec.ERP.Connection.ERPApplication erpApplication);
            name = string.Empty;

            string rootItem = addon.RootItem?.Id;
            string applicationItem = "$ERPITEM:" + erpApplication.Id;

            bool firstRun = true;
            foreach (MelnoTec.ERP.Connection.ERPViewGroup viewgroup in viewGroupList)
            {
                // Only the first iteration adds the root and application entries ahead of the
                // groups.
                if (firstRun)
                {
                    path.Clear();
                    path.Add(rootItem);
                    path.Add(applicationItem);
                    name = erpApplication.DisplayName;
                }

                path.Add("$ERPITEM:" + viewgroup.Id.ToString());
                name = viewgroup.DisplayName;
                firstRun = false;
            }

            return path.ToArray();
        }
    }
}
