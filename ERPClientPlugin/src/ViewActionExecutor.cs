/*
 * Exposes one ERP view, loaded by id, so that actions and row selections can run on it from
 * outside a grid. The constructor builds a TableViewModel for the view and makes this instance its
 * parent. ExecuteAction can first query up to 250 matching entities, then queues work on the view
 * model's dispatcher: either the named action runs on those entities, or the rows are selected.
 * CanExecuteInline resolves the default entity action and reports whether the action is available
 * and opens a dialog.
 */
using MelnoTec.Common;
using MelnoTec.Common.Dynamic;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Models;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Util;
using MelnoTec.Reporting;
using MelnoTec.SME.SharedTypes;
using DevExpress.Data.Filtering;
using DevExpress.Mvvm;
using System;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MelnoTec.DMS.ClientPlugin.ERP.Properties;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class ViewActionExecutor : ViewModelBase
    {
        private ConnectionAddon _addon;
        /// <summary>
        /// Loaded once in the constructor. CanExecuteInline reads its actions directly, while the
        /// TableViewModel works on the same view.
        /// </summary>
        private ERPView _erpView;
        private readonly IHelperService _helperService;
        private readonly Dispatcher _dispatcher;
        private readonly TableViewModel _viewModel;

        /// <summary>
        /// Erstellungskonstruktor, übergibt Connection, Helferservice, Dispatcher und View.
        /// </summary>
        public ViewActionExecutor(ConnectionAddon addon, IHelperService helperService, Dispatcher dispatcher, int viewId)
        {
            _addon = addon;
            _dispatcher = dispatcher;
            _helperService = helperService;

            // Registers the helper service in this instance's ServiceContainer, so the child view
            // model (linked as parent below) can reach it.
            ServiceContainer.RegisterService(HelperService, false);

            // First() throws if no view comes back for the id, so construction fails for an
            // unknown id.
            _erpView = _addon.ERPConnection.GetViews(new int[] { viewId }).First();
            // After this line the view model's ParentViewModel is set to this instance, so service
            // lookups from the view model can reach it.
            _viewModel = new TableViewModel(addon, dispatcher, _erpView, _erpView.Name, null, true, null);
            ((ISupportParentViewModel)ViewModel()).ParentViewModel = this;
        }

        public IHelperService HelperService
        {
            get { return _helperService; }
        }

        public Dispatcher Dispatcher
        {
            get { return _dispatcher; }
        }

        /// <summary>
        /// Gibt das TableViewModel zurück.
        /// </summary>
        private TableViewModel ViewModel()
        {
            return _viewModel;
        }

        /// <summary>
        /// Führt eine Aktion aus. Falls keine Aktion angegeben ist, werden die Einträge in der Entitäten-Tabelle ausgewählt.
        /// </summary>
        public void ExecuteAction(string actionName, bool doSelection, string actionParam, bool selectEntities, string selectionFilter, Func<EntityEditModel, Task, WaitWindowStatus, bool> callback = null)
        {
            try
            {
                ERPViewEntity[] selectedERPViewEntity = null;

                if (selectEntities)
                {
                    try
                    {
                        var qres = _addon.ERPConnection.GetViewQuerable(ViewModel().View.Info, ViewModel().View.Actions.ViewRef, null, true);

                        var queryable = qres.Queryable;

                        if (!string.IsNullOrEmpty(selectionFilter))
                        {
                            // The filter text is parsed into a CriteriaOperator. Date placeholders
                            // and the addon's custom filter functions are substituted before the
                            // query is filtered.
                            var flt = GridDateFilterSubstitutor.Substitute(CriteriaOperator.Parse(selectionFilter), _addon?.CustomFilterFunctions);
                            queryable = DataSourceHelpers.GetFilteredDataService(qres, flt, null);
                        }
                        // Counting runs before loading. With 251 matches this throws, the catch
                        // below shows the message, and the method returns without running any
                        // action.
                        if (queryable.Count() > 250)
                            throw new Exception(tr._("Es können pro Aktion nur maximal 250 Datensätze ausgewählt werden."));

                        selectedERPViewEntity = queryable.ToArray();
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                        this.HelperService.ShowMessage(tr._("Einträge konnten nicht ausgewählt werden! ({0})", ex.Message));
                        return;
                    }
                }

                // When selection is requested but the query matches no rows, nothing is
                // dispatched. Without selection the entity array stays null.
                if (!selectEntities || selectedERPViewEntity.Any())
                {
                    // BeginInvoke only queues the work, so this method returns before the action
                    // runs. Exceptions inside the lambda are not caught by the surrounding try.
                    ViewModel().Dispatcher.BeginInvoke(() =>
                    {
                        if (!string.IsNullOrWhiteSpace(actionName))
                            ViewModel()?.ExecuteAction(actionName, doSelection, actionParam, selectedERPViewEntity, callback);
                        else
                        {
                            // The array is null only when selectEntities was false, so the first
                            // row is selected then.
                            if (selectedERPViewEntity != null)
                            {
                                // keine Aktion für Entität vorhanden => Entität auswählen, falls vorhanden (sonst den ersten Datensatz)
                                ViewModel()?.SelectByKey("__id", true, selectedERPViewEntity.Select(a => (object)a.__Id).ToArray());
                            }
                            else
                            {
                                ViewModel()?.SelectFirstRow();
                            }
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // Unlike the selection failure above, this path only logs and shows no message.
                Logging.WriteException(ex);
            }
        }

        /// <summary>
        /// Gibt zurück, ob die übergebene Aktion im DashboardItem ausgeführt werden kann. Bei der Standard-Entitätenaktion wird die hinterlegte Standardaktion geprüft.
        /// </summary>
        public bool CanExecuteInline(string action, string actionParam)
        {
            // The default-entity placeholder is replaced by the configured default action's name.
            // If none is configured, the placeholder name is checked as it is.
            if (action == Resources.DEFAULT_ENTITYACTION)
            {
                var defAct = ViewActionHelper.GetDefaultEntityAction(_erpView.Actions, _addon, null, false);
                if (defAct != null)
                    action = defAct.ActionName;
            }

            if (!TableViewModel.ActionAvailable(_erpView, action, actionParam, _addon))
                return false;
            // Returns true only if the action is available and its entry has ShowDialog set. An
            // action with no matching entry gives false.
            return _erpView.Actions.ViewActions.FirstOrDefault(a => a.ActionName == action)?.ShowDialog ?? false;
        }
    }
}
