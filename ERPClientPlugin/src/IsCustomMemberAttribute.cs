/*
 * Marker attribute with no members; it carries meaning only by being present.
 */
using System;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	internal class IsCustomMemberAttribute : Attribute
	{
		public IsCustomMemberAttribute() { }
	}
}
