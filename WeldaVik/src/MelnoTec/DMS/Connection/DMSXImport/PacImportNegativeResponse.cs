/*
 * Failure details for one import item: a code, a type and a message.
 */
#nullable disable
namespace MelnoTec.DMS.Connection.DMSXImport;

public class PacImportNegativeResponse
{
    public int Code { get; set; }

    public int Type { get; set; }

    public string Message { get; set; }
}
