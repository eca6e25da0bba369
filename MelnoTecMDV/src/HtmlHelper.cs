using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Media.Imaging;
using TheArtOfDev.HtmlRenderer.Core.Entities;
using TheArtOfDev.HtmlRenderer.WPF;
using System.Drawing;

namespace TorroNix
{
	internal static class HtmlHelper
	{
		/// <summary>
		/// Assemblies searched by ResolveType, in list order. The static constructor seeds it with
		/// the executing assembly, and callers can add more through References.
		/// </summary>
		private static List<Assembly> sm_references;

		public static List<Assembly> References => sm_references;

		static HtmlHelper()
		{
			sm_references = new List<Assembly>();
			References.Add(Assembly.GetExecutingAssembly());
		}

		/// <summary>
		/// Splits a dotted name at its last dot into a type name and a member name, and strips "()"
		/// and "{}" from the member. For example, "TorroNix.HtmlBridge.StyleSheet" gives the type
		/// "TorroNix.HtmlBridge" and the member "StyleSheet". A name without a dot gives null.
		/// </summary>
		private static Type ResolveType(string name, out string member)
		{
			int lastDot = name.LastIndexOf('.');
			if (lastDot < 0)
			{
				member = null;
				return null;
			}
			string typeName = name.Substring(0, lastDot);
			member = name.Substring(lastDot + 1);
			member = member.Replace("()", string.Empty).Replace("{}", string.Empty);
			foreach (Assembly reference in References)
			{
				// The type name is matched without regard to case, and the first assembly that has
				// the type wins.
				Type type = reference.GetType(typeName, throwOnError: false, ignoreCase: true);
				if (type != null)
				{
					return type;
				}
			}
			return null;
		}

		/// <summary>
		/// Turns a renderer source string into an object by reflection. "static:" calls a static
		/// method and "member:" reads a static property. Both prefixes are 7 characters long, which
		/// is why Substring(7) cuts them off. Any other source gives null.
		/// </summary>
		private static object ResolveUrl(string src)
		{
			if (src.StartsWith("static:", StringComparison.CurrentCultureIgnoreCase))
			{
				string member = string.Empty;
				string param = string.Empty;
				// "{}" marks a call with one string argument, which is taken from the text after
				// the last '?'. For example, "static:X.Y.M{}?pdf" passes "pdf" to the method M.
				if (src.Contains("{}"))
				{
					param = src.Substring(src.LastIndexOf('?') + 1);
					src = src.Substring(0, src.LastIndexOf('?'));
				}
				Type type = ResolveType(src.Substring(7), out member);
				if (type == null)
				{
					return null;
				}
				MethodInfo method = type.GetMethod(member);
				if (!method.IsStatic)
				{
					return null;
				}
				// The argument count must match: with no argument the method must take no
				// parameters, and with an argument it must take exactly one string parameter. Any
				// mismatch gives null instead of an invoke error.
				if ((param.Length == 0 && method.GetParameters().Length != 0) || (param.Length > 0 && (method.GetParameters().Length != 1 || method.GetParameters()[0].ParameterType != typeof(string))))
				{
					return null;
				}
				if (param.Length > 0)
				{
					return method.Invoke(null, new object[1] { param });
				}
				return method.Invoke(null, null);
			}
			if (src.StartsWith("member:", StringComparison.CurrentCultureIgnoreCase))
			{
				string member = string.Empty;
				Type type = ResolveType(src.Substring(7), out member);
				if (type == null)
				{
					return null;
				}
				// The property is read with a null target, so only static properties resolve. For
				// example, "member:TorroNix.HtmlBridge.StyleSheet" yields the stylesheet string.
				return type.GetProperty(member).GetValue(null, null);
			}
			return null;
		}

		/// <summary>
		/// Renderer stylesheet hook. Only a string result replaces the stylesheet, and any other
		/// result leaves the event arguments untouched.
		/// </summary>
		public static void HtmlStylesheetLoad(object sender, HtmlStylesheetLoadEventArgs e)
		{
			object resolved = ResolveUrl(e.Src);
			if (resolved != null && resolved is string)
			{
				e.SetStyleSheet = resolved.ToString();
			}
		}

		/// <summary>
		/// Renderer image hook. Only a System.Drawing.Image result is converted and passed to the
		/// load callback.
		/// </summary>
		public static void HtmlImageLoad(object sender, RoutedEvenArgs<HtmlImageLoadEventArgs> args)
        {
            Image img = ResolveUrl(args.Data.Src) as Image;
            if (args.Data is HtmlImageLoadEventArgs htmlImageLoadEventArgs && img != null)
            {
                htmlImageLoadEventArgs.Callback(ConvertImage(img));
            }
        }
        /// <summary>
        /// Encodes the image as PNG into memory, then decodes that into a WPF BitmapImage.
        /// </summary>
        public static BitmapImage ConvertImage(Image source)
		{
			using (MemoryStream memoryStream = new MemoryStream())
			{
				source.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Png);
				BitmapImage bitmapImage = new BitmapImage();
				bitmapImage.BeginInit();
				// The bytes are copied into a second stream because the first one is disposed when
				// the using block ends. The copy is not disposed here, so it stays readable for
				// the bitmap.
				bitmapImage.StreamSource = new MemoryStream(memoryStream.ToArray());
				bitmapImage.EndInit();
				return bitmapImage;
			}
		}
	}
}
