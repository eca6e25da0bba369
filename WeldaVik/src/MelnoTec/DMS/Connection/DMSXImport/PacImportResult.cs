/*
 * Collects the import outcome per item id: a list of successful ids and a map from each failed id
 * to its negative response. Version defaults to 1.
 */
using System.Collections.Generic;

#nullable disable
namespace MelnoTec.DMS.Connection.DMSXImport;

public class PacImportResult
{
    public List<string> Successfull { get; set; } = new List<string>();

    public Dictionary<string, PacImportNegativeResponse> NonSuccessfull { get; set; } = new Dictionary<string, PacImportNegativeResponse>();

    public int Version { get; set; } = 1;

    internal void AddSuccessfull(string id) => this.Successfull.Add(id);

    /// <summary>
    /// Dictionary.Add throws ArgumentException when the same id is added twice, whereas the success
    /// list accepts duplicates.
    /// </summary>
    internal void AddNonSuccessfull(string id, PacImportNegativeResponse response)
    {
        this.NonSuccessfull.Add(id, response);
    }
}
