namespace TorroNix.Config
{
    /// <summary>
    /// The add-in actions as stored: the Office actions' and the Outlook actions' JSON.
    /// </summary>
    internal class OfficeConfiguration
    {
        public string Office { get; set; }
        public string Outlook { get; set; }
    }
}
