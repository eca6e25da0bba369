namespace MelnoTec.DMS.App.Connect
{
    using System.ServiceModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// Das Ergebnis einer Suchanfrage.
    /// </summary>
    [DataContract(Namespace="http://schemas.vendor.example/DocumentService/Connect")]
    public class SearchFileResult
    {
        /// <summary>
        /// Informationen zur Datei.
        /// </summary>
        [DataMember]
        public FileDataInfo File { get; set; }

        /// <summary>
        /// Versionen zur Datei.
        /// </summary>
        [DataMember]
        public VersionInfo[] Versions { get; set; }
    }
}
