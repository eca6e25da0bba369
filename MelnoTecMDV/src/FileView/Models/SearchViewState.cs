using MelnoTec.DMS;

namespace TorroNix.FileView.Models
{
    /// <summary>What the search view keeps per connection (JSON in the UI state): the last query and the result columns.</summary>
    public class SearchViewState
    {
        public string LastQuery { get; set; }

        public ColumnStates Columns { get; set; }

        /// <summary>The UI state index it was saved with (a reset of the UI state raises the index).</summary>
        public int ViewStateIndex { get; set; }
    }
}
