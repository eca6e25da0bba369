using System.Collections.Generic;
using System.Xml;
using MelnoTec.Common;

/// <summary>
/// Represents a nested section (usually an element in a <see 
/// cref="XmlSection">section</see>), serving as a wrapper.
/// </summary>
internal sealed class ChildSection : LinkedXmlSection
{
	/// <summary>
	/// This section's wrappee instance of <see cref="XmlSection"/>.
	/// </summary>
	private XmlSection _section;
	/// <summary>
	/// This section's name.
	/// </summary>
	private string _name;
	/// <summary>
	/// The child sections already created, by name.
	/// </summary>
	private Dictionary<string, ChildSection> _nestedSections = new Dictionary<string, ChildSection>();

	/// <summary>
	/// Initializes an instance of <see cref="ChildSection"/>.
	/// </summary>
	/// <param name="configSection">
	/// The section to wrap with this section.
	/// </param>
	/// <param name="name">
	/// This section's name.
	/// </param>
	public ChildSection(XmlSection configSection, string name)
		: base(configSection) {
		this._section = configSection;
		this._name = name;
	}

	/// <summary>
	/// Performs a config update in this <see cref="XmlSection"/>'s
	/// wrappee.
	/// </summary>
	public override void PerformConfigUpdate() {
		this._section.PerformConfigUpdate();
	}

	/// <summary>
	/// Returns the child section with the given name. If it does not exist
	/// yet, it is created.
	/// </summary>
	/// <returns>
	/// The child <see cref="ChildSection"/>.
	/// </returns>
	/// <param name="name">
	/// The name of the child section.
	/// </param>
	public override IConfig GetSection(string name) {
		ChildSection nestedSection;
		if (_nestedSections.TryGetValue(name, out nestedSection)) {
			return nestedSection;
		}

		// register new section
		nestedSection = _nestedSections[name] = new ChildSection(this, name);
		return nestedSection;
	}

	/// <summary>
	/// Returns the <see cref="XmlNode">node</see> representing this 
	/// <see cref="ChildSection"/>.
	/// </summary>
	/// <param name="p_create">
	/// Specify true to create the node if it does not exist, false 
	/// otherwise.
	/// </param>
	/// <param name="p_ownerDocument">
	/// An instance of <see cref="XmlDocument"/> containing the node 
	/// returned. This parameter is passed uninitialized.
	/// </param>
	/// <returns>
	/// The <see cref="XmlNode">node</see> representing this 
	/// <see cref="ChildSection"/>.
	/// </returns>
	internal override XmlNode LoadRootNode(bool p_create, out XmlDocument p_ownerDocument) {
		XmlNode node = this._section.LoadRootNode(true, out p_ownerDocument);
		XmlNode result;
		lock (p_ownerDocument) {
			result = ResolveNode(node.SelectSingleNode("grp[@name=\"" + this._name + "\"]"), p_create, ref p_ownerDocument);
			if ((result != null) || (!p_create)) {
				return result;
			}
			XmlElement grp = p_ownerDocument.CreateElement("grp");
			grp.SetAttribute("name", this._name);
			node.AppendChild(grp);
			return grp;
		}
	}

	/// <summary>
	/// Persists this section and then the wrapped section.
	/// </summary>
	internal override void Persist() {
		base.Persist();
		this._section.Persist();
	}
}
