/*
 * Holds a version 2 report file: layout XML bytes plus metadata, stored as JSON.
 */
namespace MelnoTec.Reporting
{
    class ReportFileV2
    {
        public byte[] Data;
        public MetadataV2 Metadata;
    }
}
