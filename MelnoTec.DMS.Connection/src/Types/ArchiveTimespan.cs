namespace MelnoTec.DMS.Connection.Types
{
    /// <summary>
    /// Represents an archive period, given in days, months and years
    /// </summary>
    public class ArchiveTimespan
    {
        /// <summary>
        /// The display name of the period
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Days of the period
        /// </summary>
        public int Days { get; set; }

        /// <summary>
        /// Months of the period
        /// </summary>
        public int Months { get; set; }

        /// <summary>
        /// Years of the period
        /// </summary>
        public int Years { get; set; }
    }
}
