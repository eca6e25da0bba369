using System.Collections.Generic;

namespace MelnoTec.DMS
{
	/// <summary>
	/// Sort order of a file view column.
	/// </summary>
	public enum ColumnSortOrder
	{
		None,
		Ascending,
		Descending,
	}

	/// <summary>
	/// Saved state of one file view column (system column or metadata field).
	/// </summary>
	public class ColumnState
	{
		public string Id { get; set; }
		public bool IsSystemColumn { get; set; }
		public ColumnSortOrder SortOrder { get; set; }
		public double Width { get; set; }
	}

	/// <summary>
	/// Saved column layout of a file view (stored as JSON in the UI state).
	/// </summary>
	public class ColumnStates
	{
		public List<ColumnState> Columns { get; set; } = new List<ColumnState>();
	}
}
