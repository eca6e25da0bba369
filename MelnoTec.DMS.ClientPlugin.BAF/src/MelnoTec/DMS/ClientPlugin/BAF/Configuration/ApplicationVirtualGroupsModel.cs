/*
 * View model for an application's virtual groups. It builds one ApplicationVirtualGroupModel per
 * group, keeps the selection across reloads and saves only groups with pending edits. Save sends a
 * clone of the application to the cache and reloads from its result. Revert reloads from the last
 * stored application, discarding edits.
 */
using MelnoTec.BAF.Connection;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.BAF.Configuration;

internal class ApplicationVirtualGroupsModel : ViewModelBase
{
    private ConfApplication? m_app;

    public ApplicationVirtualGroupsModel(ConfCache cache, Guid appId)
    {
        Cache = cache;
        Update(Cache.GetApplication(appId));
    }

    internal MelnoTec.SME.GUI.ISMEHelperService HelperService => this.GetService<MelnoTec.SME.GUI.ISMEHelperService>();

    public void Detach()
    {
        ServiceContainer?.Clear();
    }

    public ConfCache Cache { get; private set; }

    public ConfApplication? Application => m_app;

    public void Update(ConfApplication app)
    {
        m_app = app;

        // The selection is matched by group Id because Update replaces every group model with a
        // new instance.
        int? selectionId = null;

        if(SelectedVirtualGroup != null)
            selectionId = SelectedVirtualGroup.Group.Id;

        VirtualGroups = new ObservableCollection<ApplicationVirtualGroupModel>(app.VirtualGroups?.Select(a => new ApplicationVirtualGroupModel(this, a)) ?? Enumerable.Empty<ApplicationVirtualGroupModel>());

        if(selectionId.HasValue)
        {
            var sel = VirtualGroups.FirstOrDefault(a => a.Group.Id == selectionId);
            if(sel != null)
            {
                SelectedVirtualGroup = sel;
            }
        }
        else if(SelectedVirtualGroup == null)
        {
            SelectedVirtualGroup = VirtualGroups.FirstOrDefault();
        }
    }

    public bool IsEditable { get => GetValue<bool>(); set => SetValue(value); }

    public bool HasChanges
    {
        get
        {
            if(VirtualGroups.Any(a => a.HasChanges))
                return true;

            return false;
        }
    }

    public bool CanSave => HasChanges;

    public void Revert()
    {
        Update(m_app!);
    }

    public void Save()
    {
        if(!HasChanges)
            return;

        var app = m_app!.Clone();

        // Only changed groups are sent; unchanged ones are left out of the saved application copy.
        app.VirtualGroups = VirtualGroups.Where(a => a.HasChanges).Select(a => a.ToGroup()!).ToArray();

        app = Cache.SaveApplication(app);
        // Reloading from the returned application rebuilds the group models, which clears their
        // pending deletions.
        Update(app);
    }

    public ApplicationVirtualGroupModel SelectedVirtualGroup { get => GetValue<ApplicationVirtualGroupModel>(); set => SetValue(value); }

    public ObservableCollection<ApplicationVirtualGroupModel> VirtualGroups { get => GetValue<ObservableCollection<ApplicationVirtualGroupModel>>(); set => SetValue(value); }
}
