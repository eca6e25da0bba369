/*
 * Carries a failed ERP request as a RequestResultType, a numeric code and a detail string, and
 * turns them into user-facing text on demand. The constructor only stores the three values.
 * Message then picks a fixed German text per type and hands it to tr._, passing the detail string,
 * and for some types the code, as placeholder arguments. Several types fall back to a wording
 * without the detail when it is empty, and two document-storage types vary the text by code. Type,
 * Code and SubMessage expose the raw values for callers that branch on them.
 */
using System;
using MelnoTec.Common;

namespace MelnoTec.ERP.Connection {
    /// <summary>
    /// Exception bei Fehlern in ERP-Aktionen
    /// </summary>
    public class ERPException : Exception {
        /// <summary>
        /// Numeric detail of the failure. Within Message only the DMSVersionFailed,
        /// DMSChangeMetadataFailed, DMSError and default branches read it. Unlike the other two
        /// fields it is protected.
        /// </summary>
        protected int m_code;
        /// <summary>
        /// Detail text used as the {0} argument rather than as the message itself. Depending on the
        /// type it holds, for instance, a column name, the locking user or a duplicate key.
        /// </summary>
        private string m_message;
        private RequestResultType m_type;

        /// <summary>
        /// Leaves type, code and detail at their default values, with m_message null.
        /// </summary>
        public ERPException() {
        }

        /// <summary>
        /// The base message is the fixed text "ERPException", but Message is overridden, so reading
        /// Message never returns it. The inner exception, when given, stays reachable through
        /// InnerException.
        /// </summary>
        public ERPException(RequestResultType type, int code, string message, Exception innerException = null)
            : base("ERPException", innerException) {
            m_type = type;
            m_code = code;
            m_message = message;
        }

