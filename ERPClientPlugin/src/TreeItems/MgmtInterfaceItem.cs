/*
 * Represents one management interface as a tree node. The node's label is the interface's display
 * name plus a suffix chosen by interface type, and its icon depends on whether the interface is
 * read-only. The edit control is built on first access from a copy of the interface freshly loaded
 * from the element cache. Save, revert and delete all go through that edit model, so they do
 * nothing until the edit control has been built. The parent root item passes in newer copies
 * through SetInterface when it resyncs its children.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.TreeView;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Views;
using MelnoTec.ERP.Connection;
using DevExpress.Xpf.Bars;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.TreeItems;
internal class MgmtInterfaceItem : TreeItemBase
{
    private MgmtInterfaceRootItem rootItem;

    private MgmtEditInterfaceModel editModel;

    private AppManagementModel appModel;

    private Control editControl;

    private MgmtInterface mgmtInterface;

    public override bool HasInternalName => true;

    public override string InternalName => Interface?.Name;
    public MgmtInterfaceItem(MgmtInterfaceRootItem parent, MgmtInterface iface, AppManagementModel appModel)
        : base(parent, iface.Id.ToString(), iface.Name, iface.Id.ToString())
    {
        this.appModel = appModel;
        rootItem = parent;
        Interface = iface;
        // IsImported must be set before UpdateIcon, because the icon choice reads it.
        IsImported = Interface.IsReadOnly;
        UpdateIcon();
    }

    private void UpdateIcon()
    {
        if (IsImported)
        {
            IconName = w.bcm(-643491006);
            return;
        }
        IconName = w.bcm(-643466771);
    }

    public void SetInterface(MgmtInterface iface)
    {
        // Updates that are not newer are ignored when both timestamps exist: a stored 10 with an
        // incoming 10 keeps the old object, while an incoming 11 replaces it. If either timestamp
        // is null, the incoming interface is always taken.
        if (Interface?.Timestamp != null && iface?.Timestamp != null && iface.Timestamp <= Interface.Timestamp)
        {
            return;
        }
        Interface = iface;
        // Change notifications for two properties go out before Reload refreshes the imported
        // flag, the name and the icon from the new object.
        RaisePropertiesChanged(w.bcm(-643465514), w.bcm(-643500537));
        Reload();
    }

    public void Reload()
    {
        IsImported = Interface.IsReadOnly;
        Name = Interface.DisplayName;
        UpdateIcon();
    }

    public override string Name
    {
        get
        {
            // The label is recomputed from Interface on each read, so the value stored through the
            // setter is not returned here.
            string text = Interface.DisplayName;
            if (Interface.Type == MgmtInterfaceType.Normal)
            {
                text += tr.@_(w.bcm(-643491593));
            }
            else if (Interface.ReferencingColumn != null)
            {
                // When a referencing column exists, its table name is inserted into the translated
                // suffix text.
                text += tr.@_(w.bcm(-643491610), Interface.ReferencingColumn.TableName);
            }
            else
            {
                text += tr.@_(w.bcm(-643491622));
            }
            return text;
        }
        set
        {
            base.Name = value;
        }
    }

    public override Control EditControl
    {
        get
        {
            // The control is cached until DisposeEditControl clears it, so the load and wait
            // window happen once per build.
            if (editControl == null)
            {
                try
                {
                    MgmtInterface loadedInterface = null;
                    Task loadTask = Task.Run(() =>
                    {
                        // The interface is fetched by id on a thread-pool task, and
                        // loadedInterface is read after WaitWindow.Show returns. FirstOrDefault
                        // gives null when the cache returns nothing.
                        loadedInterface = appModel.ElementCache.GetInterfaces(new int[] { Interface.Id }).FirstOrDefault();
                    });
                    WaitWindow.Show(tr.@_(w.bcm(-643531848)), loadTask, appModel.HelperService);
                    editModel = new MgmtEditInterfaceModel(appModel.ElementCache, appModel, loadedInterface, rootItem.App, this, false);
                    editControl = new EditInterfaceControl();
                    editControl.DataContext = editModel;
                }
                catch (Exception ex)
                {
                    // Failures are only logged. If the failure comes before the control is
                    // created, editControl stays null, this getter returns null, and a later
                    // access tries again.
                    Logging.WriteException(ex);
                }
            }
            return editControl;
        }
    }

    /// <summary>
    /// This is false while no edit model exists, so a node never opened never reports changes.
    /// </summary>
    public override bool HasChanged => editModel?.HasChanges ?? false;

    public override bool HasError => Interface.HasError;

    public override void DisposeEditControl()
    {
        // Clearing both fields makes the next EditControl access reload the interface and build a
        // fresh model.
        editControl = null;
        editModel = null;
    }

    public MgmtInterface Interface
    {
        get
        {
            return mgmtInterface;
        }
        private set
        {
            mgmtInterface = value;
        }
    }

    public override void DoSave()
    {
        editModel?.SaveCommand?.Execute(null);
    }

    public override bool CanSave()
    {
        MgmtEditInterfaceModel mgmtEditInterfaceModel = editModel;
        if (mgmtEditInterfaceModel == null)
        {
            return false;
        }
        // Comparing with true treats a missing command the same as a command that cannot execute.
        return mgmtEditInterfaceModel.SaveCommand?.CanExecute(null) == true;
    }

    public override void DoRevert()
    {
        editModel?.RevertCommand?.Execute(null);
    }

    public override bool CanRevert()
    {
        MgmtEditInterfaceModel mgmtEditInterfaceModel = editModel;
        if (mgmtEditInterfaceModel == null)
        {
            return false;
        }
        return mgmtEditInterfaceModel.RevertCommand?.CanExecute(null) == true;
    }

    public override void PerformRollback()
    {
        // Rollback only refreshes the imported flag, name and icon from Interface; the edit model
        // is left as it is.
        Reload();
    }

    /// <summary>
    /// The node reuses the parent's add button, so adding from a child creates a sibling interface.
    /// </summary>
    public override ToolbarItemModel AddItem => rootItem.AddItem;

    public override bool CanDelete()
    {
        // Deletion is offered only when the edit control has been built and the interface is not
        // read-only.
        if (editModel != null)
        {
            return !IsImported;
        }
        return false;
    }

    public override void DoDelete()
    {
        // Only after a successful delete does the parent resync its children from the cache, and
        // then this node drops its edit control and model.
        if (editModel != null && editModel.DeleteInterface())
        {
            rootItem.ReloadChildren();
            DisposeEditControl();
        }
    }
}
