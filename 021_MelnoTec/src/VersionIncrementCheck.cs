using MelnoTec.Common;

/// <summary>
/// Tells whether stepping a version by the DMS's version increment leaves the version as it is
/// shown unchanged (the increment lies only in fields that are not displayed).
/// </summary>
internal static class VersionIncrementCheck
{
    public static bool IsInvalid(CKVersion version, CKVersion increment, int displayedFields)
    {
        return (version + increment).ToString(1, displayedFields) == version.ToString(1, displayedFields);
    }
}
