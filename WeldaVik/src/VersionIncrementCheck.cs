using MelnoTec.Common;

/// <summary>
/// Steps a version by the DMS's version increment, in place, as the client does for a new version
/// (CKVersion.Increment over the displayed fields). Invalid when a field would pass its maximum or
/// the version as it is shown stays unchanged (the increment lies only in fields not displayed).
/// </summary>
internal static class VersionIncrementCheck
{
    public static bool IsInvalid(CKVersion version, CKVersion increment, int displayedFields)
    {
        string shown = version.ToString(1, displayedFields);
        return version.Increment(increment, displayedFields) || version.ToString(1, displayedFields) == shown;
    }
}
