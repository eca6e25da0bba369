using System.Runtime.Serialization;

namespace MelnoTec.DMS.App.Connect
{
    /// <summary>
    /// A named time files are archived for, in years, months and days.
    /// </summary>
    [DataContract(Namespace = "http://schemas.melnotec.com/MelveVo/Connect")]
    public class ArchiveTimespan
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public int Years { get; set; }
        [DataMember] public int Months { get; set; }
        [DataMember] public int Days { get; set; }
    }
}
