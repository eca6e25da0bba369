/*
 * Root object that pairs the Office and Outlook configurations for serialization.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP.Models.Configuration
{
    public class OfficeConfiguration
    {
        public OfficeConfiguration()
        {
        }

        public OfficeConfig Office { get; set; }

        public OutlookConfig Outlook { get; set; }
    }
}
