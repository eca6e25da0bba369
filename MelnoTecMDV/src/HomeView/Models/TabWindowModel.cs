using System.Collections.Generic;
using System.Collections.ObjectModel;
using DevExpress.Mvvm;

namespace TorroNix.HomeView.Models
{
    /// <summary>The tabs of a tab window and the selected one; SelectedTabHistory lists the ids of the tabs selected so far (the latest last).</summary>
    internal class TabWindowModel : ViewModelBase
    {
        public ObservableCollection<ITabModel> Tabs { get; } = new ObservableCollection<ITabModel>();

        public List<string> SelectedTabHistory { get; } = new List<string>();

        public ITabModel SelectedTab
        {
            get => GetValue<ITabModel>();
            set
            {
                if (!SetValue(value) || value?.Id == null)
                    return;
                lock (SelectedTabHistory)
                {
                    SelectedTabHistory.Remove(value.Id);
                    SelectedTabHistory.Add(value.Id);
                }
            }
        }
    }
}
