/*
 * Holds the toolbar's left and right item groups as CompositeCollections; each read of ViewLeft or
 * ViewRight creates a new collection view over its group.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using MelnoTec.Common.WPF.Toolbar;

namespace TorroNix.FileView.Models
{
	internal class FSToolbarModel : DevExpress.Mvvm.ViewModelBase
	{
		public CompositeCollection ItemsLeft { get; } = new CompositeCollection();

		public CompositeCollection ItemsRight { get; } = new CompositeCollection();

		public FSToolbarModel()
		{
		}

		public ICollectionView ViewLeft => ((ICollectionViewFactory)ItemsLeft).CreateView();

		public ICollectionView ViewRight => ((ICollectionViewFactory)ItemsRight).CreateView();
	}
}
