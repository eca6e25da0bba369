/*
 * Wraps a DataContractSerializer ExtensionDataObject so it can travel through ISerializable-based
 * serialization. GetObjectData writes the extension data as XML, through the private proxy
 * contract, into one string entry named "ED". The serialization constructor reads that string back
 * through the same proxy to rebuild the ExtensionDataObject. The XML string is cached once written
 * or received, so later serializations reuse it. Implicit conversions let the struct stand in for
 * an ExtensionDataObject and back.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Xml;
using System.Runtime.Serialization;

namespace MelnoTec.DMS.PAC
{
    /// <summary>
    /// Being a struct, each copy shares the same ExtensionDataObject reference but keeps its own
    /// cached XML string.
    /// </summary>
    [Serializable]
    public struct PACExtensibility : ISerializable
    {
        /// <summary>
        /// Assigned only in constructors. It is null when no unknown data was captured or the "ED"
        /// entry was null or empty.
        /// </summary>
        private readonly ExtensionDataObject m_extensionData;
        /// <summary>
        /// XML form of m_extensionData. It is either taken from the "ED" entry on deserialization
        /// or built by the first GetObjectData call.
        /// </summary>
        private string m_serializedExtData;

        /// <summary>
        /// Leaves the cache null, so the first GetObjectData call serializes the wrapped object.
        /// </summary>
        public PACExtensibility(ExtensionDataObject extensionData)
        {
            m_extensionData = extensionData;
            m_serializedExtData = null;
        }

        /// <summary>
        /// Serialization constructor: reads "ED" as a string and passes it to the private
        /// constructor, which does all the decoding. GetObjectData always writes "ED", so the
        /// lookup finds it for data written by this type.
        /// </summary>
        public PACExtensibility(SerializationInfo info,
                                            StreamingContext context) :
                                            this((string)info.GetValue("ED", typeof(string)))
        {
        }

        /// <summary>
        /// Keeps the received string as the cache, so serializing this instance again writes the
        /// same XML without running the serializer.
        /// </summary>
        private PACExtensibility(string p)
        {
            m_serializedExtData = p;
            // Null or empty input yields null extension data without parsing. GetObjectData writes
            // null when it had no extension data.
            if (!string.IsNullOrEmpty(m_serializedExtData))
            {
                using (StringReader reader = new StringReader(m_serializedExtData))
                {
                    using (XmlReader xmlReader = XmlReader.Create(reader))
                    {
                        // The proxy implements IExtensibleDataObject, so elements that match none
                        // of its D01–D50 members are captured in its ExtensionData.
                        ExtensionDataObjectProxy proxy =
                            (ExtensionDataObjectProxy)
                            new DataContractSerializer(typeof(ExtensionDataObjectProxy)).
                            ReadObject(xmlReader);
                        // Only the proxy's captured extension data is kept; values read into
                        // Data01–Data50 are not carried over.
                        this.m_extensionData = proxy == null ? null : proxy.ExtensionData;
                    }
                }
            }
            else
            {
                this.m_extensionData = null;
            }
        }

        /// <summary>
        /// Lets an ExtensionDataObject be assigned wherever this struct is expected, through the
        /// public constructor with an empty cache.
        /// </summary>
        public static implicit operator PACExtensibility(ExtensionDataObject data)
        {
            return new PACExtensibility(data);
        }

        /// <summary>
        /// Converts back to the wrapped object, which may be null.
        /// </summary>
        public static implicit operator ExtensionDataObject(PACExtensibility proxy)
        {
            return proxy.ExtensionData;
        }

        public ExtensionDataObject ExtensionData
        {
            get
            {
                return this.m_extensionData;
            }
        }

        /// <summary>
        /// Writes exactly one entry, "ED", holding either the cached XML or null.
        /// </summary>
        void ISerializable.GetObjectData(SerializationInfo info,
                                        StreamingContext context)
        {
            if (this.ExtensionData != null)
            {
                // Builds the XML only once per instance. Later calls, and instances created from
                // deserialized data, reuse the string.
                if (this.m_serializedExtData == null)
                {
                    using (StringWriter writer = new StringWriter())
                    {
                        using (XmlWriter xmlWriter =
                            XmlWriter.Create(writer))
                        {
                            // The proxy is created fresh, so its Data members are null and only
                            // ExtensionData carries the actual content.
                            new DataContractSerializer(typeof(ExtensionDataObjectProxy)).
                            WriteObject(xmlWriter,
                                        new ExtensionDataObjectProxy()
                                        { ExtensionData = this.ExtensionData });
                        }

                        // Read after the XmlWriter's using block ends, because disposing the
                        // writer flushes its buffered XML into the StringWriter; reading earlier
                        // could return incomplete text.
                        m_serializedExtData = writer.ToString();
                    }
                }
                info.AddValue("ED", m_serializedExtData);
            }
            else
            {
                // Null is written rather than leaving the entry out, so the serialization
                // constructor always finds the "ED" key, and the null is read back as no extension
                // data.
                info.AddValue("ED", null);
            }
        }

        /// <summary>
        /// Contract used for both writing and reading. Its name and empty namespace must stay the
        /// same on both sides, or stored XML will not read back.
        /// </summary>
        [DataContract(Name = "ExtensionData", Namespace = "")]
        private sealed class ExtensionDataObjectProxy : IExtensibleDataObject
        {
            private ExtensionDataObject m_extensionData; 
          
            /// <summary>
            /// The D01–D50 members bind any elements with these names to string properties during
            /// reading; on writing they are emitted from the fresh proxy's null values.
            /// </summary>
            [DataMember(Name = "D01")]
            public string Data01 { get; set; }
            [DataMember(Name = "D02")]
            public string Data02 { get; set; }
            [DataMember(Name = "D03")]
            public string Data03 { get; set; }
            [DataMember(Name = "D04")]
            public string Data04 { get; set; }
            [DataMember(Name = "D05")]
            public string Data05 { get; set; }
            [DataMember(Name = "D06")]
            public string Data06 { get; set; }
            [DataMember(Name = "D07")]
            public string Data07 { get; set; }
            [DataMember(Name = "D08")]
            public string Data08 { get; set; }
            [DataMember(Name = "D09")]
            public string Data09 { get; set; }
            [DataMember(Name = "D10")]
            public string Data10 { get; set; }
            [DataMember(Name = "D11")]
            public string Data11 { get; set; }
            [DataMember(Name = "D12")]
            public string Data12 { get; set; }
            [DataMember(Name = "D13")]
            public string Data13 { get; set; }
            [DataMember(Name = "D14")]
            public string Data14 { get; set; }
            [DataMember(Name = "D15")]
            public string Data15 { get; set; }
            [DataMember(Name = "D16")]
            public string Data16 { get; set; }
            [DataMember(Name = "D17")]
            public string Data17 { get; set; }
            [DataMember(Name = "D18")]
            public string Data18 { get; set; }
            [DataMember(Name = "D19")]
            public string Data19 { get; set; }
            [DataMember(Name = "D20")]
            public string Data20 { get; set; }
            [DataMember(Name = "D21")]
            public string Data21 { get; set; }
            [DataMember(Name = "D22")]
            public string Data22 { get; set; }
            [DataMember(Name = "D23")]
            public string Data23 { get; set; }
            [DataMember(Name = "D24")]
            public string Data24 { get; set; }
            [DataMember(Name = "D25")]
            public string Data25 { get; set; }
            [DataMember(Name = "D26")]
            public string Data26 { get; set; }
            [DataMember(Name = "D27")]
            public string Data27 { get; set; }
            [DataMember(Name = "D28")]
            public string Data28 { get; set; }
            [DataMember(Name = "D29")]
            public string Data29 { get; set; }
            [DataMember(Name = "D30")]
            public string Data30 { get; set; }
            [DataMember(Name = "D31")]
            public string Data31 { get; set; }
            [DataMember(Name = "D32")]
            public string Data32 { get; set; }
            [DataMember(Name = "D33")]
            public string Data33 { get; set; }
            [DataMember(Name = "D34")]
            public string Data34 { get; set; }
            [DataMember(Name = "D35")]
            public string Data35 { get; set; }
            [DataMember(Name = "D36")]
            public string Data36 { get; set; }
            [DataMember(Name = "D37")]
            public string Data37 { get; set; }
            [DataMember(Name = "D38")]
            public string Data38 { get; set; }
            [DataMember(Name = "D39")]
            public string Data39 { get; set; }
            [DataMember(Name = "D40")]
            public string Data40 { get; set; }
            [DataMember(Name = "D41")]
            public string Data41 { get; set; }
            [DataMember(Name = "D42")]
            public string Data42 { get; set; }
            [DataMember(Name = "D43")]
            public string Data43 { get; set; }
            [DataMember(Name = "D44")]
            public string Data44 { get; set; }
            [DataMember(Name = "D45")]
            public string Data45 { get; set; }
            [DataMember(Name = "D46")]
            public string Data46 { get; set; }
            [DataMember(Name = "D47")]
            public string Data47 { get; set; }
            [DataMember(Name = "D48")]
            public string Data48 { get; set; }
            [DataMember(Name = "D49")]
            public string Data49 { get; set; }
            [DataMember(Name = "D50")]
            public string Data50 { get; set; }

            /// <summary>
            /// ExtensionData Element of type MelnoTec.DMS.PAC.PACExtensibility
            /// provides forward compatibility by implementing the IExtensibleDataObject for
            /// that type.
            /// </summary>
            public ExtensionDataObject ExtensionData
            {
                get { return this.m_extensionData; }
                // Set by the object initializer when writing, and by DataContractSerializer when
                // it stores unknown elements during reading.
                set { this.m_extensionData = value; }
            }
        }
    }
}
