/*
 * Shows map previews for "applications" URIs whose last path segment is "coordinates/" or
 * "query/". PreloadPreview builds a MapModel, either from latitude and longitude written in the
 * query or from a Nominatim search run by GetCoordinatesForQuery. The model it returns is then
 * handed to CreatePreview as its param, which binds a MapControl to it and wraps that control in a
 * ControlPreview. A single static HttpClient is shared by every instance. The plug-in does no
 * highlighting and keeps no state.
 */
namespace MelnoTec.DMS.ClientPlugin.MapPreview
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.Composition;
	using System.Globalization;
	using System.Linq;
	using System.Net.Http;
	using System.Threading.Tasks;
	using System.Windows;
	using System.Windows.Media;

	using MelnoTec.DMS.ClientPlugin.API;
	using MelnoTec.DMS.ClientPlugin.Base;

	using DevExpress.Xpf.Map;

	using Newtonsoft.Json.Linq;

	[Export(typeof(IDMSPlugin))]
	[Export(typeof(IPreviewPlugin))]
	[DMSPluginMetadata(typeof(PreviewPlugin))]
	public class PreviewPlugin : IPreviewPlugin
	{
		public PreviewPlugin()
		{
		}

		// Nominatim answers only requests that name their application: the User-Agent is this
		// plug-in's assembly name and version.
		private static HttpClient httpClient = new HttpClient { BaseAddress = new Uri("https://nominatim.openstreetmap.org"),
			DefaultRequestHeaders = { UserAgent = { new System.Net.Http.Headers.ProductInfoHeaderValue(typeof(PreviewPlugin).Assembly.GetName().Name, typeof(PreviewPlugin).Assembly.GetName().Version.ToString()) } } };

		public Task Preload()
		{
			return Task.CompletedTask;
		}

		public async Task<IPreviewModel> PreloadPreview(IPreviewInfo info)
		{
			var uri = info.Uri;

			// Unsupported URIs throw here, while malformed coordinate queries further down return
			// null instead.
			if (!this.SupportsPreview(uri))
			{
				throw new NotSupportedException();
			}

			var model = new MapModel(info);
			model.ZoomLevel = 14;

			// Uri.Segments keeps trailing slashes, so the last segment of a path ending in
			// "/coordinates/" is "coordinates/" and not "coordinates".
			if (uri.Segments.Last() == "coordinates/")
			{
				// A query of "?52.5&13.4" becomes ["52.5", "13.4"]; the first value is the
				// latitude and the second the longitude.
				var coordPart = uri.Query.TrimStart('?').Split('&');

				if (coordPart.Length != 2)
				{
					return null;
				}

				double lat, lon;
				// The URI writes the values with a decimal point, whatever the user's culture.
				if (!double.TryParse(coordPart[0], NumberStyles.Float, CultureInfo.InvariantCulture, out lat) || !double.TryParse(coordPart[1], NumberStyles.Float, CultureInfo.InvariantCulture, out lon))
				{
					return null;
				}

				model.CenterPoint = new DevExpress.Xpf.Map.GeoPoint(lat, lon);
				model.Pins.Add(model.CenterPoint);
			}
			else if (uri.Segments.Last() == "query/")
			{
				var query = uri.Query.TrimStart('?');

				model.CenterPoint = await GetCoordinatesForQuery(query);

				// When the search finds nothing, the map shows a fixed fallback point at the wider
				// zoom level 6 with the not-found notice and no pin.
				if (model.CenterPoint == null)
				{
					model.ZoomLevel = 6;
					model.CenterPoint = new DevExpress.Xpf.Map.GeoPoint(51.163375, 10.447683);
					model.NotFoundVisibility = System.Windows.Visibility.Visible;
				}
				else
				{
					model.Pins.Add(model.CenterPoint);
				}
			}

			return model;
		}

		public IPreview CreatePreview(UIElement currentCtrl, object param)
		{
			var model = param as MapModel;

			if (model == null)
			{
				throw new ArgumentException("Param musst map model");
			}

			// A reused MapControl only gets the new DataContext; the zoom follows it through the
			// binding of ZoomLevel.
			var mapCtrl = currentCtrl as MapControl;

			if (mapCtrl == null)
			{
				mapCtrl = new MapControl();
				mapCtrl.DataContext = model;
				// Springs stay off until the map has loaded, so the first placement happens
				// without the spring animation.
				mapCtrl.Map.UseSprings = false;

				mapCtrl.Map.Loaded += (sender, e) =>
				{
					mapCtrl.Map.UseSprings = true;
				};
			}
			else
			{
				mapCtrl.DataContext = model;
			}
			// Each call makes a new ControlPreview, even when the MapControl is reused.
			ControlPreview res = new ControlPreview();
			res.SetControl(mapCtrl);
			return res;
		}

		public bool SupportsPreview(Uri uri)
		{
			// Uri reports its scheme in lower case, so this ordinal comparison also accepts
			// differently cased schemes.
			if (uri.Scheme != "applications")
			{
				return false;
			}

			if (uri.Segments.Last() == "coordinates/")
			{
				return true;
			}

			if (uri.Segments.Last() == "query/")
			{
				return true;
			}

			return false;
		}

		public bool SupportsHighlighting(Uri uri)
		{
			return false;
		}

		public string SaveState()
		{
			return null;
		}

		public void RestoreState(string state)
		{
		}

		public static async Task<GeoPoint> GetCoordinatesForQuery(string query)
		{
			// Nominatim answers with a JSON array of matches, and only the first match is used.
			var response = await httpClient.GetAsync($"/search?q={query}&format=json");

			// A failed request, an empty body, an empty array or an unparsable item all give null,
			// which sends the caller to its fallback view.
			if (response.IsSuccessStatusCode)
			{
				var content = await response.Content.ReadAsStringAsync();

				if (string.IsNullOrEmpty(content))
				{
					return null;
				}

				try
				{
					var jArray = JArray.Parse(content);
					var jItem = jArray?.FirstOrDefault();
					if (jItem == null)
					{
						return null;
					}

					return new DevExpress.Xpf.Map.GeoPoint(jItem["lat"].Value<double>(), jItem["lon"].Value<double>());
				}
				catch (Exception ex)
				{
					// Missing "lat" or "lon" keys and values that cannot convert end up here; the
					// error is logged and swallowed.
					Common.Logging.WriteException(ex);
				}
			}

			return null;
		}

		/// <summary>
		/// Only carries the control: it is never read-only, and highlighting and disposal do
		/// nothing.
		/// </summary>
		private sealed class ControlPreview : IPreview, IDisposable
		{
			UIElement ctrl;

			EventHandler changed;

			public UIElement Control => this.ctrl;

			public void SetControl(UIElement ctrl)
			{
				this.ctrl = ctrl;
			}

			public bool IsReadOnly()
			{
				return false;
			}

			public void Highlight(int indx, System.Drawing.RectangleF rect, string msg, string width, Color color)
			{
			}

			public void Dispose()
			{
			}

			/// <summary>
			/// Lock-free add: if another thread replaces the field between the read and the swap,
			/// the loop retries with the newer list.
			/// </summary>
			public void AddChanged(EventHandler value)
			{
				EventHandler current = this.changed;
				EventHandler expected;
				do
				{
					expected = current;
					EventHandler combined = (EventHandler)Delegate.Combine(expected, value);
					current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.changed, combined, expected);
				}
				while (current != expected);
			}

			public void RemoveChanged(EventHandler value)
			{
				EventHandler current = this.changed;
				EventHandler expected;
				do
				{
					expected = current;
					// Delegate.Remove drops the last matching handler, leaves the list unchanged
					// if the handler is absent, and yields null once the list is empty.
					EventHandler remaining = (EventHandler)Delegate.Remove(expected, value);
					current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.changed, remaining, expected);
				}
				while (current != expected);
			}
		}
	}
}
