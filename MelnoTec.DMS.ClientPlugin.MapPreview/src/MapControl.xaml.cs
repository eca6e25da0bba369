namespace MelnoTec.DMS.ClientPlugin.MapPreview
{
	/// <summary>
	/// The map preview: <see cref="Map"/> shows the <see cref="MapModel"/> it gets as DataContext.
	/// </summary>
	public partial class MapControl
	{
		public MapControl()
		{
			InitializeComponent();
		}
	}
}
