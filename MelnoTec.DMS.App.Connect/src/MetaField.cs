namespace MelnoTec.DMS.App.Connect
{
    using System;
    using System.ServiceModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// Metafeld.
    /// </summary>
    [DataContract(Namespace="http://schemas.vendor.example/DocumentService/Connect")]
    public class MetaField
    {
        /// <summary>
        /// The type of a field whose configuration lists columns (the server's "table" type; 026 assigns ERP table
        /// columns to them)
        /// </summary>
        public const string TYPE_ENUM = "table";

        /// <summary>
        /// ID des Metafeldes.
        /// </summary>
        [DataMember]
        public string Id { get; set; }

        /// <summary>
        /// Name des Metafeldes.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Typ des Metafeldes.
        /// </summary>
        [DataMember]
        public string Type { get; set; }
        
        /// <summary>
        /// Konfiguration des Metafeldes.
        /// </summary>
        [DataMember]
        public string Config { get; set; }

        /// <summary>
        /// Kann dieses Metafeld nur gelesen werden? Wenn diese Eigenschaft true ist,
        /// wurden Sie aufgefordert, diese Dateieigenschaft nur zu lesen.
        /// Wenn diese Eigenschaft false ist, ist diese Dateieigenschaft nicht schreibgeschützt,
        /// was jedoch nicht bedeutet, dass Sie Änderungen an den Dateimetadaten festschreiben können.
        /// </summary>
        [DataMember]
        public bool ReadOnly { get; set; }

        /// <summary>
        /// Kann die Konfiguration dieses Metafeldes nur gelesen werden?
        /// </summary>
        [DataMember]
        public bool ConfigReadOnly { get; set; }
    }
}
