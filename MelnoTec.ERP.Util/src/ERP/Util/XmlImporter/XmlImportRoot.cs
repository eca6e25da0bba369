/*
 * Root ERPImport element: a Culture attribute plus top-level Entity elements, which XmlSerializer
 * maps to XmlImportEntity objects.
 */
namespace MelnoTec.ERP.Util.XmlImporter {
	[System.Xml.Serialization.XmlRoot("ERPImport")]
	public class XmlImportRoot {
		private string				culture;
		private XmlImportEntity[]	entities;

		public XmlImportRoot() {}

		[System.Xml.Serialization.XmlAttribute("Culture")]
		public string Culture {
			get {
				return	culture;
			}
			set {
				culture = value;
			}
		}

		/// <summary>
		/// Entity children sit directly under the root with no wrapping element, because XmlElement
		/// on an array flattens it.
		/// </summary>
		[System.Xml.Serialization.XmlElement("Entity")]
		public XmlImportEntity[] Entities {
			get {
				return	entities;
			}
			set {
				entities = value;
			}
		}
	}
}
