namespace MelnoTec.DMS.App.Connect
{
    using System;
    using System.ServiceModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// Informationen zu einem Schloss auf einer Datei.
    /// </summary>
    [DataContract(Namespace="http://schemas.vendor.example/DocumentService/Connect")]
    public class LockInfo
    {
        /// <summary>
        /// Der Name des Benutzers, der den Schloss besitzt.
        /// </summary>
        [DataMember] public string LockedBy { get; set; }
        /// <summary>
        /// Der ID des Schlusses.
        /// </summary>
        [DataMember] public string LockId { get; set; }
        /// <summary>
        /// Weitere Informationen zum Schloss.
        /// </summary>
        [DataMember] public LockFlags Flags { get; set; }
        /// <summary>
        /// Wann wurde der Schloss gesetzt?
        /// </summary>
        [DataMember] public DateTime LockTimestamp { get; set; }
        /// <summary>
        /// Zu welcher Schlossgruppe gehört diese Schloss?
        /// </summary>
        [DataMember] public string LockGroup { get; set; }
    }
}
