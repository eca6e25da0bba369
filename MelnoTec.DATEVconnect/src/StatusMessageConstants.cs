/*
 * Supplies German status and error texts as properties, each passing its fixed text to the helper
 * given to the constructor and returning the result. Nothing is cached: every read calls tr._
 * again, so replacing tr later changes what subsequent reads return.
 */
namespace MelnoTec.DATEVconnect
{
    public class StatusMessageConstants
    {
        /// <summary>
        /// Public and writable, so callers may swap the helper after construction; if it is null,
        /// every property read throws a NullReferenceException.
        /// </summary>
        public ITranslationHelper tr;
        public StatusMessageConstants(ITranslationHelper translationHelper)
        {
            tr = translationHelper;
        }
        public string LOGIN_WITH_SAFED_CREDENTIALS => tr._("Einloggen mit gespeicherten Zugangsdaten.");
        
		/// <summary>
		/// No arguments are passed to tr._ here, so the {0} is left for the caller to fill, for
		/// instance by formatting the returned text with an exception message.
		/// </summary>
		public string UNEXPECTED_ERROR => tr._("Unerwarteter Fehler: {0}");
		
		public string UNKNOWN_ERROR => tr._("Ein Unbekannter Fehler ist aufgetreten.");

		public string WRONG_BOOKINGPERIOD_FORMAT => tr._("Das Format des Buchungszeitraums ist fehlerhaft.");

		public string LOGIN_INITIALIZED => tr._("Starte Anmeldung bei DATEV-Datenservices.");
		
		public string LOGIN_ERROR => tr._("Anmeldung ist fehlgeschlagen: {0}");

		public string LOGIN_WINDOW_CLOSED => tr._("Login-Fenster wurde geschlossen bevor die Authorisierung abgeschlossen wurde.");

		public string LOGGED_IN_AS => tr._("Verbunden als Benutzer: '{0}'");

		/// <summary>
		/// The placeholder order here is client number, advisor number, company name, while
		/// CONNECTED_WITH uses advisor number, client number, customer name, so one argument list
		/// cannot serve both unchanged.
		/// </summary>
		public string USERINFORMATION => tr._("Mandantennummer: '{0}' Beraternummer: '{1}' Unternehmensname: '{2}'");
	
		/// <summary>
		/// {0} takes the numeric status code.
		/// </summary>
		public string UNKOWN_ERRORCODE => tr._("Unbekannter Fehler mit dem StatusCode {0}");

		public string SERVICE_UNAVAILABLE => tr._("Die Dienste von DATEVconnect online sind zur Zeit aus Wartungsgründen nicht verfügbar. Bitte versuchen Sie es später erneut.");
		
		public string MISSING_PERMISSION => tr._("Bitte wenden Sie sich an Ihren Steuerberater, um DATEV-Datenservices Rechnungswesen freizuschalten.");
		
		public string RESOURCE_NOT_FOUND => tr._("Angefragte Resource auf dem Server wurde nicht gefunden.");

		public string REPEATED_LOGIN_UNSUCCESSFUL => tr._("Erneuter DATEV Anmeldeversuch war ohne Erfolg: {0}");

		public string CONNECTED_WITH => tr._("Verbunden mit der Beraternummer: '{0}' , der Mandantennummer: '{1}' und dem Kundennamen: '{2}'");

		public string USER_VALID => tr._("Mandant wurde validiert.");

		public string USER_UNVALID => tr._("Validierung des Mandanten fehlgeschlagen.");

		public string JOBID_CREATED => tr._("Auftrag zum Hochladen wurde erstellt.");

		/// <summary>
		/// The placeholders form 'Datei {0}/{1}', so formatting with 2 and 5 gives 'Datei 2/5 ...';
		/// UPLOAD_SUCCESSFUL and UPLOAD_UNSUCCESSFUL take the same pair.
		/// </summary>
		public string UPLOAD_FILE => tr._("Datei {0}/{1} wird hochgeladen.");

		public string UPLOAD_SUCCESSFUL => tr._("Hochladen der Datei {0}/{1} erfolgreich.");

		public string UPLOAD_UNSUCCESSFUL => tr._("Hochladen der Datei {0}/{1} fehlgeschlagen.");

		public string FINALIZE_UPLOAD_UNSUCCESSFUL => tr._("Hochladen konnte nicht abgeschlossen werden.");

		public string FINALIZE_UPLOAD_SUCCESSFUL => tr._("Hochladen erfolgreich abgeschlossen. Warte auf Verarbeitung von DATEV.");
		
		public string PROCESS_STATUS_ERROR => tr._("Es ist ein Fehler beim Abruf des Status der Verarbeitung aufgetreten: {0}");
		
		public string MISSING_PROCESS_STATUS => tr._("Es wurde vom Server kein Status zur Verarbeitung übermittelt.");

		public string PROCESS_PARTLY_SUCCESSFUL => tr._("Verarbeitung nicht vollständig erfolgreich.");

		public string PROCESS_SUCCESSFUL => tr._("Hochladen wurde erfolgreich beendet.");

		public string PROCESS_UNSUCCESSFUL => tr._("Hochladen schlug fehl, weitere Fehleranalyse ist erforderlich.");

		public string UNABLE_TO_GET_PROTOCOLLENTRIES => tr._("Es konnten keine Protokolleinträge abgerufen werden.");

		public string EXISTING_CONNECTION_USED => tr._("Es wird eine bestehende Verbindung mit den DATEV-Datenservices für die Autorisierung benutzt. ");

		public string NEW_CONNECTION_CREATED => tr._("Es wurde eine neue Verbindung mit den DATEV-Datenservices hergestellt.");

		public string FINAL_RESULT_NULL => tr._("Das Ergebnis der Verarbeitung hat keinen Inhalt. Bitte versuchen Sie es erneut.");
	}
}
