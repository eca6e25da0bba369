namespace MelnoTec.DMS.App.Connect
{
    using System;

    /// <summary>
    /// Wrapper einer Benachrichtigung, die die Sitzung verloren hat.
    /// Diese Benachrichtigung kann entweder benutzerinitiiert (Disconnect)
    /// oder vom System initiiert werden.
    /// </summary>
    public class SessionLostEventArgs : EventArgs
    {
        /// <summary>
        /// Both fields are set only in the constructors and exposed read-only, so the event data
        /// cannot be changed by handlers.
        /// </summary>
        bool byDisconnect;
        string message;

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="byDisconnect">True, wenn der Benutzer die Verbindung getrennt hat, False, wenn der Server die Verbindung verloren hat.</param>
        /// <param name="message">Verlorene Sitzungsnachricht.</param>
        public SessionLostEventArgs(bool byDisconnect, string message)
        {
            // The message is not checked, so it may be null or empty, for example on an explicit
            // disconnect without text.
            this.message = message;
            this.byDisconnect = byDisconnect;
        }

        /// <summary>
        /// Konstruktor für die Portabilitätsklasse.
        /// </summary>
        /// <param name="args">Eingabe basierend für Konvertierung</param>
        internal SessionLostEventArgs(MelnoTec.DMS.Connection.SessionLostEventArgs args)
        {
            // Copies the values from the connection-layer args, so later changes to that object
            // are not seen here; a null args throws a NullReferenceException.
            this.message = args.Message;
            this.byDisconnect = args.ByDisconnect;
        }

        /// <summary>
        /// Ob der Benutzer die Trennung initiiert hat (explizites Disconnect).
        /// Wenn explizite Trennung nicht initiiert wird, kann dies bedeuten,
        /// dass die Sitzung vom Server aufgrund von Inaktivitäten
        /// oder aus einem anderen Grund beendet wurde.
        /// </summary>
        public bool ByDisconnect
        {
            get { return byDisconnect; }
        }

        /// <summary>
        /// Nachricht im Zusammenhang mit der verlorenen Sitzung.
        /// </summary>
        public string Message
        {
            get { return message; }
        }
    }
}
