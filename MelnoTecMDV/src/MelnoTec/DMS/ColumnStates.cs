using System;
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

		/// <summary>Layout version: 1 without, 2 with the subfile columns.</summary>
		public int Version { get; set; }

		/// <summary>When the folder's configured layout last changed (a major change replaces the user's own layout).</summary>
		public DateTime LastMajorChange { get; set; }

		/// <summary>The user changed the layout since (widths, order, sorting).</summary>
		public bool? MinorChanges { get; set; }
	}
}
