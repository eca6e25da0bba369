/*
 * Defines the built-in columns of a file view as one shared set of template columns, keyed by
 * column kind. Each template carries its width, position, optional group and a comparer sort key
 * that the constructor picks from its kind. A view gets its own copies through Clone, which calls
 * the virtual CloneCore so that subclasses copy their own state, and then sets the owning view
 * model as Parent. The PDF column opens an attached file through that parent's window, and the
 * tree column holds a state color and a tooltip.
 */
using System;
using System.Collections.Generic;

using TorroNix.SystemItems;

using MelnoTec.Common;
using MelnoTec.DMS;
using MelnoTec.DMS.Connection.Types;

using DevExpress.Mvvm;

namespace TorroNix.FileView.Models
{
	public class FileViewSystemColumn : FileViewColumnBase
	{
		/// <summary>
		/// One instance per kind is created once and shared, and Clone(parent) makes the per-view
		/// copies. Index runs from 0 to 17 in enum order. Only Name has an initial sort, ascending
		/// and as the first sort key. The columns from Created to Expires share the revision group,
		/// and the tree template sets no Width.
		/// </summary>
		public static readonly Dictionary<ColumnType, FileViewSystemColumn> SystemColumns = new Dictionary<ColumnType, FileViewSystemColumn>()
		{
			{ ColumnType.Tree, new FileViewSystemTreeColumn(){ Index = 0 } },
			{ ColumnType.Name, new FileViewSystemColumn(ColumnType.Name, Loc.Names.Name) { Width = 200, Index = 1, SortOrder = ColumnSortOrder.Ascending, SortIndex = 0 } },
			{ ColumnType.Pdf, new FileViewSystemPdfColumn() { Width = 35, MinWidth = 35, Index = 2 } },
			{ ColumnType.State, new FileViewSystemColumn(ColumnType.State, Loc.Names.State) { Width = 95, Index = 3 } },
			{ ColumnType.Version, new FileViewSystemColumn(ColumnType.Version, Loc.Names.Version_) { Width = 50, Index = 4 } },
			{ ColumnType.Size, new FileViewSystemColumn(ColumnType.Size, Loc.Names.Size) { Width = 55, Index = 5 } },
			{ ColumnType.Type, new FileViewSystemColumn(ColumnType.Type, Loc.Names.Type) { Width = 200, Index = 6 } },
			{ ColumnType.Modified, new FileViewSystemColumn(ColumnType.Modified, Loc.Names.Revised) { Width = 100, Index = 7 } },
			{ ColumnType.ModifiedBy, new FileViewSystemColumn(ColumnType.ModifiedBy, Loc.Names.Revised_By_) { Width = 150, Index = 8 } },
			{ ColumnType.Created, new FileViewSystemColumn(ColumnType.Created, Loc.Names.Created, tr._(Loc.Group.FileView.ColGroupRevision)) { Width = 100, Index = 9 } },
			{ ColumnType.CreatedBy, new FileViewSystemColumn(ColumnType.CreatedBy, Loc.Names.Created_By_, tr._(Loc.Group.FileView.ColGroupRevision)) { Width = 150, Index = 10 } },
			{ ColumnType.Imported, new FileViewSystemColumn(ColumnType.Imported, Loc.Names.Imported, tr._(Loc.Group.FileView.ColGroupRevision)) { Width = 100, Index = 11 } },
			{ ColumnType.ImportedBy, new FileViewSystemColumn(ColumnType.ImportedBy, Loc.Names.Imported_By_, tr._(Loc.Group.FileView.ColGroupRevision)) { Width = 150, Index = 12 } },
			{ ColumnType.Archived, new FileViewSystemColumn(ColumnType.Archived, Loc.Names.Archived, tr._(Loc.Group.FileView.ColGroupRevision)) { Width = 100, Index = 13 } },
			{ ColumnType.ArchivedBy, new FileViewSystemColumn(ColumnType.ArchivedBy, Loc.Names.Archived_By_, tr._(Loc.Group.FileView.ColGroupRevision)) { Width = 150, Index = 14 } },
			{ ColumnType.ArchiveSpan, new FileViewSystemColumn(ColumnType.ArchiveSpan, Loc.Names.Archiving_Span_Days_, tr._(Loc.Group.FileView.ColGroupRevision)) { Width = 100, Index = 15 } },
			{ ColumnType.ArchiveRemaining, new FileViewSystemColumn(ColumnType.ArchiveRemaining, Loc.Names.Daysofarchiving_remaining, tr._(Loc.Group.FileView.ColGroupRevision)) { Width = 100, Index = 16 } },
			{ ColumnType.Expires, new FileViewSystemColumn(ColumnType.Expires, Loc.Names.Expires, tr._(Loc.Group.FileView.ColGroupRevision)) { Width = 100, Index = 17 } },
		};

