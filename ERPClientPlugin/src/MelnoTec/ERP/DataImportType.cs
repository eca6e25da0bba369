namespace MelnoTec.ERP
{
    /// <summary>
    /// How an interface's data import treats the records (DataImportInformation.Type, stored by name).
    /// </summary>
    public enum DataImportType
    {
        None,
        Initial,
        ImportNew,
        ImportAll,
    }
}
