using System.IO;
using System.Xml;
using MelnoTec.Common;

/// <summary>Abstract XML section for linking to other config files. </summary>
internal abstract class LinkedXmlSection : XmlSection
{
    /// <summary>This section's parent.</summary>
    private XmlSection parent;

    /// <summary>Xml config loaded from a link (file attribute).</summary>
    private XmlConfig xmlConfig = null;

    /// <summary>
    /// Initializes a new instance of the LinkedXmlSection class.
    /// </summary>
    /// <param name="parent">Parent section.</param>
    public LinkedXmlSection(XmlSection parent)
    {
        this.parent = parent;
    }

    /// <summary>
    /// Gets linked xml config or immidiate parent if there is no link.
    /// </summary>
    internal override XmlSection CloneSection()
    {
        return xmlConfig == null ? this.parent : xmlConfig;
    }

    /// <summary>
    /// Replaces this section with a section denoted by attributes.
    /// </summary>
    /// <param name="node">Section with attributes called "file" and "xpath".</param>
    /// <param name="forceLinkDoc">If node has "file" attribute and forceLinkDoc is true then the new default document is the linked document.</param>
    /// <param name="doc">Default document.</param>
    /// <returns>The linked section or node if there is no linked section.</returns>
    protected XmlNode ResolveNode(XmlNode node, bool forceLinkDoc, ref XmlDocument doc)
    {
        // The caller's document is saved so it can be restored when the link resolves to nothing.
        XmlDocument callerDoc = doc;
        if (node != null)
        {
            string file = node.Attributes["file"]?.Value;
            string xpath = node.Attributes["xpath"]?.Value;
            // A node with neither "file" nor "xpath" is not a link and is returned unchanged.
            if (string.IsNullOrWhiteSpace(file) && string.IsNullOrWhiteSpace(xpath))
                return node;

            XmlConfig root = GetRoot();
            XmlNode linkedNode = node;
            if (!string.IsNullOrWhiteSpace(file))
            {
                // Relative file paths are resolved against the directory of the root config's
                // file.
                if (!Path.IsPathRooted(file))
                    file = Path.GetFullPath(UtilityFunctions.PathFileCombine(Path.GetDirectoryName(root.GetFilePath()), file));
                // Configs are cached under the lower-cased full path, so two links to the same
                // file share one XmlConfig.
                if (root.GetRegistry().GetConfigs().ContainsKey(file.ToLower()))
                    root = root.GetRegistry().GetConfigs()[file.ToLower()];
                else
                    root = new XmlConfig(file, root.GetUpdateSeconds(), root.GetRegistry());
                linkedNode = root.LoadRootNode(forceLinkDoc, out doc);
                // Once a file is linked, CloneSection returns the linked config instead of the
                // parent.
                this.xmlConfig = root;
            }

            if (!string.IsNullOrWhiteSpace(xpath))
            {
                // A bare "a" becomes "//a"; paths already starting with "/" or "//" are left as
                // they are.
                if (!xpath.StartsWith("/"))
                    xpath = "//" + xpath;

                // With no "file" attribute, the xpath is evaluated against this node rather than
                // against a loaded document.
                linkedNode = linkedNode.SelectSingleNode(xpath);
            }
            if (linkedNode == null)
            {
                // An unresolved xpath restores the caller's document, although xmlConfig may
                // already point to the loaded file.
                doc = callerDoc;
                return node;
            }
            else
                return linkedNode;
        }
        return node;
    }

    /// <summary>
    /// Gets the antecedent XmlConfig (see XmlSection.CloneSection)
    /// </summary>
    /// <returns>The antecedent XmlConfig</returns>
    private XmlConfig GetRoot()
    {
        // The walk follows CloneSection until it is null; the top section is expected to be an
        // XmlConfig, otherwise root is null.
        XmlSection root = CloneSection();
        while (root.CloneSection() != null)
            root = root.CloneSection();

        return root as XmlConfig;
    }

    /// <summary>
    /// Persists the linked XmlConfig, if any.
    /// </summary>
    internal override void Persist()
    {
        if (xmlConfig != null)
            xmlConfig.Persist();
    }
}
