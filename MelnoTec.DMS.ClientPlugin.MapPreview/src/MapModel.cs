namespace MelnoTec.DMS.ClientPlugin.MapPreview
{
	using System.Collections.ObjectModel;
	using System.Windows;

	using MelnoTec.DMS.ClientPlugin.API;
	using MelnoTec.DMS.ClientPlugin.Base;

	using DevExpress.Xpf.Map;

	/// <summary>
	/// What the map preview shows (DataContext of <see cref="MapControl"/>): the center, the zoom level the
	/// map is zoomed to once loaded, the pins and whether the not-found notice is shown.
	/// </summary>
	public class MapModel : BindableClass, IPreviewModel
	{
		public MapModel(IPreviewInfo info)
		{
			this.Info = info;
			this.NotFoundVisibility = Visibility.Collapsed;
		}

		public IPreviewInfo Info { get; private set; }

		public double ZoomLevel
		{
			get { return GetProperty(() => ZoomLevel); }
			set { SetProperty(() => ZoomLevel, value); }
		}

		public GeoPoint CenterPoint
		{
			get { return GetProperty(() => CenterPoint); }
			set { SetProperty(() => CenterPoint, value); }
		}

		public ObservableCollection<GeoPoint> Pins { get; } = new ObservableCollection<GeoPoint>();

		public Visibility NotFoundVisibility
		{
			get { return GetProperty(() => NotFoundVisibility); }
			set { SetProperty(() => NotFoundVisibility, value); }
		}

		public void UpdatePreviewInfo(IPreviewInfo info)
		{
			this.Info = info;
		}
	}
}
