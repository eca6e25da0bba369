/*
 * Orders any objects by their ToString text and puts nulls first. The constructor flag chooses
 * Win32.StrCmpLogicalW for natural order or plain string.CompareTo otherwise.
 */
using System.Collections;

namespace TorroNix.FieldManagement.Models
{
    public class ItemComparer : IComparer
	{
        private bool m_natural;
		public ItemComparer(bool natural)
		{
			m_natural = natural;
		}
		public int Compare(object x, object y)
		{
			if ((x == null) && (y == null))
				return 0;
			if (x == null)
				return -1;
			if (y == null)
				return 1;

			string sx = x.ToString();
			string sy = y.ToString();

			if (m_natural)
				return Win32.StrCmpLogicalW(sx, sy);
			else
				return sx.CompareTo(sy);
		}
	}
}
