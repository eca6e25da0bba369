/*
 * Exposes to scripts a set of functions that open ERP list views and pivot analyze views for the
 * entity edit model it was built with. Each script entry point normalizes its arguments and hands
 * off to one of two internal methods, converting a JavaScript prefilter object into a string
 * dictionary where needed. Those methods resolve the application and view by name from the view
 * structure. They then either reuse an idle window registered under the prefixed ident and apply
 * the filter to it, or create a new window, and wrap the result for the script.
 */
using Microsoft.ClearScript;
using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Pivot.Views;
using MelnoTec.DMS.ClientPlugin.ERP.Pivot.Models;
using MelnoTec.ERP.Connection;
using DevExpress.Data.Filtering;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scripting
{
    /// <summary>
    /// Under ClearScript's NoDefaultScriptAccess, only members marked ScriptMember are visible to
    /// scripts, so the public Internal methods below can be called from C# but not from script.
    /// </summary>
    [NoDefaultScriptAccess]
    public class JavaScriptSMEHelper
    {
        /// <summary>
        /// Every lookup and window call below goes through this model's Addon and HelperService.
        /// </summary>
        internal JavaScriptSMEHelper(EntityEditModel model)
        {
            Model = model;
        }

        internal EntityEditModel Model { get; private set; }

        [ScriptMember("openView")]
        public JSViewWindowWrapper OpenView(string application, string viewName, string ident = null, string displayName = null)
        {
            // With null for both filter and showFilter, a reused window keeps its current filter
            // and a new window is created without one.
            return OpenViewInternal(application, viewName, ident, displayName, null, null);
        }

        [ScriptMember("openFilteredView")]
        public JSViewWindowWrapper OpenView(string application, string viewName, string filter, bool showFilter = false, string ident = null, string displayName = null)
        {
            return OpenViewInternal(application, viewName, ident, displayName, filter, showFilter);
        }

        /// <summary>
        /// Shares the script name openFilteredView with the overload above; this one takes ident in
        /// the fourth position and passes showFilter as false, so the filter goes down the server
        /// filter path.
        /// </summary>
        [ScriptMember("openFilteredView")]
        public JSViewWindowWrapper OpenView(string application, string viewName, string filter, string ident = null, string displayName = null)
        {
            return OpenViewInternal(application, viewName, ident, displayName, filter, false);
        }

        [ScriptMember("openPrefilteredView")]
        public JSViewWindowWrapper OpenView(string application, string viewName, ScriptObject prefilter, string filter, bool showFilter = false, string ident = null, string displayName = null)
        {
            // Each property of the script object becomes one entry keyed by the property name.
            Dictionary<string, string> prefilterValues = new Dictionary<string, string>();
            foreach (var n in prefilter.PropertyNames)
            {
                object value = prefilter.GetProperty(n);
                if (value == null)
                    prefilterValues[n] = null;
                else
                {
                    int i;
                    // A non-null value must read as a whole number and is stored in normalized
                    // form, e.g. 42 gives "42" and "007" gives "7", while 3.5 or "abc" throws an
                    // error naming the property.
                    if (!int.TryParse(value.ToString(), out i))
                        throw new Exception(
                            Common.tr._("Illegal prefilter value '{0}' for '{1}'", value.ToString(), n));

                    prefilterValues[n] = i.ToString();
                }
            }

            return OpenViewInternal(application, viewName, ident, displayName, filter, showFilter, prefilterValues);
        }

        public JSViewWindowWrapper OpenViewInternal(string application, string viewName, string ident, string displayName, string filter, bool? showFilter, Dictionary<string, string> prefilterValues = null)
        {
            // Uses the view structure already held by the root item and only asks the ERP
            // connection for it when that is null.
            var data = Model.Addon.RootItem.ViewStructure ?? Model.Addon.ERPConnection.GetViewStructure();
            var myApplication = data.Applications.FirstOrDefault(a => a.Name == application);
            if (myApplication == null)
                throw new Exception(Common.tr._("The application with the name '{0}' could not be found.", application));

            // The view is matched by name inside the found application only, so a view with the
            // same name in another application is not picked up.
            var myView = data.Views.FirstOrDefault(a => a.ApplicationId == myApplication.Id && a.Name == viewName);
            if (myView == null)
                throw new Exception(Common.tr._("The view with the name {0} could not be found in application {1}.", viewName, application));

            // May be null; it only supplies the preferred window title for a new window.
            var viewGroup = data.ViewGroups.FirstOrDefault(a => a.ViewId == myView.Id);

            // Without an ident a fresh GUID is used, so a new window normally opens; with one,
            // e.g. "orders", the key becomes "ERP. orders" and a later call with the same ident
            // can find and reuse that window.
            if (string.IsNullOrWhiteSpace(ident))
                ident = Guid.NewGuid().ToString();
            ident = "ERP. " + ident;

            ViewWindowModel viewWindow = ViewWindow.FindIdleWindow(Model.Addon, ident);
            if (viewWindow != null)
            {
                // Blocks until the reused window has finished loading, so the filter changes below
                // are applied after the load and not during it.
                viewWindow.WaitLoadTask().Wait();

                if (viewWindow.Model != null)
                {
                    if (filter != null)
                    {
                        viewWindow.Model.DoNotSaveViewChanges = true;

                        // With showFilter true the filter string is parsed into a DevExpress
                        // criteria and applied as a client-side filter; otherwise it becomes the
                        // server filter and the data is reloaded to apply it.
                        if (showFilter.GetValueOrDefault())
                        {
                            CriteriaOperator op = CriteriaOperator.Parse(filter);
                            viewWindow.Model.UseInitialClientFilter = true;
                            viewWindow.Model.FilterCriteria = op;
                        }
                        else
                        {
                            viewWindow.Model.ServerFilter = filter;
                            viewWindow.Model.Reload();
                        }
                    }

                    // Only a true showFilter changes AllowFilter; false or null leaves the
                    // window's current setting as it is.
                    if (showFilter.HasValue && showFilter.GetValueOrDefault())
                        viewWindow.Model.AllowFilter = showFilter.Value;

                    if (prefilterValues != null)
                        viewWindow.Model.ApplyPrefilters(prefilterValues);
                }

                // Brings the reused window's parent to the front, queued through InvokeAsync and
                // not called directly.
                viewWindow.ParentWindow.InvokeAsync(() => viewWindow.ParentWindow.Activate());
            }
            else
            {
                // A blank display name is turned into null so the title falls back to the view
                // group's display name and then to the view's name.
                if (string.IsNullOrWhiteSpace(displayName))
                    displayName = null;

                // The callback builds the window inside the parent window supplied by
                // ShowAppWindow and returns its AppWindow; it also assigns the captured
                // viewWindow, which the check below relies on.
                Helper.MelveVo.ShowAppWindow(((IParentWindow)Model.HelperService)?.Id, (parentWindow) =>
                {
                    var viewParams = new ViewWindowParams
                    {
                        DisplayName = displayName ?? viewGroup?.DisplayName ?? myView.Name,
                        IconName = myApplication.RootViewGroup?.IconName,
                        RestoreId = ident,
                        RestoreParam = string.Empty,
                        ShowFilter = showFilter,
                        Filter = filter,
                        SaveConfig = false,
                        PrefilterState = prefilterValues
                    };

                    viewWindow = ViewWindow.CreateViewWindow(Model.Addon, myApplication.Id, myView.Id, viewParams, parentWindow);
                    return viewWindow.AppWindow;
                });
            }

            // Null is returned when no idle window was found and the callback had not assigned
            // viewWindow by the time ShowAppWindow returned.
            if (viewWindow != null)
                return new JSViewWindowWrapper(this, viewWindow);

            return null;
        }

        [ScriptMember("openAnalyzeView")]
        public JSAnalyzeWindowWrapper OpenAnalyzeView(string application, string viewName, string stateId=null, string  ident = null, string displayName = null)
        {
            return OpenAnalyzeViewInternal(application, viewName, stateId, ident, displayName, null);
        }

        [ScriptMember("openFilteredAnalyzeView")]
        public JSAnalyzeWindowWrapper OpenAnalyzeView(string application, string viewName, string filter=null, string stateId=null, string ident = null, string displayName = null)
        {
            return OpenAnalyzeViewInternal(application, viewName, stateId,  ident, displayName, filter);
        }

        [ScriptMember("openPrefilteredAnalyzeView")]
        public JSAnalyzeWindowWrapper OpenAnalyzeView(string application, string viewName, ScriptObject prefilter, string filter=null,  string stateId=null, string ident = null, string displayName = null)
        {
            // Same conversion as openPrefilteredView: null values are kept, and every other value
            // must parse as an int and is stored in normalized form.
            Dictionary<string, string> prefilterValues = new Dictionary<string, string>();
            foreach (var n in prefilter.PropertyNames)
            {
                object value = prefilter.GetProperty(n);
                if (value == null)
                {
                    prefilterValues[n] = null;
                    continue;
                }

                int i;
                if (!int.TryParse(value.ToString(), out i))
                    throw new Exception(
                        Common.tr._("Illegal prefilter value '{0}' for '{1}'", value.ToString(), n));

                prefilterValues[n] = i.ToString();
            }

            return OpenAnalyzeViewInternal(application, viewName,stateId, ident, displayName, filter, prefilterValues);
        }

        public JSAnalyzeWindowWrapper OpenAnalyzeViewInternal(string application, string viewName, string stateId, string ident, string displayName, string filter,  Dictionary<string, string> prefilterValues = null)
        {
            var data = Model.Addon.RootItem.ViewStructure ?? Model.Addon.ERPConnection.GetViewStructure();
            var myApplication = data.Applications.FirstOrDefault(a => a.Name == application);
            if (myApplication == null)
                throw new Exception(Common.tr._("The application with the name '{0}' could not be found.", application));

            var myView = data.Views.FirstOrDefault(a => a.ApplicationId == myApplication.Id && a.Name == viewName);
            if (myView == null)
                throw new Exception(Common.tr._("The view with the name {0} could not be found in application {1}.", viewName, application));

            var viewGroup = data.ViewGroups.FirstOrDefault(a => a.ViewId == myView.Id);
            // Analyze windows are only opened for views that offer a CloneState action; for any
            // other view the script gets null before any window is looked up or created.
            if (!myView.Actions.ViewActions.Any(a => a.ActionType == ERPActionType.CloneState))
                return null;

            if (string.IsNullOrWhiteSpace(ident))
                ident = Guid.NewGuid().ToString();
            ident = "ERP. " + ident;

            PivotWindowModel viewWindow = PivotViewWindow.FindIdleWindow(Model.Addon, ident);
            if (viewWindow != null)
            {
                viewWindow.WaitLoadTask().Wait();

                if (viewWindow.Model != null)
                {
                
                    // For a reused pivot window the state is loaded only together with a filter,
                    // so with a null filter the stateId is not applied to an existing window.
                    if (filter != null)
                    {
                        viewWindow.Model.DoNotSaveViewChanges = true;
                        viewWindow.LoadState(stateId);
                        viewWindow.Model.ServerFilter = filter;
                        viewWindow.Model.Reload();
                    }

                    // As in the list view path, this only runs when the window has a Model.
                    if (prefilterValues != null)
                        viewWindow.Model.ApplyPrefilters(prefilterValues);
                }

                viewWindow.ParentWindow.InvokeAsync(() => viewWindow.ParentWindow.Activate());
            }
            else
            {
                Helper.MelveVo.ShowAppWindow(((IParentWindow)Model.HelperService)?.Id, (parentWindow) =>
                {
                // Unlike the list path, a blank displayName is not cleared here, so only null
                // yields the default title; e.g. a view group named Orders gives the translated
                // "Analyze" prefix followed by ": Orders".
                var viewParams = new PivotWindowParams
                {
                        DisplayName = displayName ?? Common.tr._("Analyze")+": "+(viewGroup?.DisplayName ?? myView.Name),
                        IconName = myApplication.RootViewGroup?.IconName,
                        RestoreId = ident,
                        RestoreParam = string.Empty,
                        Filter = filter,
                        SaveConfig = false,
                        StateId = stateId,
                        PrefilterState = prefilterValues
                };
                viewWindow = PivotViewWindow.CreatePivotViewWindow(Model.Addon, myApplication.Id, myView.Id, viewParams, parentWindow);
                    return viewWindow.AppWindow;

                });
            }

            if (viewWindow != null)
                return new JSAnalyzeWindowWrapper(this, viewWindow);

            return null;
        }
    }
}
