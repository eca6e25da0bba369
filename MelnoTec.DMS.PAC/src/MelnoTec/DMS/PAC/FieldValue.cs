namespace MelnoTec.DMS.PAC
{
    /// <summary>
    /// One value of a metadata field: the file (RecordID), the version it belongs to (VersionID,
    /// null for the file itself), the field's data type and the stored text.
    /// </summary>
    internal sealed class FieldValue
    {
        public string RecordID;
        public string VersionID;
        public string Datatype;
        public string Keyword;
    }
}
