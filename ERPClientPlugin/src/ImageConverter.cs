/*
 * Two Json.NET converters for images used in conditional formatting. ImageConverter writes a
 * BitmapSource, or a DrawingImage first rendered to a bitmap, as PNG bytes. It reads the result
 * back either from a file URI or from base64 text. ImageNameConverter instead stores an icon as
 * its name in the DevExpress icon set and rebuilds it through IconSetExtension.
 */
using MelnoTec.Common;
using DevExpress.Xpf.Core;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	public class ImageConverter : JsonConverter
	{
		public ImageConverter() : base() { }

		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(System.Windows.Media.Imaging.BitmapSource) || objectType == typeof(System.Windows.Media.DrawingImage);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
				return null;
			string data = reader.Value?.ToString();
			if (data.StartsWith("file://"))
			{
				try
				{
					return new BitmapImage(new Uri(data));
				}
				catch { }
				return null;
			}
			else
			{
				// Any other string is read as base64, which is the form Json.NET uses when
				// WriteJson writes a byte array.
				var bytes = Convert.FromBase64String(reader.Value?.ToString());

				BitmapImage bmp = new BitmapImage();
				// Setting StreamSource between BeginInit and EndInit decodes the PNG from the
				// in-memory bytes.
				bmp.BeginInit();
				bmp.StreamSource = new MemoryStream(bytes);
				bmp.EndInit();

				return bmp;
			}
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			// convert DrawingImage into bitmap
			BitmapSource bmp = null;
			if (value is BitmapSource)
			{
				bmp = (BitmapSource)value;
			}
			else if (value is DrawingImage)
			{
				DrawingImage di = (DrawingImage)value;
				try
				{
					DrawingVisual drawingVisual = new DrawingVisual();

					using (DrawingContext context = drawingVisual.RenderOpen())
					{
						context.DrawDrawing(di.Drawing);
						context.Close();
					}

					// The bitmap size comes from the drawing's right and bottom bounds, truncated
					// to whole pixels at 96 DPI. For example, bounds ending at 31.7 by 16.2 give a
					// 31 by 16 bitmap that spans from the origin to the drawing's far edges.
					RenderTargetBitmap rtb = new RenderTargetBitmap((int)drawingVisual.Drawing.Bounds.Right, (int)drawingVisual.Drawing.Bounds.Bottom, 96d, 96d, PixelFormats.Pbgra32);
					rtb.Render(drawingVisual);

					bmp = rtb;
				}
				catch (Exception ex)
				{
					// If rendering fails, the error is logged, bmp stays null and a JSON null is
					// written.
					Logging.WriteException(ex);
				}
			}

			if (bmp != null)
			{
				PngBitmapEncoder encoder = new PngBitmapEncoder();
				BitmapFrame frame = BitmapFrame.Create(bmp);
				encoder.Frames.Add(frame);

				using (MemoryStream ms = new MemoryStream())
				{
					encoder.Save(ms);

					// Json.NET writes a byte array as a base64 string.
					writer.WriteValue(ms.ToArray());
				}
			}
			else
			{
				writer.WriteNull();
			}
		}
	}

	public class ImageNameConverter : JsonConverter
	{
		public ImageNameConverter() : base() { }

		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(string);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
				return null;

			string name = reader.Value?.ToString();
			if (!string.IsNullOrEmpty(name))
			{
				// The name is turned back into an image by IconSetExtension; an empty name gives
				// null.
				return new IconSetExtension() { Name = name }.ProvideValue(null);
			}

			return null;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			// A value that is not a DependencyObject reaches GetIconName as null.
			string iconName = IconSetExtension.GetIconName(value as DependencyObject);
			writer.WriteValue(iconName);
		}
	}
}
