/*
 * Value action whose literal is the element's text content, stored unchanged as Value.
 */
namespace MelnoTec.ERP.Util.XmlImporter {
	public class XmlImportValue: XmlImportAction {
		private string value;

		public XmlImportValue() {}

		[System.Xml.Serialization.XmlText]
		public string Value {
			get {
				return	this.value;
			}
			set {
				this.value=value;
			}
		}
	}
}
