/*
 * Chooses between server-incremented versions and the files' own versions; the default value is
 * DefaultServerIncrement.
 */
#nullable disable
namespace MelnoTec.DMS.Connection.DMSXImport;

public enum VersionMode
{
    DefaultServerIncrement,
    UseFileVersions,
}
