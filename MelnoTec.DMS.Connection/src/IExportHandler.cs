namespace MelnoTec.DMS.Connection
{
    /// <summary>
    /// Empfängt Meldungen während eines Verzeichnisexports.
    /// </summary>
    public interface IExportHandler
    {
        /// <summary>
        /// Nachricht an den Benutzer
        /// </summary>
        /// <param name="message">Die Nachricht</param>
        void AddMessage(string message);

        /// <summary>
        /// Fehlernachricht an den Benutzer
        /// </summary>
        /// <param name="message">Die Fehlernachricht.</param>
        void ShowError(string message);
    }
}
