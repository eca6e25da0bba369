/*
 * Entity element holding an ordered list of import actions that can mix several kinds.
 */
using System;

namespace MelnoTec.ERP.Util.XmlImporter {
	[System.Xml.Serialization.XmlType("Entity")]
	public class XmlImportEntity {
		private XmlImportAction[]	actions;
		public XmlImportEntity() {}

		/// <summary>
		/// These four mappings let one array take Value, Assign, Reference and SubEntities children
		/// in any mix. The element name picks the concrete class, and document order is kept.
		/// </summary>
		[System.Xml.Serialization.XmlElement("Value", Type=typeof(XmlImportValue))]
		[System.Xml.Serialization.XmlElement("Assign", Type=typeof(XmlImportAssign))]
		[System.Xml.Serialization.XmlElement("Reference", Type=typeof(XmlImportReference))]
		[System.Xml.Serialization.XmlElement("SubEntities", Type=typeof(XmlImportExtReference))]
		public XmlImportAction[] Actions {
			get {
				return	actions;
			}
			set {
				actions = value;
			}
		}
	}
}
