/*
 * Carries a failed DMS request as an exception: a result type, a numeric code, an optional
 * sub-message and an optional connection. Message replaces the base text with a user-facing
 * sentence chosen by the type. Some types fill a placeholder with the sub-message, the disk quota
 * case appends a warning text from the connection, and unhandled types show their name and code.
 * IsInternalError separates conflicts the user can resolve, such as existing names or locks, from
 * everything else.
 */
using MelnoTec.Common;
using System;
using MelnoTec.DMS.Connection.Types;

namespace MelnoTec.DMS.Connection
{
    /// <summary>
    /// A DMS exception
    /// </summary>
    public class DMSException : Exception
    {
        /// <summary>
        /// The DMS error code
        /// </summary>
        private int m_code;

        /// <summary>
        /// THe error message for the error code
        /// </summary>
        private String m_message;

        /// <summary>
        /// Selects both the text returned by Message and the answer of IsInternalError.
        /// </summary>
        private RequestResultType m_type;

        /// <summary>
        /// Optional, and read only for DiscQuotaExceeded, where its WarnTextDiskQuota is appended;
        /// null simply leaves the warning out.
        /// </summary>
        private DMSConnection m_connection;

        /// <summary>
        /// Constructs the exception
        /// </summary>
        public DMSException() : base()
        {

        }

        /// <summary>
        /// Constructs the exception
        /// </summary>
        /// <param name="code">The error code</param>
        /// <param name="message">The message for the error</param>
        public DMSException(RequestResultType type, int code, String message, DMSConnection connection = null, Exception innerException = null) : base("DMSException", innerException)
        {
            // The base class gets the fixed text "DMSException", which Message overrides; these
            // fields hold everything the overriding text needs.
            m_type = type;
            m_code = code;
            m_message = message;
            m_connection = connection;
        }

