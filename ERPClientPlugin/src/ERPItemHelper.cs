/*
 * Helpers for the ERP client plugin. They turn a column's ExpressionType setting into a CLR type
 * or enum value and read enum display names. They run the create-view-group dialog, then save a
 * new group, a copy of a view or a blank default view through the element cache while a wait
 * window is shown. They also copy dialogs and views as new records and resolve the root directory
 * id for dialog or scan fields. The type mappers share the integer parsing in GetExpType and
 * GetExpressionDataType. Every GetRootDirId overload ends in the one that takes an application
 * root string.
 */
using System;
using System.Collections.Generic;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.ERP.Connection;
using MelnoTec.Common;
using System.Windows;
using MelnoTec.Common.WPF.Models;
using System.Threading.Tasks;
using System.Linq;
using Newtonsoft.Json;
using MelnoTec.SME.GUI;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    static class ERPItemHelper
    {
        /// <summary>
        /// Reads ExpressionType from the column's Configuration; a missing key leaves null, which
        /// GetExpType turns into string.
        /// </summary>
        public static Type ToExpressionType(this MgmtFieldWrapperBase col)
        {
            var config = col.Configuration;
            string type = null;
            if (col.Configuration.ContainsKey("ExpressionType"))
            {
                type = col.Configuration["ExpressionType"];
            }
            string quote = null;
            return GetExpType(type, ref quote);
        }


        /// <summary>
        /// Uses the same lookup as ToExpressionType but returns the enum value, so a missing or
        /// non-integer setting gives Undefined.
        /// </summary>
        public static ERPExpressionDataType GetExpressionDataType(this MgmtFieldWrapperBase col)
        {
            var config = col.Configuration;
            string type = null;
            if (col.Configuration.ContainsKey("ExpressionType"))
            {
                type = col.Configuration["ExpressionType"];
            }

            return GetExpressionDataType(type);
        }

        /// <summary>
        /// Finds the enum member's field by name through reflection and returns its
        /// EnumDisplayNameAttribute text. It falls back to ToString when the attribute is missing
        /// or empty, or when no field matches, as for a number that is not a declared member
        /// (ToString then gives the number).
        /// </summary>
        public static string GetDisplayName(this ERPExpressionDataType t)
        {
            System.Reflection.FieldInfo fi = t.GetType().GetField(t.ToString());

            if (fi != null)
            {
                EnumDisplayNameAttribute[] attr = (EnumDisplayNameAttribute[])fi.GetCustomAttributes(typeof(EnumDisplayNameAttribute), false);

                if (attr.Length == 0 || string.IsNullOrEmpty(attr[0].DisplayName))
                    return t.ToString();
                else
                    return attr[0].DisplayName;
            }
            else
            {
                return t.ToString();
            }
        }


        /// <summary>
        /// Entry point for a raw setting string; a null quote is passed, so only the type comes
        /// back.
        /// </summary>
        public static Type ToExpressionType(string typeStr)
        {
            string quote = null;
            return GetExpType(typeStr, ref quote);
        }

        /// <summary>
        /// Parses typeStr as an integer enum value and picks the CLR type. eType holds a type name
        /// used only to wrap a non-empty quote: DecimalNumber with quote "x" leaves quote as
        /// "DECIMAL(x)". Date and Boolean set no eType, so their quote stays unchanged.
        /// </summary>
        static Type GetExpType(string typeStr, ref string quote)
        {
            Type expType = null;
            string eType = null;
            int type;
            if (!string.IsNullOrEmpty(typeStr) && int.TryParse(typeStr, out type))
            {
                try
                {
                    var dType = (ERPExpressionDataType)type;


                    switch (dType)
                    {
                        case ERPExpressionDataType.Date:
                            expType = typeof(DateTime);
                            break;
                        case ERPExpressionDataType.Number:
                            expType = typeof(int);
                            eType = "DECIMAL";
                            break;
                        case ERPExpressionDataType.Text:
                            expType = typeof(string);
                            eType = "STRING";
                            break;
                        case ERPExpressionDataType.DecimalNumber:
                            expType = typeof(decimal);
                            eType = "DECIMAL";
                            break;
                        case ERPExpressionDataType.Boolean:
                            expType = typeof(bool);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Common.Logging.WriteException(ex);
                }
            }

            // Null, empty, non-integer or unlisted values end here: "abc" fails TryParse, expType
            // stays null, and string with STRING is used.
            if (expType == null)
            {
                expType = typeof(string);
                eType = "STRING";
            }
            if (!string.IsNullOrEmpty(quote) && !string.IsNullOrEmpty(eType))
            {
                quote = eType + "(" + quote + ")";
            }
            return expType;
        }


        /// <summary>
        /// Casting an int to the enum accepts any number, so an integer that matches no declared
        /// member is returned as it is; only null, empty or non-integer text gives Undefined.
        /// </summary>
        static ERPExpressionDataType GetExpressionDataType(string typeStr)
        {
            int type;
            if (!string.IsNullOrEmpty(typeStr) && int.TryParse(typeStr, out type))
            {
                try
                {
                    return (ERPExpressionDataType)type;                
                }
                catch (Exception ex)
                {
                    Common.Logging.WriteException(ex);
                }
            }

            return ERPExpressionDataType.Undefined;
        }

        /// <summary>
        /// Shows the CreateViewGroup dialog on the parent window. If it is confirmed, saves one of
        /// three things: a copy of source in the new group, a blank view with default actions and
        /// columns when withView is true, or the group alone. Returns the saved group, or null
        /// after a cancel, after a save that returns no view, or after an error that was logged and
        /// shown to the user.
        /// </summary>
        public static MgmtViewGroup CreateViewGroup(MgmtViewGroup parentGroup, int appId, bool withView, bool calendarView, MgmtCache elementCache, IParentWindow parentWindow, MgmtView source = null)
        {
            var elementsCache = elementCache;
            var win = parentWindow;
            MgmtViewGroup res = null;

            try
            {
                // When copying, the source's table is handed to the dialog so the new group is
                // built for that table.
                var cvg = new CreateViewGroup(appId, elementsCache, withView, calendarView, source != null ? source.GetTable(elementsCache) : null);

                // HostDialog returns bool?, so only an explicit true goes on; false or null skips
                // saving and returns null.
                if (win.HostDialog(cvg) == true)
                {
                    // The new group gets its parent before any of the three save paths uses it.
                    cvg.Group.Parent = parentGroup.Id;

                    if (source != null)
                    {
                        var nv = new MgmtView();
                        // Copies columns, actions and view config as New records; the group is
                        // then replaced by the dialog's group, which keeps the source group's
                        // icon.
                        source.Clone(nv, elementsCache.Addon.ERPConnection);
                        nv.Group = cvg.Group;
                        nv.Group.IconName = source.Group.IconName;
                        WaitWindowStatus status = new WaitWindowStatus()
                        {
                            WaitMessage = tr._("Die Tabelle in der Datenbank wird gespeichert. [[Nach Abschluss des Vorgangs wird das Fenster automatisch geschlossen. Dies kann einige Zeit dauern.]]", System.Array.Empty<object>()),
                        };

                        // The save runs on a worker task and writes res from there, so the value
                        // returned is whatever the task has set by the time WaitWindow.Show
                        // returns.
                        async Task save()
                        {
                            var view = await elementsCache.SaveView(nv);
                            res = view?.Group;
                        }

                        var executeTask = Task.Run(save);

                       MelnoTec.Common.WPF.WaitWindow.Show(status, executeTask, win.ToIWindow());
                    }
                    else
                    if (withView == true) //Blanko Ansicht create
                    {
                        var nv = new MgmtView();

                        // The view is marked New, and the table chosen in the dialog fills in nv's
                        // table data through SetTable.
                        nv.State = MgmtChangeState.New;
                        cvg.Table.SetTable(nv);

                        nv.ViewConfig = new ERPViewConfiguration() { AllowFilter = true, AllowSearch = true, ShowGroupBox = true, ShowSummary = true, ShowPreview = true, Filter = string.Empty };

                        var isDashboardTable = cvg.Table.IsDashboardTable;
                        List<MgmtViewAction> viewActions = new List<MgmtViewAction>();
                        // Dashboard tables get no create, edit or delete actions.
                        if (isDashboardTable == false)
                        {
                            ViewActionHelper.GetOrCreateCreateAction(viewActions);
                            ViewActionHelper.GetOrCreateEditAction(viewActions);
                            ViewActionHelper.GetOrCreateDeleteAction(viewActions);
                        }

                        // Non-calendar views get a report action plus CSV, XLSX and open-in-Excel
                        // actions; giving those three the report's ActionName as GroupName puts
                        // them in one group.
                        if (calendarView == false)
                        {
                            var reportAction = new MgmtViewAction()
                            {
                                ActionName = "#Action-File-Report-View",
                                ActionType = ERPActionType.FreeReport,
                                ContextMenuDisplayName = "Bericht öffnen",
                                DisplayName = "Bericht öffnen",
                                GroupName = null,
                                IconName = "report.png",
                                ShowInContextMenu = true,
                                UseWholeView = false,
                                ShowInToolbar = true,
                                PermissionName = string.Empty,
                                State = MgmtChangeState.New,
                            };

                            viewActions.Add(reportAction);

                            var csvExportAction = viewActions.GetOrCreateCSVExportAction();

                            var xlsxExportAction = viewActions.GetOrCreateXlsxExportAction();

                            xlsxExportAction.GroupName = csvExportAction.GroupName = viewActions.GetOrCreateOpenExcelAction().GroupName = "#Action-File-Report-View";
                        }

                        nv.Actions = viewActions.ToArray();

                        // Dashboard, scheduler and view option settings are gathered here and
                        // stored as indented JSON in ExtendedConfiguration.
                        var extendedConfig = new Dictionary<string, object>();

                        if (isDashboardTable == true)
                        {
                            extendedConfig["DashboardTable"] = true;
                        }

                        if (calendarView == true)
                        {
                            var sconfig = new SchedulerInformation();
                            extendedConfig["SchedulerConfig"] = sconfig;
                        }

                        var options = new ExtViewOptions();
                        options.AutoexpandGroups = true;
                        extendedConfig["ViewOptions"] = options;

                        if (extendedConfig.Any())
                        {
                            nv.ViewConfig.ExtendedConfiguration = JsonConvert.SerializeObject(extendedConfig, Newtonsoft.Json.Formatting.Indented);
                        }

                        List<MgmtViewColumn> columns = new List<MgmtViewColumn>();

                        // Calendar views are saved with an empty column list.
                        if (calendarView == false)
                        {
                            // Adds one 120-wide unsorted column per non-system field, skipping
                            // Boolean and File fields. For example, the fields Id (system), Name,
                            // Active (Boolean) and Price give the columns Name and Price, and Name
                            // is then sorted ascending.
                            foreach (var f in cvg.Table.Fields)
                            {
                                if (f.IsSystemField == false && f.Type != ERPDataType.Boolean && f.Type != ERPDataType.File)
                                {
                                    columns.Add(new MgmtViewColumn
                                    {
                                        TableColumnNames = new string[] { f.ColumnName },
                                        DisplayName = f.DisplayName,
                                        State = MgmtChangeState.New,
                                        Width = 120,
                                        SortOrder = MelnoTec.ERP.Connection.SortOrder.NONE
                                    });
                                }
                            }

                            if (columns.Any())
                            {
                                columns.First().SortOrder = MelnoTec.ERP.Connection.SortOrder.ASC;
                            }
                        }

                        nv.Columns = columns.ToArray();

                        // The view is placed in the group the dialog created.
                        nv.Group = cvg.Group;
                        WaitWindowStatus status = new WaitWindowStatus()
                        {
                            WaitMessage = tr._("Die Ansicht in der Datenbank wird gespeichert. [[Nach Abschluss des Vorgangs wird das Fenster automatisch geschlossen. Dies kann einige Zeit dauern.]]", System.Array.Empty<object>()),
                        };

                        async Task save()
                        {
                            var view = await elementsCache.SaveView(nv);
                            res = view?.Group;
                        }

                        var executeTask = Task.Run(save);

                        MelnoTec.Common.WPF.WaitWindow.Show(status, executeTask, win.ToIWindow());
                    }
                    else
                    {
                        // Saving only the group passes a progress model built from the wait status
                        // and window.
                        WaitWindowStatus status = new WaitWindowStatus()
                        {
                            WaitMessage = tr._("Die Ansichtsgruppe in der Datenbank wird gespeichert. [[Nach Abschluss des Vorgangs wird das Fenster automatisch geschlossen. Dies kann einige Zeit dauern.]]", System.Array.Empty<object>()),
                        };

                        async Task save()
                        {
                            var view = await elementsCache.SaveMgmtViewGroup(cvg.Group, new WaitWindowProgressModel(status, win));
                            res = view;

                        }

                        var executeTask = Task.Run(save);

                        MelnoTec.Common.WPF.WaitWindow.Show(status, executeTask, win.ToIWindow());
                    }

                }

                return res;
            }
            catch (Exception ex)
            {
                // Logs the exception, then picks a message by whether a view was asked for and
                // whether it was a copy, and puts ex.Message into the placeholder.
                Common.Logging.WriteException(ex);
                var error = string.Empty;

                if (withView == true)
                {
                    if (source == null)
                    {
                        error = tr._("Die Ansicht {0} kann nicht erstellt werden. Bitte überprüfen Sie das ERP Admin Interface.\n({0})", ex.Message);
                    }
                    else
                    {
                        error = tr._("Die Anslicht {0} konnte nicht kopiert werden. Bitte überprüfen Sie das ERP Admin Interface.\n({0})", ex.Message);
                    }
                }
                else
                {
                    if (source == null)
                    {
                        error = tr._("Die Ansichtsgruppe {0} kann nicht erstellt werden. Bitte überprüfen Sie das ERP Admin Interface.\n({0})", ex.Message);
                    }
                    else
                    {
                        error = tr._("Die Ansichtsgruppe {0} konnte nicht kopiert werden. Bitte überprüfen Sie das ERP Admin Interface.\n({0})", ex.Message);
                    }
                }

                win.ShowMessage(error, tr._("Fehler"), MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);

                // Any failure, in the dialog or in a save, ends as null after the message box.
                return null;
            }

        }

        /// <summary>
        /// Copies the dialog settings and fields into destination as New records. Each field's
        /// Configuration array is mapped into a new array through TypeMapping. A field's view is
        /// cloned in turn only when the field has a view and its Field references a table. Actions
        /// are cloned with the connection and marked New.
        /// </summary>
        public static void Clone(this MgmtDialog source, MgmtDialog destination, MelnoTec.ERP.Connection.ERPConnection connection)
        {
            destination.HelpText = source.HelpText;
            destination.ShowSystemFields = source.ShowSystemFields;
            destination.Title = source.Title;
            destination.IconName = source.IconName;
            destination.IsInternal = source.IsInternal;
            destination.ExtendedConfiguration = source.ExtendedConfiguration;
            destination.LayoutConfig = source.LayoutConfig;
            destination.Script = source.Script;
            var fields = new List<MgmtDialogField>();
            foreach (var f in source.Fields)
            {
                var nfield = new MgmtDialogField()
                {
                    DisplayName = f.DisplayName,
                    Configuration = TypeMapping.MapTo<MgmtDialogFieldConfig[], MgmtDialogFieldConfig[]>(f.Configuration),
                    Field = f.Field,
                    InterfaceField = f.InterfaceField,
                    IsVisibleExpr = f.IsVisibleExpr,
                    IsReadOnlyExpr = f.IsReadOnlyExpr,
                    State = MgmtChangeState.New,
                    Name = f.Name,
                };

                if (f.View != null && f.Field?.ReferencedTableId != null)
                {
                    nfield.View = new MgmtView();
                    f.View.Clone(nfield.View, connection);
                }
                fields.Add(nfield);

            }
            destination.Fields = fields.ToArray();

            var actions = new List<MgmtDialogAction>();  
            foreach (var f in source.Actions)
            {
                var nfield = f.Clone(connection);
                nfield.State = MgmtChangeState.New;
                actions.Add(nfield);
            }

            destination.Actions = actions.ToArray();
        }

        /// <summary>
        /// Copies the table binding, dashboard config and a mapped view config into destination. It
        /// does not set Group, so the caller sets it, as CreateViewGroup does.
        /// </summary>
        public static void Clone(this MgmtView source, MgmtView destination, MelnoTec.ERP.Connection.ERPConnection connection)
        {
            destination.State = MgmtChangeState.New;
            destination.InterfaceId = source.InterfaceId;
            destination.TableId = source.TableId;
            destination.DashboardConfig = source.DashboardConfig;
            destination.ViewConfig = TypeMapping.MapTo<MelnoTec.ERP.Connection.ERPViewConfiguration, MelnoTec.ERP.Connection.ERPViewConfiguration>(source.ViewConfig);

            // ToArray builds the cloned columns at once, so the loop below sets State on the
            // objects stored in destination.
            destination.Columns = source.Columns.Select(a => a.Clone(connection)).ToArray();
            foreach (var f in destination.Columns)
                f.State = MgmtChangeState.New;

            destination.Actions = source.Actions.Select(a => a.Clone(connection)).ToArray();
            foreach (var f in destination.Actions)
                f.State = MgmtChangeState.New;
        }

        /// <summary>
        /// Resolves the target directory id from resolvedFieldConfig. RootDir comes first when the
        /// key exists: an empty value throws, and a value that is not a valid DMS link is converted
        /// with GetLinkLink. Next comes DefaultStoragePlace, then appRoot. The chosen link is
        /// turned into an id, a null id throws, and if no link was found the method returns null.
        /// </summary>
        public static string GetRootDirId(ConnectionAddon addon, string appRoot, IDictionary<string, string> resolvedFieldConfig)
        {
            var dirLink = string.Empty;
            if (resolvedFieldConfig.ContainsKey("RootDir"))
            {
                var rootDir = resolvedFieldConfig["RootDir"];

                if (string.IsNullOrEmpty(rootDir))
                {
                    throw new Exception("Das Zielverzeichnis konnte nicht ermittelt werden.");
                }
                if (DMSHelper.IsValidDMSLink(addon.Connection, rootDir) == false)
                {
                    rootDir = DMSHelper.GetLinkLink(addon.Connection, rootDir);
                }
                dirLink = rootDir;
            }

            // Example: with no RootDir key and DefaultStoragePlace set to "", dirLink stays empty,
            // so appRoot is used when it is set.
            if (string.IsNullOrEmpty(dirLink) && resolvedFieldConfig.ContainsKey("DefaultStoragePlace"))
            {
                var defaultRootDir = resolvedFieldConfig["DefaultStoragePlace"];
                if (defaultRootDir != null)
                {
                    dirLink = defaultRootDir;
                }
            }

            if (string.IsNullOrEmpty(dirLink) && !string.IsNullOrEmpty(appRoot))
            {
                dirLink = appRoot;
            }

            if (!string.IsNullOrEmpty(dirLink))
            {
                var path = DMSHelper.LinkToId(addon.Connection, dirLink, addon.ERPConnection);
                if (path == null)
                {
                    throw new Exception("Der übergebene Ordner wurde in der DMS Tabelle nicht gefunden.");
                }
                return path;
            }

            return null;
        }
        /// <summary>
        /// Uses the dialog's ApplicationRootDir as the last fallback.
        /// </summary>
        public static string GetRootDirId(ConnectionAddon addon, ERPDialogConfig dialog, IDictionary<string, string> resolvedFieldConfig)
        {
            return GetRootDirId(addon, dialog.ApplicationRootDir, resolvedFieldConfig);
        }


        /// <summary>
        /// Resolves the field configuration for this entity first; any failure, including the
        /// throws inside GetRootDirId, is logged and thrown again as a general exception that keeps
        /// the original as its inner exception.
        /// </summary>
        public static string GetRootDirId(ConnectionAddon addon, ERPDialogConfig dialog, int refPath, string fieldName, ERPEntity entity)
        {
            try
            {
                var dialogConfig = addon.ERPConnection.UpdateDialogFieldConfig(refPath, fieldName, entity);
                return GetRootDirId(addon, dialog, dialogConfig);
            }
            catch (Exception ex)
            {
                Common.Logging.WriteException(ex);
                throw new Exception("Das Zielverzeichnis konnte nicht ermittelt werden.", ex);
            }
        }

        /// <summary>
        /// Same flow as the dialog overload, but the fallback root comes from the scan
        /// configuration.
        /// </summary>
        public static string GetRootDirId(ConnectionAddon addon, ERPScanConfig scanConfig, int refPath, string fieldName, ERPEntity entity)
        {
            try
            {
                var scanDocConfig = addon.ERPConnection.UpdateDialogFieldConfig(refPath, fieldName, entity);
                return GetRootDirId(addon, scanConfig.ApplicationRootDir, scanDocConfig);
            }
            catch (Exception ex)
            {
                Common.Logging.WriteException(ex);
                throw new Exception("Das Zielverzeichnis konnte nicht ermittelt werden.", ex);
            }
        }
    }
}
