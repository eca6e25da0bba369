using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using Color = System.Windows.Media.Color;

namespace TorroNix.Config
{
	internal class MeanColorCalculator
	{
		public const int MaxPixels = 262144; // = 512x512
		public const int NumGroups = 8;
		public const double MinGroupSize = 0.05;

		public MeanColorCalculator()
		{ }

		private class MyColor
		{
			public int R;
			public int G;
			public int B;
		}

		private static MyColor[] GetPixelsFromImage(Bitmap image)
		{
			var bitmap = image;
			if (image.Width * image.Height > MaxPixels)
			{
				// Scale down image
				var factor = (int)Math.Ceiling(Math.Sqrt((double)(image.Width * image.Height) / MaxPixels));
				bitmap = new Bitmap(image, image.Width / factor, image.Height / factor);
			}

			var pf = bitmap.PixelFormat;
			if (bitmap.PixelFormat != PixelFormat.Format32bppArgb
				  && bitmap.PixelFormat != PixelFormat.Format32bppPArgb
				  && bitmap.PixelFormat != PixelFormat.Format32bppRgb)
			{
				// Other formats are converted by LockBits into 32bpp ARGB, so every pixel is 4
				// bytes in B,G,R,A order.
				pf = PixelFormat.Format32bppArgb; // default to this if pixel format is not one of the supported 32bpp formats
			}

			var hasTransparency = pf == PixelFormat.Format32bppArgb || pf == PixelFormat.Format32bppPArgb;

			// Convert to one of the supported PixelFormats and copy the bytes
			// If we use GetPixel, it is much, much slower
			var rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
			var bData = bitmap.LockBits(rect, ImageLockMode.ReadOnly, pf);
			// Walks the buffer in 4-byte steps including stride, which is fine because 32bpp rows
			// have no padding.
			var len = Math.Abs(bData.Stride) * bData.Height;
			var bvOrg = new byte[len];
			Marshal.Copy(bData.Scan0, bvOrg, 0, len);
			bitmap.UnlockBits(bData);

			var colors = new List<MyColor>(bitmap.Width * bitmap.Height);
			// Retrieve the RGB color from the byte array
			if (hasTransparency)
			{
				for (int i = 0; i < len; i += 4)
				{
					// Pixels with alpha below 64 are skipped, so mostly transparent areas do not
					// affect the colours.
					if (bvOrg[i + 3] >= 64)
					{
						colors.Add(new MyColor() { R = bvOrg[i + 2], G = bvOrg[i + 1], B = bvOrg[i] });
					}
				}
			}
			else
			{
				for (int i = 0; i < len; i += 4)
				{
					colors.Add(new MyColor() { R = bvOrg[i + 2], G = bvOrg[i + 1], B = bvOrg[i] });
				}
			}

			if (image != bitmap)
			{
				// Only the scaled copy is disposed; the caller's image stays open.
				bitmap.Dispose();
			}

			return colors.ToArray();
		}

