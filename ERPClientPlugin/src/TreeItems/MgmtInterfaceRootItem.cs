/*
 * Groups the interfaces of one application under a single tree node. Its children are built on
 * first access from the element cache, sorted by display name, and kept in a
 * LinkedCollectionsTreeItem. That collection pairs interfaces with items by id: matched items
 * receive the new object through SetInterface, and unmatched interfaces get new items from
 * CreateChildItem. The add button opens a creation dialog and can prefill fields from a chosen
 * table. It then saves through the element cache while a wait window is shown, resyncs the
 * children and selects the new node.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Models;
using MelnoTec.Common.WPF.TreeView;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Views;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP.TreeItems;
internal class MgmtInterfaceRootItem : TreeItemBase, IApplicationItem
{
    private LinkedCollectionsTreeItem<MgmtInterface, MgmtInterfaceItem> children;

    private AppManagementModel appModel;

    private MgmtApplicationItem applicationItem;

    private MgmtApplication application;

    public override int SortIndex => 15;

    /// <summary>
    /// Reading ChildItems is what triggers the first build of the children.
    /// </summary>
    public override ObservableCollection<IDynTreeItem> ChildItems => GetChildren().Collection;

    /// <summary>
    /// A new toolbar model and command are created on every read.
    /// </summary>
    public override ToolbarItemModel AddItem => new ToolbarItemModel
    {
        Name = tr.@_(w.bcm(-643506366)),
        IconName = w.bcm(-643506753),
        Command = new DelegateCommand(CreateInterface)
    };

    public MgmtInterfaceRootItem(MgmtApplication app, AppManagementModel model, MgmtApplicationItem parentItem)
        : base(parentItem, app.Id.ToString(), tr.@_(w.bcm(-643491664)), app.Id.ToString())
    {
        applicationItem = parentItem;
        appModel = model;
        App = app;
        IconName = w.bcm(-643491671);
    }

    public void SetApplication(MgmtApplication app)
    {
        App = app;
        Reload();
    }

    public void Reload()
    {
        // The edit control is dropped before the children are resynced, so a later open rebuilds
        // it against the current application.
        DisposeEditControl();
        ReloadChildren();
    }

    private LinkedCollectionsTreeItem<MgmtInterface, MgmtInterfaceItem> GetChildren()
    {
        if (children == null)
        {
            children = new LinkedCollectionsTreeItem<MgmtInterface, MgmtInterfaceItem>(from a in appModel.ElementCache.GetApplicationInterfaces(App.Id)
                                                                                        orderby a.DisplayName
                                                                                        select a, (MgmtInterface a, MgmtInterfaceItem b) => b.Id == a.Id.ToString(), CreateChildItem, delegate (MgmtInterface a, MgmtInterfaceItem b)
                                                                                        {
                                                                                            // Matched items go through SetInterface, which
                                                                                            // ignores copies that are not newer by timestamp.
                                                                                            b.SetInterface(a);
                                                                                        });
            RaisePropertyChanged(w.bcm(-643490932));
        }
        return children;
    }

    public void ReloadChildren()
    {
        // Before the first build this does nothing; the later build reads the cache directly
        // anyway.
        if (children != null)
        {
            children.ChangeCollection(from a in appModel.ElementCache.GetApplicationInterfaces(App.Id)
                                      orderby a.DisplayName
                                      select a);
            RaisePropertyChanged(w.bcm(-643490932));
        }
    }

    public MgmtApplication App
    {
        get
        {
            return application;
        }
        private set
        {
            application = value;
        }
    }

    private void CreateInterface()
    {
        // Pending edits in the currently selected node are offered for saving first, and creation
        // stops if that returns false.
        if (!appModel.AskForSave(appModel.SelectedTreeItem, false))
        {
            return;
        }
        CreateInterfaceDlg dialog = new CreateInterfaceDlg(appModel.ElementCache);
        // The dialog result is nullable, so only an explicit true continues; false or null
        // cancels.
        if (appModel.HelperService.HostDialog(dialog) != true)
        {
            return;
        }
        try
        {
            dialog.Interface.ApplicationId = App.Id;
            // Without a chosen table, the interface is saved with whatever fields the dialog
            // already set.
            if (dialog.Table != null)
            {
                dialog.Interface.MappingTableId = dialog.Table.TableId;
                List<MgmtInterfaceField> list = new List<MgmtInterfaceField>();
                foreach (MgmtFieldWrapperBase tableField in from a in dialog.Table.Fields
                                                       where !a.IsSystemField
                                                       select a)
                {
                    // System fields and image, document and binary columns are skipped. For
                    // example, a table with five non-system columns, one of them binary, yields
                    // four interface fields.
                    if (tableField.Type == ERPDataType.Image || tableField.Type == ERPDataType.Document || tableField.Type == ERPDataType.Binary)
                    {
                        continue;
                    }
                    MgmtInterfaceField item = new MgmtInterfaceField
                    {
                        DisplayName = tableField.DisplayName,
                        MappingType = MgmtInterfaceFieldMappingType.TableColumn,
                        Mapping = tableField.ColumnName,
                        Type = GetInterfaceFieldType(tableField),
                        State = MgmtChangeState.New
                    };
                    list.Add(item);
                }
                // The generated list replaces any fields the dialog had set on the interface.
                dialog.Interface.Fields = list.ToArray();
            }
            MgmtInterface createdInterface = null;
            WaitWindowStatus status = new WaitWindowStatus();
            status.WaitMessage = tr.@_(w.bcm(-643491715));
            // The asynchronous save runs on a thread-pool task, and createdInterface is read after
            // WaitWindow.Show returns.
            Task waitTask = Task.Run(async () =>
            {
                createdInterface = await appModel.ElementCache.SaveInterface(dialog.Interface, new WaitWindowProgressModel(status, appModel.HelperService));
            });
            WaitWindow.Show(status, waitTask, appModel.HelperService);
            ReloadChildren();
            // Reading ChildItems builds the children if they did not exist yet. The new node is
            // found by interface id, and FirstOrDefault gives null when no node matches.
            appModel.SelectedTreeItem = ChildItems.OfType<MgmtInterfaceItem>().FirstOrDefault(a => a.Interface.Id == createdInterface.Id);
        }
        catch (Exception ex)
        {
            // Any exception while preparing, saving or selecting is shown in a message box and
            // then logged.
            appModel.HelperService.Show(ex.Message, tr.@_(w.bcm(-643500375)), MessageBoxButton.OK, MessageBoxImage.Hand);
            Logging.WriteException(ex);
        }
    }

    private ERPDataType GetInterfaceFieldType(MgmtFieldWrapperBase field)
    {
        if (field.Type == ERPDataType.Expression)
        {
            // For expression columns the type comes from the column's expression result, falling back
            // to String for any other kind.
            return ERPItemHelper.GetExpressionDataType(field) switch
            {
                ERPExpressionDataType.Boolean => ERPDataType.Boolean,
                ERPExpressionDataType.Date => ERPDataType.DateTime,
                ERPExpressionDataType.DecimalNumber => ERPDataType.Decimal,
                ERPExpressionDataType.Number => ERPDataType.Int,
                _ => ERPDataType.String,
            };
        }
        // Picture columns become String fields; every type other than Expression and Picture
        // passes through unchanged.
        if (field.Type == ERPDataType.Picture)
        {
            return ERPDataType.String;
        }
        return field.Type;
    }

    /// <summary>
    /// The linked collection calls this for each interface that has no matching item yet.
    /// </summary>
    private MgmtInterfaceItem CreateChildItem(MgmtInterface mgmtInterface)
    {
        return new MgmtInterfaceItem(this, mgmtInterface, appModel);
    }
}