		/// <summary>
		/// Stays null for any kind without a case in the constructor's switch. Of the kinds in
		/// SystemColumns that is only Tree, so the tree column gives the comparer no sort key.
		/// </summary>
		private FileViewComparer.SortBy? m_sortBy;

		/// <summary>
		/// Width for the tree column, whose template in SystemColumns sets no Width of its own.
		/// </summary>
		public const int TreeColumnWidth = 25;

		/// <summary>
		/// The values 0 to 17 match the Index values given in SystemColumns.
		/// </summary>
		public enum ColumnType
		{
			Tree,
			Name,
			Pdf,
			State,
			Version,
			Size,
			Type,
			Modified,
			ModifiedBy,
			Created,
			CreatedBy,
			Imported,
			ImportedBy,
			Archived,
			ArchivedBy,
			ArchiveSpan,
			ArchiveRemaining,
			Expires,
			/// <summary>The column of the files' subfiles (the PDF attachments): the PDF column.</summary>
			Subfiles = Pdf,
		}

		public ColumnType Type { get; }
		public string Group { get; }
		/// <summary>
		/// Stored through the base GetValue and SetValue. It is null on the shared templates until
		/// Clone assigns a view model, and OpenPdf does nothing while it is null.
		/// </summary>
		internal FileViewModel Parent
		{
			get { return GetValue<FileViewModel>(); }
			set { SetValue(value); }
		}

		/// <summary>
		/// The id goes to the base class, and a null group leaves the column ungrouped.
		/// </summary>
		public FileViewSystemColumn(ColumnType type, string id, string group = null) : base(id)
		{
			Type = type;

			switch (type)
			{
				case ColumnType.Name:
					m_sortBy = FileViewComparer.SortBy.Name;
					break;
				case ColumnType.State:
					m_sortBy = FileViewComparer.SortBy.State;
					break;
				case ColumnType.Version:
					m_sortBy = FileViewComparer.SortBy.Version;
					break;
				case ColumnType.Size:
					m_sortBy = FileViewComparer.SortBy.Size;
					break;
				case ColumnType.Type:
					m_sortBy = FileViewComparer.SortBy.Type;
					break;
				case ColumnType.Modified:
					m_sortBy = FileViewComparer.SortBy.Modified;
					break;
				case ColumnType.ModifiedBy:
					m_sortBy = FileViewComparer.SortBy.ModifiedBy;
					break;
				case ColumnType.Created:
					m_sortBy = FileViewComparer.SortBy.Created;
					break;
				case ColumnType.CreatedBy:
					m_sortBy = FileViewComparer.SortBy.CreatedBy;
					break;
				case ColumnType.Imported:
					m_sortBy = FileViewComparer.SortBy.Imported;
					break;
				case ColumnType.ImportedBy:
					m_sortBy = FileViewComparer.SortBy.ImportedBy;
					break;
				case ColumnType.Archived:
					m_sortBy = FileViewComparer.SortBy.Archived;
					break;
				case ColumnType.ArchivedBy:
					m_sortBy = FileViewComparer.SortBy.ArchivedBy;
					break;
				case ColumnType.ArchiveSpan:
					m_sortBy = FileViewComparer.SortBy.ArchiveSpan;
					break;
				case ColumnType.ArchiveRemaining:
					m_sortBy = FileViewComparer.SortBy.ArchiveRemaining;
					break;
				case ColumnType.Expires:
					m_sortBy = FileViewComparer.SortBy.Expires;
					break;
				case ColumnType.Pdf:
					m_sortBy = FileViewComparer.SortBy.PdfAttachment;
					break;
			}

			Group = group;
		}

