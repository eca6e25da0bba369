/*
 * Describes one version of a file for data-contract serialization, holding its subfile links,
 * creator, size, hash and field data. Clone gives the copy its own field-data and subfile-link
 * arrays. ExtensionData keeps its value in a private field.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace MelnoTec.DMS.PAC
{
  [DataContract(Namespace = "")]
	[Serializable()]
  public class PacVersionInfo : IExtensibleDataObject
	{
    [DataMember(Order = 0)]
		public PacSubfileLink[] SubfileLinks;
    [DataMember(Order = 1)]
		public string Version;
    [DataMember(Order = 2)]
		public DateTime Created;
    [DataMember(Order = 3)]
		public string CreatedBy;
    [DataMember(Order = 4)]
		public long Size;
    [DataMember(Order = 5)]
		public string Hash;
    [DataMember(Order = 6)]
		public PacFieldData[] FieldData;
    /// <summary>
    /// Order 7 is skipped, and the Order values set the sequence of the serialized elements.
    /// </summary>
    [DataMember(Order = 8)]
		public string BinaryVersion;
    [DataMember(Order = 9)]
		public bool HasFileFields;

		private PACExtensibility m_extensionData;

		public PacVersionInfo Clone()
		{
			// MemberwiseClone would leave both objects sharing the same arrays, so the next lines
			// replace them with cloned elements. Null arrays stay null.
			var p = (PacVersionInfo)MemberwiseClone();
			if (FieldData != null) p.FieldData = FieldData.Select(p => p.Clone()).ToArray();
			if (SubfileLinks != null) p.SubfileLinks = SubfileLinks.Select(p => p.Clone()).ToArray();
			return p;
		}

		public ExtensionDataObject ExtensionData
		{
			get { return (ExtensionDataObject)m_extensionData; }
			set { m_extensionData = (PACExtensibility)value; }
		}
	}
}
