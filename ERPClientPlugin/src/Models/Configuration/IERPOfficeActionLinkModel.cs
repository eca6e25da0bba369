namespace MelnoTec.DMS.ClientPlugin.ERP.Models.Configuration
{
    /// <summary>
    /// An Office or Outlook action link of a view's configuration.
    /// </summary>
    internal interface IERPOfficeActionLinkModel
    {
        int Version { get; set; }
        bool HasError { get; }
        void SaveFields();
    }
}