		/// <summary>
		/// Parent is copied as well, so a copy keeps the source's view model until Clone overwrites
		/// it.
		/// </summary>
		public FileViewSystemColumn(FileViewSystemColumn src) : base(src)
		{
			Type = src.Type;
			Parent = src.Parent;
			m_sortBy = src.m_sortBy;
			Group = src.Group;
		}

		/// <summary>
		/// Each subclass overrides this to build its own type, so a clone keeps its runtime type
		/// and subclass state, such as the tree column's color and tooltip.
		/// </summary>
		public virtual FileViewSystemColumn CloneCore()
		{
			return new FileViewSystemColumn(this);
		}

		/// <summary>
		/// For example, SystemColumns[ColumnType.Pdf].Clone(vm) runs
		/// FileViewSystemPdfColumn.CloneCore. It returns a new PDF column with its own
		/// OpenPdfCommand, and that column's Parent is vm.
		/// </summary>
		internal FileViewSystemColumn Clone(FileViewModel parent)
		{
			var ret = CloneCore();
			ret.Parent = parent;
			return ret;
		}

		internal override FileViewComparer.SortBy? SortBy => m_sortBy;
		/// <summary>
		/// A system column never sorts by a metadata field, so only SortBy decides its order.
		/// </summary>
		internal override MetaField SortMetaField => null;
	}

	public class FileViewSystemPdfColumn : FileViewSystemColumn
	{
		public FileViewSystemPdfColumn() : base(ColumnType.Pdf, Loc.Names.PDF)
		{
			OpenPdfCommand = new DelegateCommand<object>(OpenPdf);
		}

		public FileViewSystemPdfColumn(FileViewSystemPdfColumn src) : base(src)
		{
			// The command is built again instead of copied, so a clone's command calls the clone's
			// OpenPdf and therefore uses the clone's Parent.
			OpenPdfCommand = new DelegateCommand<object>(OpenPdf);
		}

		public ICommand<object> OpenPdfCommand { get; set; }

		void OpenPdf(object item)
		{
			// Items that are not FileAttachmentItemBase are ignored, as are calls made while no
			// parent view is attached.
			if (item is FileAttachmentItemBase fileItem && Parent != null)
			{
				// The open action takes a list, so the single item is wrapped in one.
				var list = new List<BaseItem>();
				list.Add(fileItem);
				FileSystemActions.ActionOpenFiles(Parent.Window, list, false);
			}
		}

		public override FileViewSystemColumn CloneCore()
		{
			return new FileViewSystemPdfColumn(this);
		}
	}

	public class FileViewSystemTreeColumn : FileViewSystemColumn
	{
		public System.Windows.Media.Color ColumnStateColor
		{
			get { return GetValue<System.Windows.Media.Color>(); }
			set { SetValue(value); }
		}

		public string Tooltip
		{
			get { return GetValue<string>(); }
			set { SetValue(value); }
		}

		/// <summary>
		/// The tree column has a null id and starts gray with no tooltip.
		/// </summary>
		public FileViewSystemTreeColumn() : base(ColumnType.Tree, null)
		{
			ColumnStateColor = System.Windows.Media.Colors.Gray;
		}

		public FileViewSystemTreeColumn(FileViewSystemTreeColumn src) : base(src)
		{
			// The color and tooltip are copied after the base constructor has copied type, parent,
			// sort key and group.
			ColumnStateColor = src.ColumnStateColor;
			Tooltip = src.Tooltip;
		}

		public override FileViewSystemColumn CloneCore()
		{
			return new FileViewSystemTreeColumn(this);
		}
	}
}
