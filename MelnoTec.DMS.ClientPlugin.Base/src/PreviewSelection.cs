/*
 * Describes a marked area of a preview with name, comment, author and color, and gives it value
 * equality over all five values.
 */
using System;
using System.Drawing;
using System.Windows.Media;
using MelnoTec.DMS.ClientPlugin.API;

namespace MelnoTec.DMS.ClientPlugin.Base
{
    public class PreviewSelection : IPreviewSelection
    {
		#region Properties (public)

		public string Name { get; set; }

		public RectangleF Area { get; set; }
		
		public string Comment { get; set; }

		public string Author { get; set; }

		public System.Windows.Media.Color Color { get; set; }

		#endregion

		public override int GetHashCode()
		{
			// Null strings hash as 0. Equal selections produce equal hash codes because both
			// methods use the same five values.
			return 0 ^
				(Name?.GetHashCode() ?? 0) ^ 
				Area.GetHashCode() ^ 
				(Comment?.GetHashCode() ?? 0) ^ 
				(Author?.GetHashCode() ?? 0) ^
				Color.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (obj is IPreviewSelection other)
			{
				return 
					this.Name == other.Name && 
					this.Area.Equals(other.Area) && 
					this.Comment == other.Comment && 
					this.Author == other.Author && 
					this.Color.Equals(other.Color);
			}
			// Objects that are not an IPreviewSelection fall back to reference equality.
			return base.Equals(obj);
		}
	}
}
