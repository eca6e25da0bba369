/*
 * Carries a PAC error as a category (PacErrorType), a numeric id and an optional detail string,
 * and turns them into a German user message. Both constructors store the values as given, except
 * that a null or empty detail becomes String.Empty, so SubMsg and Message never see null.
 * IsInternalError splits the categories into a fixed group reported as not internal and everything
 * else. Message picks a text per category and fills in the detail string or, for some categories,
 * the id.
 */
using System;
using MelnoTec.Common;

namespace MelnoTec.DMS.PAC
{
    public class PacException : Exception
    {
        /// <summary>
        /// Chooses the text in Message and the answer of IsInternalError.
        /// </summary>
        private PacErrorType	m_type;
        /// <summary>
        /// Numeric code that appears only in the DataCorrupted text and in the fallback text.
        /// </summary>
        private Int32			m_id;
        /// <summary>
        /// Detail text filled into several messages; kept non-null by both constructors.
        /// </summary>
        private String			m_subMsg;

        /// <summary>
        /// Leaves the detail empty, so messages that format {0} with it show nothing in that place.
        /// </summary>
        public PacException ( Int32 id, PacErrorType type )
        {
            m_id = id;
            m_type = type;
            m_subMsg = String.Empty;
        }

        public PacException (
            Int32		id,
            PacErrorType type,
            String	subMsg )
        {
            m_id = id;
            m_type = type;
            // Normalising here lets Message test only for empty, not for null, in the InvalidQuery
            // case.
            m_subMsg = String.IsNullOrEmpty ( subMsg ) ? String.Empty : subMsg;
        }

        public PacErrorType Type
        {
            get
            {
                return m_type;
            }
        }

        public Int32 Id
        {
            get
            {
                return m_id;
            }
        }

        public String SubMsg
        {
            get
            {
                return m_subMsg;
            }
        }

        /// <summary>
        /// Any category not named below, including InvalidFileName, FileNotExists, DataCorrupted,
        /// WriteError and all unlisted values, counts as internal.
        /// </summary>
        public Boolean IsInternalError
        {
            get
            {
                switch ( m_type )
                {
                case PacErrorType.InvalidPassword:
                case PacErrorType.FileVersionTooNew:
                case PacErrorType.FileVersionTooOld:
                case PacErrorType.InvalidFile:
                case PacErrorType.InvalidName:
                case PacErrorType.FileExists:
                case PacErrorType.FolderExists:
                case PacErrorType.FieldExists:
                case PacErrorType.FieldGroupExists:
                case PacErrorType.LinkExists:
                case PacErrorType.NotEmpty:
                case PacErrorType.InvalidQuery:
                    return false;

                default:
                    return true;
                }
            }
        }

        public override String Message
        {
            get
            {
                // Categories without their own case reach the default branch, so a newly added
                // PacErrorType still yields a message instead of an empty string.
                switch ( m_type )
                {
                case PacErrorType.InvalidFileName:
                    return tr._("Ungültiger Dateiname");

                case PacErrorType.FileNotExists:
                    return tr._("Die PAC-Datei {0} existiert nicht", m_subMsg);

                case PacErrorType.InvalidPassword:
                    return tr._("Ungültiges Passwort");

                case PacErrorType.FileVersionTooNew:
                    return tr._("Diese PAC-Datei wurde mit einer neueren Softwareversion erstellt");

                case PacErrorType.FileVersionTooOld:
                    return tr._("Diese PAC-Datei wurde mit einer älteren Softwareversion erstellt");

                case PacErrorType.InvalidFile:
                    return tr._("Die PAC-Datei {0} ist ungültig", m_subMsg);

                case PacErrorType.FileExists:
                    return tr._("Dei Datei existiert bereits");

                case PacErrorType.FolderExists:
                    return tr._("Der Zielordner existiert bereits");

                case PacErrorType.LinkExists:
                    return tr._("Die Quelle enthält einen Link mit Bezug auf den verweigerten Ordner/Datei");

                case PacErrorType.NotEmpty:
                    return tr._("Der Zielordner ist nicht leer");

                case PacErrorType.FieldExists:
                    return tr._("Das Datenfeld existiert bereits");

                case PacErrorType.FieldGroupExists:
                    return tr._("Die Datenfeldgruppe existiert bereits");

                case PacErrorType.InvalidQuery:
                    // Uses two separate texts so an empty detail does not leave a dangling colon
                    // at the end of the message.
                    if ( String.IsNullOrEmpty ( m_subMsg ) )
                    {
                        return tr._ ("Die Softwareversion unterstützt nicht die angeforderte Suche" );
                    }
                    else
                    {
                        return tr._ ("Die Softwareversion unterstützt nicht die angeforderte Suche: {0}", m_subMsg );
                    }


                case PacErrorType.InvalidName:
                    return tr._("Der Name ist ungültig");

                case PacErrorType.DataCorrupted:
                    // Formats the numeric id, not the detail string, into the text.
                    return tr._("Die PAC-Datei ist defekt ({0})", m_id);

                case PacErrorType.WriteError:
                    return tr._("Ein Schreibfehler ist aufgetreten ({0})", m_subMsg);

                case PacErrorType.FileIsArchived:
                    return tr._("Die Datei ist archiviert");

                case PacErrorType.VersionExists:
                    return tr._("Die Version existiert bereits");

                case PacErrorType.NotClosedDataCorrupted:
                    return tr._("Die PAC-Datei ist defekt ({0}, evtl. nicht korrekt geschlossen?)", m_subMsg);

                case PacErrorType.FailedBackup:
                    return tr._("Die PAC-Datei konnte nicht automatisch repariert werden. Die Backup-Datei wurde erzeugt unter <{0}>", m_subMsg);

                case PacErrorType.FileIsLinked:
                    return tr._("Die Datei ist mit einer anderen Datei verlinkt");

                case PacErrorType.AlreadyOpen:
                    return tr._( "Die Datei {0} ist bereits geöffnet", m_subMsg );

                default:
                    // ToString("g") gives the enum member name, or the plain number for a value
                    // with no name; for example type name WriteX with id 7 yields Typ<WriteX>
                    // Code<7>.
                    return tr._("Unbekannter PAC-Fehler Typ<{0}> Code<{1}>", m_type.ToString ( "g" ), m_id);
                }
            }
        }
    }
}