        /// <summary>
        /// Chooses the text by m_type alone or together with m_message and m_code. Every branch
        /// returns directly, so nothing runs after the switch.
        /// </summary>
        public override string Message {
            get {
                switch (m_type) {
                    // Ok returns an empty string instead of a failure text.
                    case RequestResultType.Ok: return "";
                    case RequestResultType.InitializeError: return tr._("Initialisierung fehlgeschlagen.");
                    case RequestResultType.NotInitialized: return tr._("Die Verbindung wurde nicht initialisiert.");
                    case RequestResultType.InvalidId: return tr._("Die übergebene ID ist ungültig!");
                    case RequestResultType.InvalidData: return tr._("Ungültige Daten erhalten!");
                    case RequestResultType.InvalidDialogConfiguration: return tr._("Ungültige Dialogkonfiguration!");
                    // Types written like this one test m_message with IsNullOrEmpty and, when it
                    // is null or empty, use a shorter text with no placeholder, so no empty quotes
                    // appear.
                    case RequestResultType.InvalidDefaultValue:
                        return string.IsNullOrEmpty(m_message) ? tr._("Ungültiger Standardwert!") : tr._("Ungültiger Standardwert für das Feld '{0}'!", m_message);
                    case RequestResultType.DocumentGenerationFailed: return tr._("Dokumentengenerierung fehlgeschlagen!");
                    // DMSVersionFailed consults m_code only when m_message is non-empty and m_code
                    // is positive. For example, code 16 with message "Invoice" picks the
                    // access-denied wording naming 'Invoice', while code 7 with the same message
                    // falls through to the generic wording naming the column. An empty message
                    // gives the plain text whatever the code.
                    case RequestResultType.DMSVersionFailed:
                        if (!string.IsNullOrEmpty(m_message)) {
                            if (m_code > 0) {
                                switch (m_code) {
                                    case 16: return tr._("Versionierung für Dokumentenspalte '{0}' fehlgeschlagen. Zugriff verweigert.", m_message);
                                    case 46: return tr._("Versionierung für Dokumentenspalte '{0}' fehlgeschlagen. Datei ist archiviert.", m_message);
                                }
                            }
                            // Reached for any positive code other than 16 and 46, and for codes of
                            // zero or below, as long as m_message is non-empty.
                            return tr._("Versionierung für Dokumentenspalte '{0}' fehlgeschlagen!", m_message);
                        }
                        // Only an empty or null m_message reaches this text.
                        return tr._("Versionierung fehlgeschlagen!");
                    case RequestResultType.AlreadyLocked: return tr._("Datensatz bereits gesperrt!");
                    case RequestResultType.LockTimeout: return tr._("Zeitüberschreitung beim Warten auf Sperre!");
                    // ItemLocked passes m_message without a null or empty check.
                    case RequestResultType.ItemLocked: return tr._("Der Datensatz ist von '{0}' gesperrt!", m_message);
                    case RequestResultType.NotLocked: return tr._("Der Datensatz wurde nicht gesperrt!");
                    case RequestResultType.PermissionDenied: return tr._("Zugriff verweigert!");
                    case RequestResultType.NotExported: return tr._("Die Anwendung ist nicht exportiert.");
                    // These three export-reference types replace a null m_message with an empty
                    // string before passing it, so the placeholder always gets a string.
                    case RequestResultType.InvalidFieldReference: return tr._("Die Anwendung kann nicht exportiert werden, da sie auf das hinzugefügte Feld {0} verweist.", m_message??"");
                    case RequestResultType.InvalidDialogReference: return tr._("Die Anwendung kann nicht exportiert werden, da sie auf den hinzugefügten Dialog {0} verweist.", m_message??"");
                    case RequestResultType.InvalidTableReference: return tr._("Die Anwendung kann nicht exportiert werden, da sie auf die hinzugefügte Tabelle {0} verweist.", m_message??"");
                    case RequestResultType.InvalidState: return tr._("Das Objekt befindet sich in einem falschen Zustand.");
                    case RequestResultType.NotImported: return tr._("Die Anwendung ist nicht importiert.");
                    case RequestResultType.InvalidName: return tr._("Ein ungültiger Name wurde übergeben.");
                    // InvalidColumnName and InvalidColumn return the same text.
                    case RequestResultType.InvalidColumnName: return tr._("Die übergebene Spalte wurde nicht gefunden.");
                    case RequestResultType.InvalidColumn: return tr._("Die übergebene Spalte wurde nicht gefunden.");
                    case RequestResultType.InvalidApplication: return tr._("Die übergebene Anwendung wurde nicht gefunden.");
                    case RequestResultType.InvalidTable: return tr._("Die übergebene Tabelle wurde nicht gefunden.");
                    // With a detail such as "Customer 12" the text shows it in parentheses;
                    // without one it uses the shorter sentence.
                    case RequestResultType.InvalidReferenceValue: 
                        return string.IsNullOrEmpty(m_message) ? tr._("Die Verweisdaten sind ungültig.") : tr._("Die angegebenen Verweisdaten ({0}) sind ungültig.", m_message);
                    case RequestResultType.CounterChanged: return tr._("Der Zähler wurde von einem anderen Benutzer geändert.\nWert aktualisiert. Klicken Sie erneut auf \"Speichern\", um sonstige Änderungen zu übernehmen.");
                    case RequestResultType.TableLimitExceeded: return tr._("Die lizenzierte Anzahl an Datenbanktabellen ist erreicht.");
                    case RequestResultType.AlreadyInstalled: return tr._("Das gewählte Paket ist bereits installiert.");
                    case RequestResultType.InvalidPackage: return tr._("Das gewählte Paket ist ungültig.");
                    case RequestResultType.PackageMissing: return tr._("Das Paket mit der Export-ID '{0}' wurde nicht gefunden.", m_message);
                    case RequestResultType.NoImportConfig: return tr._("Die gewählte Tabelle enthält keine Import-Konfiguration.");
                    case RequestResultType.InvalidImportData: return tr._("Die Daten sind fehlerhaft.");
                    case RequestResultType.DuplicateFileKey: return tr._("Die gewählte Datei enthält mehrere Einträge mit dem Schlüssel '{0}'.", m_message);
                    case RequestResultType.DuplicateDBKey: return tr._("Es existiert bereits ein Datensatz mit dem Schlüssel '{0}'.", m_message);
                    case RequestResultType.MultipleDBMatches: return tr._("Es existieren mehrere Datensätze mit dem Schlüssel '{0}'.", m_message);
                    case RequestResultType.TemplateNotFound: return tr._("Die Vorlage '{0}' wurde nicht gefunden.", m_message);
                    // DMSChangeMetadataFailed checks m_code even when m_message is empty. Codes
                    // 19, 26, 16 and 46 each choose a wording that includes m_message. Any other
                    // code, or a code of zero or below, gives the generic text without it.
                    case RequestResultType.DMSChangeMetadataFailed:
                        if (m_code > 0) {
                            switch (m_code){
                                case 19: return tr._("Speichern des Dokumentes fehlgeschlagen. Das Metadatenfeld '{0}' existiert nicht.", m_message);
                                case 26: return tr._("Speichern des Dokumentes fehlgeschlagen. Die Tabellenspalte '{0}' existiert nicht.", m_message);
                                case 16: return tr._("Speichern des Dokumentes in Dokumentenspalte '{0}' fehlgeschlagen. Zugriff verweigert.", m_message);
                                case 46: return tr._("Speichern des Dokumentes in Dokumentenspalte '{0}' fehlgeschlagen. Datei ist archiviert.", m_message);
                            }
                        }
                        // The generic text here never includes m_message, even when one was
                        // supplied.
                        return tr._("Speichern des Dokumentes fehlgeschlagen!");
                    case RequestResultType.NotAuthenticated: return tr._("Keine Session gefunden.");
                    case RequestResultType.ItemOwnLocked: return tr._("Der Datensatz ist bereits gesperrt!");
                    case RequestResultType.EntryArchived: return tr._("Der Datensatz oder abhängige Datensätze sind festgeschrieben!");
                    case RequestResultType.ContainsArchivedData: return tr._("Operation aufgrund festgeschriebener Daten nicht möglich!");
                    // DMSError shows both raw values, code first. For example, code 5 and message
                    // "x" fill the two placeholders as 5 and x.
                    case RequestResultType.DMSError: return tr._("DMS Operation fehlgeschlagen ({0}/{1}).", m_code, m_message);
                    // MandatoryFieldMissing substitutes an empty string for a null field name.
                    case RequestResultType.MandatoryFieldMissing: return tr._("Das Feld '{0}' darf nicht leer sein.", m_message??"");
                    case RequestResultType.InvalidAction: return tr._("Operation kann aufgrund einer ungültigen Aktion nicht durchgeführt werden.");
                    case RequestResultType.InvalidMapping: return tr._("Die Zuweisung ist ungültig.");
                    case RequestResultType.DirNotInRootDir: return tr._("Das Verzeichnis '{0}' befindet sich nicht unterhalb des Anwendungsbasisverzeichnisses.", m_message);
                    case RequestResultType.PackageNotLicensed: return tr._("Sie haben keine Lizenz, um diese Anwendung zu verwenden.");
                    case RequestResultType.InvalidProtectionKey: return tr._("Ungültige Lizenzschlüsseldatei.");
                    case RequestResultType.TableEntityCountExceeded: return tr._("Das in der Lizenz vorgegebene Limit an Datensätzen wurde überschritten.");
                    case RequestResultType.NotCreateRootDir: return tr._("Das Anwendungsstammverzeichnis '{0}' konnte nicht angelegt werden.", m_message);
                    case RequestResultType.NotFulfillInterfaceMapping: return tr._("Das Verknüpfen von externen Tabellen ist fehlgeschlagen ({0}).", m_message);
                    case RequestResultType.InvalidFileLink: return tr._("Ungültiger Datei-Link.");
                    case RequestResultType.FileRefNotFound: return tr._("Die verwiesene Datei konnte nicht gefunden werden.");
                    case RequestResultType.InvalidMergeFormat: return tr._("Das Zusammenführen von Dokumenten wird nur bei PDF-Dokumenten unterstützt.");
                    // Falls back to a text without a field name when m_message is empty.
                    case RequestResultType.DirectoryEvaluationFailed:
                        return string.IsNullOrEmpty(m_message) ? tr._("Das Basisverzeichnis konnte nicht erstellt werden.") : tr._("Das Basisverzeichnis für das Feld '{0}' konnte nicht erstellt werden.", m_message);
                    case RequestResultType.RootDirNotEmpty: return tr._("Das Basisverzeichnis der Anwendung ist nicht leer.");
                    // The required-permission list is a single string joined with +, so tr._
                    // receives it as one text with embedded line breaks.
                    case RequestResultType.RootDirCredentialsMissing: return tr._(
"Sie besitzen nicht die erforderlichen Berechtigungen für das Basisverzeichnis.\n" +
"Erforderlich sind:\n" +
"  - Verzeichnisinhalt anzeigen\n" +
"  - Verzeichnis ändern\n" +
"  - Anlegen\n" +
"  - Dateien lesen\n" +
"  - Dateien ändern\n" +
"  - Versionieren\n" +
"  - Berechtigungen ändern");
                    // ScriptError and ScriptReturnedErrorCode name the script only when m_message
                    // is non-empty.
                    case RequestResultType.ScriptError:
                        return string.IsNullOrEmpty(m_message) ? tr._("Beim Ausführen eines Skriptes ist ein Fehler aufgetreten.") : tr._("Beim Ausführen des Skriptes '{0}' ist ein Fehler aufgetreten.", m_message);
                    case RequestResultType.ScriptReturnedErrorCode:
                        return string.IsNullOrEmpty(m_message) ? tr._("Das Skript konnte nicht erfolgreich ausgeführt werden.") : tr._("Das Skript '{0}' konnte nicht erfolgreich ausgeführt werden.", m_message);
                    // DMSDestroyFailed appends m_message in parentheses only when it is non-empty.
                    case RequestResultType.DMSDestroyFailed: if (!string.IsNullOrEmpty(m_message))return tr._("Vernichten fehlgeschlagen ({0})!", m_message); return tr._("Vernichten fehlgeschlagen!");
                    case RequestResultType.InvalidExportConfiguration:
                        return string.IsNullOrEmpty(m_message) ? tr._("Die übergebene Exportkonfiguration ist ungültig.") : tr._("Die übergebene Exportkonfiguration ist ungültig ({0}).", m_message);
                    case RequestResultType.InvalidExpression:
                        return string.IsNullOrEmpty(m_message) ? tr._("Fehler bei der Auswertung eines Ausdrucks.") : tr._("Fehler bei der Auswertung eines Ausdrucks ({0}).", m_message);
                    case RequestResultType.DuplicateBarcode:
                        return string.IsNullOrEmpty(m_message) ? tr._("Der Barcode wird bereits von einem anderen Scanprofil verwendet.") : tr._("Der Barcode wird bereits von einem anderen Scanprofil verwendet. Tabelle: {0}", m_message);
                    case RequestResultType.InvalidExtendedServiceKey:
                        return string.IsNullOrEmpty(m_message) ? tr._("Der angegebene Serviceschlüssel ist ungültig.") : tr._("Der angegebene Serviceschlüssel ist ungültig ({0}).", m_message);
                    case RequestResultType.MailDeliveryFailed:
                        return string.IsNullOrEmpty(m_message) ? tr._("Die übergebene E-Mail konnte nicht versendet werden.") : tr._("Die übergebene E-Mail konnte nicht versendet werden ({0}).", m_message);
					// Follows the same pattern: with a non-empty m_message the detail is appended
					// in parentheses.
					case RequestResultType.SecondFactorRequired:
						return string.IsNullOrEmpty(m_message) ? tr._("Zwei-Faktor-Authentifizierung erforderlich.") : tr._("Zwei-Faktor-Authentifizierung erforderlich ({0}).", m_message);
					// Any type without its own case gets a generic text showing the enum member
					// name and m_code. ToString("g") gives the name, or the number for a value not
					// defined in the enum.
					default: return tr._("Operation fehlgeschlagen ({0}/{1})!", m_type.ToString("g"), m_code);
                }
            }
        }
        /// <summary>
        /// Auftretender Fehlertyp
        /// </summary>
        public RequestResultType Type { get { return m_type; } }
        /// <summary>
        /// Code
        /// </summary>
        public int Code { get { return m_code; } }
        /// <summary>
        /// Unterfehler
        /// </summary>
        public string SubMessage { get { return m_message; } }
        public bool IsInternalError {
            get {
                switch(m_type){
                    default: return true;
                }
            }
        }
    }
}
