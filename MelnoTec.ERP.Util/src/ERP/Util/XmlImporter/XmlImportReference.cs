/*
 * Reference action: the element's text content is Value, paired with a KeyField attribute and an
 * AllowNullValue flag.
 */
namespace MelnoTec.ERP.Util.XmlImporter {
	public class XmlImportReference : XmlImportAction {
		private string	keyField;
		private string	value;
		/// <summary>
		/// Starts as false, so AllowNullValue stays false unless the attribute appears in the XML.
		/// </summary>
		private bool	allowNullValue;
		public XmlImportReference() {}

		[System.Xml.Serialization.XmlAttribute("KeyField")]
		public string KeyField {
			get {
				return	keyField;
			}
			set {
				keyField = value;
			}
		}

		[System.Xml.Serialization.XmlText]
		public string Value {
			get {
				return this.value;
			}
			set {
				this.value = value;
			}
		}

		[System.Xml.Serialization.XmlAttribute("AllowNullValue")]
		public bool AllowNullValue {
			get {
				return	allowNullValue;
			}
			set {
				allowNullValue = value;
			}
		}
	}
}
