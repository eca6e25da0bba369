using System.Collections.Generic;
using System.Net.Security;
using MelnoTec.Common;
using MelnoTec.Common.Expression;
using MailKit;

/// <summary>
/// Basisklasse für den Abruf und die Verarbeitung von E-Mails.
/// </summary>
internal abstract class MailJob
{
    /// <summary>
    /// EMail-Client
    /// </summary>
    private MailService messageClient;

    /// <summary>
    /// Verarbeitungsschritt
    /// </summary>
    protected ImportModeHandler step;

    #region Abstracts

    /// <summary>
    /// Liefert das Protokoll für die Verbindung zum MailServer.
    /// </summary>
    protected abstract MailProtocolBase CreateProtocolHandler();

    /// <summary>
    /// Verarbeitung.
    /// </summary>
    /// <param name="config">Config Contains Connection Parameters</param>
    /// <param name="vars">Auswertungsvariablen</param>
    internal abstract void ExecuteCore(IConfig config, EvaluationVars vars);

    /// <summary>
    /// Liefert die abzuholenden Mails.
    /// </summary>
    /// <param name="fetchAmount">Maximale Anzahl an abzuholenden Mails</param>
    internal abstract IEnumerable<MailItemContext> GetItems(int fetchAmount);

    /// <summary>
    /// Ergebnisse auswerten.
    /// </summary>
    /// <param name="results">Enumerierbare Liste an Ergebnissen.</param>
    internal abstract int CountMatching(IEnumerable<IImportResult> results);

    /// <summary>
    /// Called before processing; the shown base class never calls it itself.
    /// </summary>
    internal abstract void Prepare();

    #endregion

    protected MailJob()
    {
    }

    public void Execute(IConfig config, EvaluationVars vars)
    {
        ExecuteCore(config, vars);
    }

    /// <summary>
    /// verbinde zum MailServer
    /// </summary>
    /// <param name="client"></param>
    protected void Connect(MailService client)
    {
        // Certificates are accepted only when SSL validation reports no errors at all.
        client.ServerCertificateValidationCallback = (s, c, h, e) => e == SslPolicyErrors.None;
        CreateProtocolHandler().OnMessageService(client);
        // Stored so Disconnect can close and dispose this client later.
        messageClient = client;
    }

    /// <summary>
    /// trennt die Verbindung (falls vorhanden) zum MailServer
    /// </summary>
    protected void Disconnect()
    {
        // Disconnect does nothing when no connection was opened, so repeated calls are harmless.
        if (messageClient != null)
        {
            messageClient.Disconnect(true);
            messageClient.Dispose();
            messageClient = null;
            // A new protocol handler is created just to read the protocol name for the log.
            Logging.WriteInfo("Connection to Email-Server closed. ({0})", CreateProtocolHandler().ProtocolName());
        }
    }
}
