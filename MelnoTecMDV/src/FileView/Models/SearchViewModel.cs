using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.Mvvm;
using MelnoTec.Common;
using MelnoTec.DMS;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.SME.GUI.Progress;
using TorroNix.SystemItems;

namespace TorroNix.FileView.Models
{
    /// <summary>
    /// The search tab of a DMS window for one connection: the query (text, parsed as a search
    /// expression), its results (SearchGridItemsSource) and the selected results; kept per connection
    /// (last query) in the UI state.
    /// </summary>
    internal class SearchViewModel : ViewModelBase, IFileSystemView, IDisposable
    {
        /// <summary>The file states a query can ask for (o_state): shown name, then the server's name.</summary>
        public static readonly Dictionary<string, string> States = new Dictionary<string, string>
        {
            { tr._("Neu"), "created" },
            { tr._("Geändert"), "modified" },
            { tr._("Version"), "version" },
            { tr._("Archiv"), "archived" },
            { tr._("Abgelaufen"), "expired" },
        };

        private readonly FileSystemViewModel m_parent;
        private SearchGridItemsSource m_results;

        public SearchViewModel(FileSystemViewModel parent, SystemConnection connection)
        {
            m_parent = parent;
            Connection = connection;
            SearchCommand = new DelegateCommand(Search, () => !string.IsNullOrWhiteSpace(SearchText) && Connection?.Connected == true);
            SelectedItems.CollectionChanged += (s, e) => UpdateActions?.Invoke(this, EventArgs.Empty);
            RestoreState();
        }

        public SystemConnection Connection { get; }

        public IParentWindow Window => m_parent.Window;

        public IList<string> AutoselectNodes { get; } = new List<string>();

        public ItemVisibility FocussedElement => ItemVisibility.ListView;

        public IExtProgressStatus Progress => m_parent.Progress;

        /// <summary>The folder shown in the file tab (a query may be limited to it).</summary>
        public BaseItem SelectedFolder { get => GetValue<BaseItem>(); set => SetValue(value); }

        public string SearchText { get => GetValue<string>(); set { SetValue(value); SearchCommand?.RaiseCanExecuteChanged(); } }

        public DelegateCommand SearchCommand { get; }

        /// <summary>The results of the last search.</summary>
        public SearchGridItemsSource Results { get => GetValue<SearchGridItemsSource>(); private set => SetValue(value); }

        /// <summary>The results selected in the grid (bound to its SelectedItems).</summary>
        public System.Collections.ObjectModel.ObservableCollection<BaseItem> SelectedItems { get; } = new System.Collections.ObjectModel.ObservableCollection<BaseItem>();

        /// <summary>The query box is to take the focus.</summary>
        public bool QueryBoxFocussed { get => GetValue<bool>(); set => SetValue(value); }

        /// <summary>The UI state index the view's state belongs to.</summary>
        public int CurrentViewStateIndex { get; private set; }

        public event EventHandler UpdateActions;

        /// <summary>Results arrived: the view selects the first one.</summary>
        public event EventHandler SelectFirstVisibleRow;

        private void Search()
        {
            try
            {
                var expression = SearchExpression.Parse(SearchText, null);
                var old = m_results;
                m_results = new SearchGridItemsSource(Window, Connection, expression, new Dictionary<string, string>());
                m_results.SearchPerformed += (s, e) => Window.InvokeAsync(() => SelectFirstVisibleRow?.Invoke(this, EventArgs.Empty));
                m_results.UpdateActions += (s, e) => UpdateActions?.Invoke(this, EventArgs.Empty);
                Results = m_results;
                old?.Dispose();
                SaveState();
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                Message.ErrorBox(Window, ex.Unwrap().Message);
            }
        }

        public Task<BaseItem> GotoPath(GotoPath path) => m_parent.GotoPath(path);

        public void ClearSelection()
        {
            SelectedItems.Clear();
        }

        /// <summary>The selected results (their folder is the folder the file tab shows).</summary>
        public bool GetSelectedItem(object sender, bool ignoreNoFocus, out BaseItem folder, out List<BaseItem> files)
        {
            folder = SelectedFolder;
            files = SelectedItems.ToList();
            return files.Count > 0 || ignoreNoFocus;
        }

        public void MainWindowActivate() => m_parent.MainWindowActivate();

        public void RenameSelectedElement(BaseItem item) => m_parent.RenameSelectedElement(item);

        /// <summary>The context menu's states from the selected results (not from the file tab's selection).</summary>
        public void UpdateAllowedActions(ViewActions actions, AllowedActionFlags flags) => FileSystemViewModel.AddMenuStates(this, actions);

        private UIStateHelper StateHelper => Connection?.ServerUserId == null ? null : UIStateHelper.GetState(Connection.ServerUserId);

        public void SaveState()
        {
            StateHelper?.SaveSearchState(new SearchViewState { LastQuery = SearchText, ViewStateIndex = CurrentViewStateIndex });
        }

        public void RestoreState()
        {
            var state = StateHelper?.GetSearchState();
            if (state == null)
                return;
            SearchText = state.LastQuery;
            CurrentViewStateIndex = state.ViewStateIndex;
        }

        /// <summary>The UI state was reset (to the given index): the query is dropped.</summary>
        public void RestoreDefaultState(int stateIndex)
        {
            CurrentViewStateIndex = stateIndex;
            SearchText = null;
            SaveState();
        }

        public void Dispose()
        {
            m_results?.Dispose();
            m_results = null;
        }
    }
}
