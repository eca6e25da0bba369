namespace MelnoTec.DMS.PAC
{
    /// <summary>
    /// Keys of the values a <see cref="PACDiskQuotaNotificationArgs"/> carries, named as the DMS
    /// connection's disk quota notifications name them.
    /// </summary>
    public static class PACDiskQuotaNotification
    {
        public const string CurrentSize = "current_size";
        public const string DiskQuota = "disk_quota";
    }
}
