using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using TorroNix.Collections;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;

namespace TorroNix.SystemItems
{
	/// <summary>
	/// A node of the client's item tree (connections, folders, files, versions, virtual folders,
	/// plug-in items): identity, display values, children per view and change notification.
	/// </summary>
	/// <remarks>
	/// The sort level holds the sort value in its low 16 bits and <see cref="ItemSortFlags"/> in the high bits.
	/// </remarks>
	internal abstract class BaseItem : INotifyPropertyChanged
	{
		/// <summary>
		/// Sort flags held in the high bits of <see cref="SortLevel"/>.
		/// </summary>
		[Flags]
		public enum ItemSortFlags : uint
		{
			None = 0,
			AlwaysTop = 0x10000,
			AlwaysBottom = 0x20000,
		}

		/// <summary>
		/// A small icon drawn over the item's icon while visible.
		/// </summary>
		public class IconOverlay : INotifyPropertyChanged
		{
			private string m_iconName;
			private bool m_isVisible = true;

			public event PropertyChangedEventHandler PropertyChanged;

			public string IconName
			{
				get => m_iconName;
				set { m_iconName = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IconName))); }
			}

			public bool IsVisible
			{
				get => m_isVisible;
				set { m_isVisible = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVisible))); }
			}
		}

		private const uint SortFlagMask = 0xFFFF0000;

		protected SystemConnection connection;
		private readonly string m_id;
		private BaseItem m_parent;
		private string m_type;
		private ImageSource m_image;
		private string m_iconName;
		private bool m_loadFailed;
		private uint m_numChildren;
		private uint m_numContainers;

		protected BaseItem(SystemConnection conn, string id)
		{
			connection = conn;
			m_id = id;
		}

		/// <summary>
		/// The shared empty child list (disposing it does nothing).
		/// </summary>
		public static IBaseItemCollection EmptyList { get; } = new BaseItemCollection();

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raised when the item's children changed as a whole (views load them again).
		/// </summary>
		public event EventHandler StructureChanged;

		/// <summary>
		/// The UI dispatcher items post their late updates (icons, fetched data) to.
		/// </summary>
		public static Dispatcher Dispatcher => Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;

		public SystemConnection Connection => connection;

		public string Id => m_id;

		public virtual BaseItem Parent
		{
			get => m_parent;
			set { m_parent = value; OnPropertyChanged(); }
		}

		/// <summary>
		/// Kind of the item as shown to the user (file type, "Ordner", ...).
		/// </summary>
		public string Type
		{
			get => m_type;
			set { m_type = value; OnPropertyChanged(); }
		}

		public abstract string Name { get; }

		/// <summary>
		/// Renames the item; items that can't be renamed ignore it.
		/// </summary>
		public virtual void SetName(IParentWindow pwin, string value)
		{
		}

		public virtual bool CanRename => false;

		public virtual string DisplayName => Name;

		public virtual ImageSource Image
		{
			get => m_image;
			set { m_image = value; OnPropertyChanged(); }
		}

		public string IconName
		{
			get => m_iconName;
			set { m_iconName = value; OnPropertiesChanged(new[] { nameof(IconName), nameof(DisplayIconName) }); }
		}

		/// <summary>
		/// Icon name shown for the item: the set icon name, else the item kind's base icon.
		/// </summary>
		/// <summary>The item was cut to the clipboard (shown pale until pasted).</summary>
		public bool IsCopyAndPasteCut
		{
			get => m_isCut;
			set { m_isCut = value; OnPropertyChanged(); }
		}

		private bool m_isCut;

		public virtual string DisplayIconName => string.IsNullOrEmpty(IconName) ? GetBaseIcon() : IconName;

		protected virtual string GetBaseIcon() => null;

		public ObservableCollection<IconOverlay> IconOverlays { get; } = new ObservableCollection<IconOverlay>();

		public virtual DateTime? Date => Timestamp;

		/// <summary>When the item was made (versions: their creation; group items: when listed).</summary>
		public DateTime? Timestamp { get; protected set; }

		public virtual string DateString => Date?.ToString() ?? string.Empty;

		public virtual bool LoadFailed
		{
			get => m_loadFailed;
			set { m_loadFailed = value; OnPropertyChanged(); }
		}

		public virtual uint NumChildren
		{
			get => m_numChildren;
			set { m_numChildren = value; OnPropertyChanged(); }
		}

		public virtual uint NumContainers
		{
			get => m_numContainers;
			set { m_numContainers = value; OnPropertyChanged(); }
		}

		public virtual string StateString => string.Empty;
		public virtual string UserString => string.Empty;
		public virtual string VersionString => string.Empty;
		public virtual string LabelString => string.Empty;
		public virtual string HtmlDescription => null;
		public virtual string LinkIdentifier => null;
		public virtual string FilenameExtension => string.Empty;
		public virtual string FilenamePostfix => string.Empty;

		/// <summary>
		/// Reads the item's data again.
		/// </summary>
		public virtual void Update()
		{
		}

		/// <summary>
		/// Called when an element of the item's path (the item with this id) changed.
		/// </summary>
		public virtual void CheckPathElementChange(string id)
		{
		}

		public virtual Task<IBaseItemCollection> GetChildItems(ViewMode mode)
		{
			return Task.FromResult(EmptyList);
		}

		public virtual bool HasChildren(ViewMode mode) => false;

		public virtual bool VisibleChild(ViewMode mode, BaseItem item) => true;

		protected virtual uint SortLevel => 0;

		public uint SortValue => SortLevel & ~SortFlagMask;

		public ItemSortFlags SortFlags => (ItemSortFlags)(SortLevel & SortFlagMask);

		public virtual PreviewType PreviewType => PreviewType.Details;

		public virtual string GetPreviewTabHeader(PreviewType tabType) => null;

		public virtual FileAttachmentItemBase PdfAttachment => null;

		public virtual IEnumerable<FileAttachmentItemBase> AdditionalAttachments => Enumerable.Empty<FileAttachmentItemBase>();

		public virtual bool ShowViewControl => false;

		public virtual IViewControlWrapper ViewControl => null;

		public virtual Task<IEnumerable<IExtAction>> GetExternalActions()
		{
			return Task.FromResult(Enumerable.Empty<IExtAction>());
		}

		public void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public void OnPropertiesChanged(params string[] propertyNames)
		{
			foreach (var name in propertyNames)
				OnPropertyChanged(name);
		}

		public void OnStructureChanged()
		{
			StructureChanged.Raise(this, EventArgs.Empty);
		}

		public override string ToString() => Name;
	}
}
