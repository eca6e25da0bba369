/*
 * Assign action: the element's text content becomes Expression, and an Overwrite attribute is kept
 * alongside it.
 */
namespace MelnoTec.ERP.Util.XmlImporter {
	public class XmlImportAssign : XmlImportAction {
		private string expression;
		/// <summary>
		/// Starts as true, so when the Overwrite attribute is left out of the XML, the value stays
		/// true.
		/// </summary>
		private bool	overwrite = true;
		public XmlImportAssign() {}

		[System.Xml.Serialization.XmlAttribute("Overwrite")]
		public bool	Overwrite {
			get {
				return	overwrite;
			}
			set {
				overwrite = value;
			}
		}

		[System.Xml.Serialization.XmlText]
		public string	Expression {
			get {
				return	expression;
			}
			set {
				expression = value;
			}
		}
	}
}