        /// <summary>
        /// Returns a message describing the exception
        /// </summary>
        public override String Message {
            // Built on each read rather than at construction, so the disk quota case shows the
            // connection's warning text as it is at that moment.
            get {
                switch (m_type)
                {
                    case RequestResultType.Ok:
                        return "";

                    case RequestResultType.FileExists:
                        return tr._("Eine Datei mit dem gleichen Namen existiert bereits!");

                    case RequestResultType.FolderExists:
                        return tr._("Ein Verzeichnis mit dem gleichen Namen existiert bereits!");

                    case RequestResultType.LinkExists:
                        return tr._("Eine Verknüpfung mit dem gleichen Namen existiert bereits!");

                    case RequestResultType.NotEmpty:
                        return tr._("Das Verzeichnis ist nicht leer!");

                    case RequestResultType.FieldExists:
                        return tr._("Ein Feld mit dem gleichen Namen existiert bereits!");

                    case RequestResultType.FieldGroupExists:
                        return tr._("Eine Feldgruppe mit dem gleichen Namen existiert bereits!");

                    case RequestResultType.InvalidQuery:
                        return tr._("Die Suchanfrage entspricht nicht den Abfrageregeln!");

                    // A non-empty sub-message replaces the generic invalid-name text, so the
                    // caller's specific reason is shown as given.
                    case RequestResultType.InvalidName:
                        if (!String.IsNullOrEmpty(m_message))
                            return m_message;
                        return tr._("Der Name des Eintrags ist ungültig!");

                    // The sub-message is placed in the quoted slot of the sentence.
                    case RequestResultType.AlreadyLocked:
                        return tr._("Objekt ist derzeit durch '{0}' gesperrt!", m_message);

                    case RequestResultType.NotLocked:
                        return tr._("Objekt ist nicht gesperrt!");

                    case RequestResultType.FileIsArchived:
                        return tr._("Die Datei ist archiviert.");

                    case RequestResultType.VersionExists:
                        return tr._("Eine Version existiert.");

                    // Shares the AlreadyLocked text, so both read the same to the user and differ
                    // only in Type.
                    case RequestResultType.NotOwnLock:
                        return tr._("Objekt ist derzeit durch '{0}' gesperrt!", m_message);

                    // The format puts a line break before {0}, so the sub-message appears on its
                    // own line.
                    case RequestResultType.InvalidHomeDir:
                        return tr._("Ungültiges Stammverzeichnis:\n{0}", m_message);

                    case RequestResultType.InvalidId:
                        return tr._("Die übergebene ID ist ungültig!");

                    case RequestResultType.DataCorrupted:
                        return tr._("Fehlerhafte Daten empfangen!");

                    case RequestResultType.NotExists:
                        return tr._("Das gesuchte Objekt existiert nicht!");

                    case RequestResultType.DiscQuotaExceeded:
                        // Null when there is no connection or it has no warning text, giving no
                        // suffix; otherwise a leading newline puts the warning on its own line,
                        // e.g. warning W becomes "\nW". An empty warning still adds the newline.
                        String warntext = m_connection?.WarnTextDiskQuota;
                        warntext = warntext == null ? "" : "\n" + warntext;
                        return tr._("Sie haben nicht genügend Speicherplatzkontingent, um die Aktion auszuführen.{0}", warntext);

                    case RequestResultType.MaxNumUsersExceeded:
                        return tr._("Sie haben die maximale Anzahl an Benutzern erreicht.");

                    // The sub-message is inserted as the allowed size exactly as given; no unit
                    // conversion happens here.
                    case RequestResultType.MaxFileSizeExceeded:
                        return tr._("Die Datei ist größer als die maximal erlaubte Größe von {0}.", m_message);

                    case RequestResultType.FieldNotExists:
                        return tr._("Das Feld mit der ID '{0}' existiert nicht oder wurde zwischenzeitlich gelöscht.", m_message);

                    case RequestResultType.FileIsGrouped:
                        return tr._("Es existieren Verweise auf diese Datei!");

                    case RequestResultType.SearchTimeout:
                        return tr._("Zeitüberschreitung bei der Suche!");

                    case RequestResultType.SearchEngineError:
                        return tr._("Verbindung zu Suchserver kann nicht hergestellt werden.");

                    case RequestResultType.OpenPACError:
                        return tr._("Das Repository kann nicht geöffnet werden:\n{0}", m_message);

                    case RequestResultType.ExtractFileError:
                        return tr._("Die Datei '{0}' konnte nicht geladen werden.", m_message);

                    case RequestResultType.InvalidFile:
                        return tr._("Die Datei ist nicht gültig.");

                    case RequestResultType.NotSupported:
                        return tr._("Die Aktion wird nicht unterstützt.");

                    case RequestResultType.InvalidRequest:
                        return tr._("Ungültige Anfrage.");

                    case RequestResultType.InvalidToken:
                        return tr._("Ungültiges Token.");

                    case RequestResultType.PermissionDenied:
                        return tr._("Zugriff verweigert!");

                    case RequestResultType.MaxNumFieldsExceeded:
                        return tr._("Sie haben die maximal erlaubte Anzahl an Feldern erreicht.");

                    case RequestResultType.SecondFactorRequired:
                        return tr._("Zwei-Faktor-Authentifizierung erforderlich.");

                    // The sub-message itself is passed to tr._ as the whole text, unlike the other
                    // cases, which pass a fixed sentence.
                    case RequestResultType.ErrorMessage:
                        return tr._(m_message);

                    case RequestResultType.MailSignInvalidCertificate:
                        return tr._("Ungültiges Zertifiktspaar zum Signieren von E-Mails.");

                    case RequestResultType.MailSignError:
                        return tr._("Fehler beim Signieren der E-Mail.");

                    case RequestResultType.MailSignExpired:
                        return tr._("Das Zertifikat zur Signierung von E-Mails ist abgelaufen.");

                    // Any type with no case lands here, InternalError included. Format g gives the
                    // enum name, so type InternalError with code 5 ends in (InternalError/5).
                    default:
                        return tr._("Operation fehlgeschlagen ({0}/{1})!", m_type.ToString("g"), m_code);
                }
            }
        }

        /// <summary>
        /// The error type
        /// </summary>
        public RequestResultType Type {
            get {
                return m_type;
            }
        }

        /// <summary>
        /// The code for the error
        /// </summary>
        public int Code {
            // Shown to the user only by the default branch of Message.
            get {
                return m_code;
            }
        }

        /// <summary>
        /// A submessage
        /// </summary>
        public String SubMessage {
            // Unlike Message, returns the raw text given to the constructor, which may be null.
            get {
                return m_message;
            }
        }

        public bool IsInternalError {
            get {
                switch(Type)
                {
                    // InternalError always counts as internal.
                    case RequestResultType.InternalError:
                        return true;

                    // Only these eleven user-resolvable conflicts (name clashes, a non-empty
                    // folder, a bad query and the lock states) return false.
                    case RequestResultType.InvalidName:
                    case RequestResultType.FileExists:
                    case RequestResultType.FolderExists:
                    case RequestResultType.FieldExists:
                    case RequestResultType.FieldGroupExists:
                    case RequestResultType.NotEmpty:
                    case RequestResultType.InvalidQuery:
                    case RequestResultType.AlreadyLocked:
                    case RequestResultType.NotOwnLock:
                    case RequestResultType.NotLocked:
                    case RequestResultType.LinkExists:
                        return false;

                    // Every unlisted type falls here, so for example DiscQuotaExceeded or
                    // PermissionDenied counts as internal, as would a type added to the enum until
                    // it is listed above.
                    default:
                        return true;
                }
            }
        }
    }
}