		public static Color[] CalculateMainColors(Bitmap image)
		{
			//Normally the image dimensions should be 512x512 pixels
			var pixels = GetPixelsFromImage(image);
			var n = pixels.Length;

			var means = new MyMean[NumGroups];
			for(var i = 0; i < NumGroups; i++)
            {
				means[i] = new MyMean();
				means[i].Pixels = new MyColor[pixels.Length];
			}
			// Seeding: the first pixel is the first centre, and each further centre is the pixel
			// furthest (Manhattan RGB distance) from all existing centres. An image with no pixels
			// keeps black centres for all groups.
			means[0].Center = pixels.FirstOrDefault() ?? new MyColor();
			for (var i = 1; i < NumGroups && n > 0; ++i)
			{
				// find the pixel with the largest distance to all existing means
				var imax = 0;
				var dmax = 0;
				// The scan starts at 1, so pixel 0 is never picked again.
				for (var j = 1; j < n; ++j)
				{
					var pc = pixels[j];
					// for all the means
					var d_tmp = int.MaxValue;
					for (var k = 0; k < i; ++k)
					{
						var mc = means[k].Center;
						var r = Math.Abs(mc.R - pc.R);
						var g = Math.Abs(mc.G - pc.G);
						var b = Math.Abs(mc.B - pc.B);
						var d = r + g + b;
						if (d < d_tmp)
						{
							d_tmp = d;
						}
					}

					if (d_tmp > dmax)
					{
						dmax = d_tmp;
						imax = j;
					}
				}

				means[i].Center.R = pixels[imax].R;
				means[i].Center.G = pixels[imax].G;
				means[i].Center.B = pixels[imax].B;
			}

			var k_means_iteration = 0;
			const int maxIterations = 20;
			while (k_means_iteration++ < maxIterations && AssignToNearestMean(means, pixels));

			var result = new List<MyMean>();
			// Preference passes: in pass i, groups bigger than 5% of the pixels whose brightness
			// is within i*0.05 of 0.5 are taken, most saturated first. Pass 0 accepts nothing;
			// pass 5 allows up to 0.25 off mid-brightness.
			for (var i = 0; i < 6; i++)
			{
				var candidates = means.Where(a => !result.Contains(a))
					.OrderByDescending(a => a.Color.GetSaturation())
					.Where(a => a.Counter > n * MinGroupSize
						&& Math.Abs(a.Color.GetBrightness() - 0.5) < i * MinGroupSize)
					.ToArray();
				foreach (var candidate in candidates)
				{
					result.Add(candidate);
				}
			}

			// The remaining groups follow by size, so the result always holds all NumGroups
			// colours.
			var maxMean2 = means.Where(a => !result.Contains(a))
				   .OrderByDescending(a => a.Counter)
				   .ToArray();
			foreach (var c in maxMean2)
			{
				result.Add(c);
			}

			var colors = result.Select(a => Color.FromRgb((byte)a.Center.R, (byte)a.Center.G, (byte)a.Center.B));
			return colors.ToArray();
		}

		/// <summary>
		/// Assigns the pixels to the nearest mean and calculates for each mean the mean value of all assigned pixels, i.e. 
		/// calculates the new position of the mean. The method returns if any mean changed its position.
		/// </summary>
		/// <param name="means"></param>
		/// <param name="pixels"></param>
		/// <returns></returns>
		static bool AssignToNearestMean(MyMean[] means, MyColor[] pixels)
		{
			var num_pixels = pixels.Length;
			var num_means = means.Length;

			for (var i = 0; i < num_means; ++i)
				means[i].Counter = 0;

			for (var j = 0; j < num_pixels; ++j)
			{
				// Find the nearest mean to the pixel
				MyMean nearestMean = null;
				var nearestMeanDistance = int.MaxValue;
				MyColor pc = pixels[j];
				// test all means
				for (var i = 0; i < num_means; ++i)
				{
					var mean = means[i];
					var mc = mean.Center;
					var r = Math.Abs(mc.R - pc.R);
					var g = Math.Abs(mc.G - pc.G);
					var b = Math.Abs(mc.B - pc.B);
					var d = r + g + b;
					if (d < nearestMeanDistance)
					{
						// Ties go to the lower index, because only strictly smaller distances
						// replace the current one.
						nearestMeanDistance = d;
						nearestMean = mean;
					}
				}

				// Pixels has room for every pixel, so even if all pixels go to one mean this
				// cannot overflow.
				nearestMean.Pixels[nearestMean.Counter++] = pc;
			}

			// calculate change mean value and remember if mean changed
			var means_changed = false;
			foreach (var currentMean in means)
			{
				// An empty group keeps its old centre and does not count as moved.
				if (currentMean.Counter == 0)
					continue;

				long sum_r = 0, sum_g = 0, sum_b = 0;

				var numPixelsInMean = currentMean.Counter;
				for (var j = 0; j < numPixelsInMean; ++j)
				{
					var pc_tmp = currentMean.Pixels[j];
					sum_r += pc_tmp.R;
					sum_g += pc_tmp.G;
					sum_b += pc_tmp.B;
				}

				// Integer division truncates the mean, e.g. 10 and 13 give 11.
				sum_r /= numPixelsInMean;
				sum_g /= numPixelsInMean;
				sum_b /= numPixelsInMean;

				if (sum_r != currentMean.Center.R || sum_g != currentMean.Center.G || sum_b != currentMean.Center.B)
				{
					currentMean.Center.R = (int)sum_r;
					currentMean.Center.G = (int)sum_g;
					currentMean.Center.B = (int)sum_b;
					means_changed = true;
				}
			}

			return means_changed;
		}

		private class MyMean
		{ 
			public MyColor[] Pixels;
			public int Counter;
			public MyColor Center = new MyColor();
			public System.Drawing.Color Color => System.Drawing.Color.FromArgb(Center.R, Center.G, Center.B);
		}
	}
}
