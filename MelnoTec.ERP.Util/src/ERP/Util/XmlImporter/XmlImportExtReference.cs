/*
 * SubEntities action nesting further Entity elements, so entity trees can recurse to any depth.
 */
namespace MelnoTec.ERP.Util.XmlImporter {
	public class XmlImportExtReference : XmlImportAction {
		private XmlImportEntity[]	entities;

		public XmlImportExtReference() {}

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
