using System.Xml;
using MelnoTec.Common;

/// <summary>
/// This class represents a section accessing an n-th node's element with a
/// specific name in another <see cref="XmlSection"/>.
/// </summary>
internal sealed class IndexedSection : LinkedXmlSection
{
	/// <summary>
	/// The wrapped <see cref="XmlSection"/>.
	/// </summary>
	private XmlSection _section;
	/// <summary>
	/// The parent node which contains the data of this section.
	/// </summary>
	private XmlNode _parentNode;
	/// <summary>
	/// The element's (tag) name.
	/// </summary>
	private string _name;
	/// <summary>
	/// The parent element's (tag) name.
	/// </summary>
	private string _parent;
	/// <summary>
	/// The nth number of <see cref="XmlNode">node</see> to wrap.
	/// </summary>
	private int _nth;

	/// <summary>
	/// Creates a new <see cref="IndexedSection"/>.
	/// </summary>
	/// <param name="configSection">
	/// The wrapped <see cref="XmlSection"/>.
	/// </param> 
	/// <param name="parentNode">
	/// The parent node which contains the data of this section.
	/// </param>
	/// <param name="parent">
	/// The parent element's (tag) name.
	/// </param>
	/// <param name="name">
	/// The element's (tag) name.
	/// </param>
	/// <param name="nth">
	/// The nth number of <see cref="XmlNode">node</see> to wrap.
	/// </param>
	public IndexedSection(XmlSection configSection, XmlNode parentNode, string parent, string name, int nth)
		: base(configSection) {
		this._section = configSection;
		this._parent = parent;
		this._name = name;
		this._parentNode = parentNode;
		this._nth = nth;
	}

	/// <summary>
	/// Returns the section this section is wrapping.
	/// </summary>
	/// <returns>
	/// The <see cref="XmlSection"/> this section is wrapping.
	/// </returns>
	internal override XmlSection CloneSection() {
		// Returns the wrapped instance itself, not a copy.
		return _section;
	}

	/// <summary>
	/// Performs a config update in the wrapped <see cref="XmlSection"/>.
	/// </summary>
	public override void PerformConfigUpdate() {
		this._section.PerformConfigUpdate();
	}

	/// <summary>
	/// Returns a child section of this section.
	/// </summary>
	/// <returns>
	/// The requested section.
	/// </returns>
	/// <param name="name">
	/// Name of the section to create a wrapper for.
	/// </param>
	public override IConfig GetSection(string name) {
		return new ChildSection(this, name);
	}

	/// <summary>
	/// Returns the element node containing the data for this section,
	/// creating it if requested.
	/// </summary>
	/// <returns>
	/// The node which contains the data for this section.
	/// </returns>
	internal override XmlNode LoadRootNode(bool p_create, out XmlDocument p_ownerDocument) {
		// The wrapped section's root is always created, whatever p_create says.
		XmlNode parentNode = this._section.LoadRootNode(true, out p_ownerDocument);
		XmlNode result;
		XmlNode tmpNode;
		// Locking the owner document serialises lookups and element creation on it.
		lock (p_ownerDocument) {
			// _nth is zero-based and XPath positions one-based: parent "a", name "b", nth 2 give
			// "/a/b[3]". The leading "/" searches from the document root.
			result = ResolveNode(parentNode
				.SelectSingleNode("/" + this._parent + "/" + this._name +
				"[" + (_nth + 1).ToString() + "]")
				, p_create, ref p_ownerDocument);
			// Without creation, a missing node is returned as null.
			if ((result != null) || (!p_create)) {
				return result;
			}
			// if content node does not yet exist
			if (this._parentNode != null) {
				p_ownerDocument = this._parentNode.OwnerDocument;
				return ResolveNode(this._parentNode, p_create, ref p_ownerDocument);
			} else {
				// An empty parent name puts the elements directly under the wrapped root.
				if (string.IsNullOrEmpty(this._parent)) {
					tmpNode = parentNode;
				} else {
					tmpNode = parentNode.SelectSingleNode("/" + this._parent);
				}
				// if the parent node does not exist create it.
				if (tmpNode == null) {
					// A missing parent element is created under the wrapped root.
					tmpNode = p_ownerDocument.CreateElement(this._parent);
					// Append to the xml document.
					parentNode.AppendChild(tmpNode);
				}
				// This lookup is relative to the parent element, unlike the absolute path above.
				result = tmpNode.SelectSingleNode(this._name + "[" +
					(_nth + 1).ToString() + "]");
				// mind adding enough element nodes until the required
				// element can be reached. This is the case i.e. when no
				// elements (enough elements) exists yet.
				while (result == null) {
					// Appends elements until position nth+1 exists; with none present and nth 2,
					// three are added.
					tmpNode.AppendChild(p_ownerDocument
						.CreateElement(this._name));
					result = tmpNode.SelectSingleNode(this._name + "[" +
						(_nth + 1).ToString() + "]");
				}
				return result;
			}
		}
	}

	/// <summary>
	/// Persists the wrapped <see cref="XmlSection"/>.
	/// </summary>
	internal override void Persist() {
		this._section.Persist();
	}
}
