/*
 * Defines the exceptions for failed BAF requests. BAFException carries a RequestResultType, a
 * numeric code and an optional sub-message, and builds Message from the type, passing the code and
 * sub-message to tr._ where the text has placeholders. BAFInitException handles failed
 * initialization: it fixes the base type at InitializeError and picks its Message from a separate
 * InitializeResultType taken from the InitializeResult. IsInternalError lets callers set DB, DMS
 * and Lucene failures apart from the rest.
 */
using System;
using MelnoTec.Common;
using MelnoTec.BAF.Connection.ServerV1;

namespace MelnoTec.BAF.Connection
{
    public class BAFException : Exception
    {
        /// <summary>
        /// Protected so that BAFInitException can include it in its fallback message.
        /// </summary>
        protected int m_code;
        private string m_message;
        private RequestResultType m_type;

        /// <summary>
        /// Leaves type, code and message at their defaults, so Message falls to whichever case
        /// matches the default RequestResultType value.
        /// </summary>
        public BAFException()
        {

        }

        /// <summary>
        /// The base message passed here is hidden by the Message override, so it never shows
        /// through that property.
        /// </summary>
        public BAFException(RequestResultType type, int code, string message = null, Exception innerException = null)
            : base("ERPException", innerException)
        {
            m_type = type;
            m_code = code;
            m_message = message;
        }

        /// <summary>
        /// Cases with placeholders supply m_code and/or m_message as arguments: DMSError gets both,
        /// while ItemLocked and NotCreateRootDir get only m_message. Ok yields an empty string.
        /// </summary>
        public override string Message
        {
            get
            {
                switch (m_type)
                {
                    case RequestResultType.Ok:
                        return "";
                    case RequestResultType.InitializeError:
                        return tr._("Initialisierung fehlgeschlagen.");
                    case RequestResultType.NotInitialized:
                        return tr._("Die Verbindung wurde nicht initialisiert.");
                    case RequestResultType.InvalidId:
                        return tr._("Die übergebene ID ist ungültig!");
                    case RequestResultType.InvalidData:
                        return tr._("Ungültige Daten erhalten!");
                    case RequestResultType.NotAuthenticated:
                        return tr._("Keine Session gefunden.");
                    case RequestResultType.DMSError:
                        return tr._("DMS Operation fehlgeschlagen ({0}/{1}).", m_code, m_message);
                    case RequestResultType.ItemLocked:
                        return tr._("Der Datensatz ist von '{0}' gesperrt!", m_message);
                    case RequestResultType.NotLocked:
                        return tr._("Der Datensatz wurde nicht gesperrt!");
                    case RequestResultType.PermissionDenied:
                        return tr._("Zugriff verweigert!");
                    case RequestResultType.InvalidResource:
                        return tr._("Ungültige Ressource!");
                    case RequestResultType.PackageNotLicensed:
                        return tr._("Anwendung nicht lizensiert!");
                    case RequestResultType.InvalidApplicationPackage:
                        return tr._("Ungültiges Anwendungspaket!");
                    case RequestResultType.ActiveInstallation:
                        return tr._("Eine Installation wird gerade ausgeführt!");
                    case RequestResultType.InvalidApplication:
                        return tr._("Ungültige Anwendung!");
                    case RequestResultType.NotCreateRootDir:
                        return tr._("Das Anwendungsstammverzeichnis '{0}' konnte nicht angelegt werden.", m_message);
                    case RequestResultType.RootDirNotEmpty:
                        return tr._("Das Basisverzeichnis der Anwendung ist nicht leer.");
                    case RequestResultType.RootDirCredentialsMissing:
                        return tr._("Sie besitzen nicht die erforderlichen Berechtigungen für das Basisverzeichnis.\nErforderlich sind:\n  - Verzeichnisinhalt anzeigen\n  - Anlegen");
                    case RequestResultType.SecondFactorRequired:
                        // Both here and in the default case, the variant without the extra
                        // placeholder is chosen when m_message is null or empty.
                        if(String.IsNullOrEmpty (m_message))
                            return tr._ ("Zwei-Faktor-Authentifizierung erforderlich.");
                        return tr._("Zwei-Faktor-Authentifizierung erforderlich ({0}).", m_message);
                    // Example: type DBError, code 5 and no message give the arguments "DBError"
                    // and 5. Format "g" yields the enum member name, or the number when the value
                    // has no name.
                    default:
                        if (String.IsNullOrEmpty (m_message))
                            return tr._ ("Operation fehlgeschlagen ({0}/{1})!", m_type.ToString ("g"), m_code);
                        return tr._("Operation fehlgeschlagen ({0}/{1}/{2})!", m_type.ToString ("g"), m_code, m_message);
                }
            }
        }

        public RequestResultType Type => m_type;

        public int Code => m_code;

        public string SubMessage => m_message;

        /// <summary>
        /// True only for DBError, DMSError and LuceneError; always false for BAFInitException,
        /// whose base type is InitializeError.
        /// </summary>
        public bool IsInternalError
        {
            get {
                switch (m_type)
                {
                case RequestResultType.DBError:
                case RequestResultType.DMSError:
                case RequestResultType.LuceneError:
                    return true;
                }

                return false;
            }
        }
    }


    public class BAFInitException : BAFException {
        /// <summary>
        /// Separate from the private base field of the same name, so Type still reports
        /// InitializeError.
        /// </summary>
        private InitializeResultType m_type;

        /// <summary>
        /// The cast keeps the numeric value, so res.Result maps to the InitializeResultType member
        /// with the same number.
        /// </summary>
        internal BAFInitException(InitializeResult res, int code, string message, Exception innerException = null)
            : base(RequestResultType.InitializeError, code, message, innerException)
        {
            m_type = (InitializeResultType)res.Result;
        }


        /// <summary>
        /// Replaces the base text entirely; the fallback shows the init type name and the code, but
        /// not SubMessage.
        /// </summary>
        public override string Message {
            get {
                switch (m_type)
                {
                    case InitializeResultType.AlreadyInitialized:
                        return tr._ ("Es existiert bereits eine Verbindung.");

                    case InitializeResultType.InvalidClientVersion:
                        return tr._ ("Nicht unterstützte ERP-Serverversion festgestellt.\nBitte aktualisieren Sie Ihren Client, um sich mit diesem ERP-Server oder Cloudkonto zu verbinden. Sie können MelveVo weiterhin verwenden.");

                    case InitializeResultType.PermissionDenied:
                        return tr._ ("Zugriff verweigert.");

                    case InitializeResultType.InvalidAPIKey:
                        return tr._("Der verwendete API-Schlüssel wird nicht vom Server akzeptiert.");

                    case InitializeResultType.InvalidAPIKeyChallenge:
                        return tr._("API-Schlüsselidentifikation war nicht eindeutig.");

                    default:
                        return tr._ ("Operation fehlgeschlagen ({0}/{1})!", m_type.ToString ("g"), m_code);
                }
            }
        }
    }
}
