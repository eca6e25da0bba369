/*
 * Base for every import action, carrying the target field name read from the FieldName XML
 * attribute.
 */
namespace MelnoTec.ERP.Util.XmlImporter {
	public abstract class XmlImportAction {
		private string fieldName;
		protected XmlImportAction() {}

		[System.Xml.Serialization.XmlAttribute("FieldName")]
		public string FieldName {
			get {
				return  fieldName;
			}
			set {
				fieldName = value;
			}
		}
	}
}
