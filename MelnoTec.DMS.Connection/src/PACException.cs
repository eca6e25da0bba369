/*
 * Wraps failures from the PAC library as DMSException instances with two levels of classification.
 * The first constructor maps the PAC error kind through TypeFromError into a public
 * RequestResultType. Kinds with no counterpart become InternalError, and only for those does
 * IntTypeFromError keep a finer PACErrorType in m_intType; otherwise m_intType is None. The other
 * two constructors let callers raise the exception directly, either with a RequestResultType or
 * with a PACErrorType that forces InternalError. ToString reads both levels: non-internal results
 * use the base text, and internal ones get a localized German message chosen by m_intType.
 */
using System;
using static MelnoTec.Common.tr;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.DMS.PAC;

namespace MelnoTec.DMS.Connection
{
    /// <summary>
    ///     Exception class used to wrap exceptions generated in the PAC library.
    /// </summary>
    public class PACException : DMSException
    {
        /// <summary>
        ///     Error types
        /// </summary>
        public enum PACErrorType
        {
            /// <summary>
            ///     No error
            /// </summary>
            None,

            /// <summary>
            ///     Generic error
            /// </summary>
            Failed,

            /// <summary>
            ///     Filename invalid
            /// </summary>
            InvalidFileName,

            /// <summary>
            ///     File does not exist
            /// </summary>
            FileNotExists,

            /// <summary>
            ///     Invalid password
            /// </summary>
            InvalidPassword,

            /// <summary>
            ///     File invalid
            /// </summary>
            InvalidFile,

            /// <summary>
            ///     File format too new
            /// </summary>
            FileVersionTooNew,

            /// <summary>
            ///     File format too old
            /// </summary>
            FileVersionTooOld,

            /// <summary>
            ///     File wasn't closed with last use - recoverable
            /// </summary>
            NotClosedRecoverable,

            /// <summary>
            ///     File wasn't closed with last use - not recoverable
            /// </summary>
            NotClosedNotRecoverable,

            /// <summary>
            ///     File wasn't closed with last use - data corrupted
            /// </summary>
            NotClosedDataCorrupted,

            /// <summary>
            ///     File already open
            /// </summary>
            AlreadyOpen,

            /// <summary>
            ///     Cannot write file
            /// </summary>
            WriteError,

            /// <summary>
            ///     Cannot write file structure (bad disk?)
            /// </summary>
            SaveError,

            /// <summary>
            ///     Closing a file that wasn't open
            /// </summary>
            NotOpen,

            /// <summary>
            ///     File has no journal file
            /// </summary>
            NoJournal,

            /// <summary>
            ///     cannot save because of quota
            /// </summary>
            DiscQuotaExceeded,

            /// <summary>
            ///     The DMS-Repository needs to be upgraded.
            /// </summary>
            NeedsUpgrade,

            /// <summary>
            ///     The DMS-Repository wasn't closed properly because someone used a different version of MelveVo.
            /// </summary>
            NotClosedWrongVersion,

            /// <summary>
            ///     Unable to create a backup. Maybe insufficient disk space available.
            /// </summary>
            FailedBackup,

            /// <summary>
            ///     Recovery data is invalid and unable to proceed.
            /// </summary>
            InvalidRecoveryData
        }

        /// <summary>
        /// Finer classification that only matters when the base Type is InternalError. Each
        /// constructor leaves it None whenever the base Type is anything other than InternalError.
        /// </summary>
        private PACErrorType m_intType;

        /// <summary>
        ///     Initializes a new instance of the <see cref="PACException" /> class.
        /// </summary>
        internal PACException(PacException ex, DMSConnection connection = null)
            : base(TypeFromError(ex.Type), ex.Id, ex.Message, connection, ex)
        {
            // ex.Type is mapped twice. TypeFromError above picks the public result, and
            // IntTypeFromError repeats that mapping to decide whether a detailed internal kind is
            // needed. Example: a PAC InvalidPassword has no case in TypeFromError, so the base
            // Type is InternalError and m_intType becomes InvalidPassword. A PAC NotLocked maps to
            // RequestResultType.NotLocked, so m_intType stays None.
            m_intType = IntTypeFromError(ex.Type);
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="PACException" /> class.
        /// </summary>
        internal PACException(RequestResultType mainType, int code, DMSConnection connection,
            string message = null)
            : base(mainType, code, message, connection, null)
        {
            // No internal kind is kept here. If mainType is InternalError, ToString reaches the
            // switch with None and shows the generic message with Code.
            m_intType = PACErrorType.None;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="PACException" /> class.
        /// </summary>
        internal PACException(PACErrorType mainType, int code, DMSConnection connection,
            string message = null)
            : base(RequestResultType.InternalError, code, message, connection, null)
        {
            // The base Type is forced to InternalError so that ToString always picks its message
            // from mainType.
            m_intType = mainType;
        }

        /// <summary>
        ///     Gets the internal error type.
        /// </summary>
        public PACErrorType InternalType => m_intType;

        /// <summary>
        ///     Converts to string.
        /// </summary>
        /// <returns>
        ///     A <see cref="T:System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // Results with a public RequestResultType already describe themselves, so only
            // InternalError uses the internal kind below.
            if (Type != RequestResultType.InternalError)
            {
                return base.ToString();
            }

            // Each case returns text passed through the translation helper _. Cases with {0} pass
            // SubMessage as the argument for the file name or detail. Kinds without a case here,
            // such as None, Failed, NotClosedRecoverable, AlreadyOpen or NoJournal, fall to the
            // default message.
            switch (m_intType)
            {
                case PACErrorType.InvalidFileName:
                    return _("Ungültiger DMS-Repository Dateiname!");

                case PACErrorType.FileNotExists:
                    return _("DMS-Repository '{0}' existiert nicht!", SubMessage);

                case PACErrorType.InvalidPassword:
                    return _("Ungültiges Kennwort!");

                case PACErrorType.FileVersionTooNew:
                    return _("Das DMS-Repository wurde mit einer neueren Version von MelveVo erzeugt!");

                case PACErrorType.FileVersionTooOld:
                    return _(
                        "Das DMS-Repository wurde mit einer nicht mehr unterstützten Version von MelveVo erzeugt!");

                case PACErrorType.InvalidFile:
                    return _("Ungültige Datei '{0}'!", SubMessage);

                case PACErrorType.WriteError:
                    return _("Fehler beim Schreiben: {0}", SubMessage);

                case PACErrorType.NotClosedNotRecoverable:
                    return _(
                        "Die Datei '{0}' wurde nicht ordnungsgemäß geschlossen!\nWiederherstellung nicht möglich, da keine Wiederherstellungsdaten gefunden wurden.", SubMessage);

                // An empty or null SubMessage selects the variant without the quoted '{0}' file
                // name, so no empty quotes appear in the text.
                case PACErrorType.NotClosedWrongVersion:
                    return string.IsNullOrEmpty(SubMessage)
                        ? _(
                            "Die Datei wurde von einer früheren Version von MelveVo nicht ordnungsgemäß geschlossen!\nÖffnen Sie die Datei in der früheren Version von MelveVo für eine Wiederherstellung.")
                        : _(
                            "Die Datei '{0}' wurde von einer früheren Version von MelveVo nicht ordnungsgemäß geschlossen!\nÖffnen Sie die Datei in der früheren Version von MelveVo für eine Wiederherstellung.", SubMessage);

                // NeedsUpgrade and FailedBackup always insert SubMessage, so an empty SubMessage
                // leaves empty quotes in their text.
                case PACErrorType.NeedsUpgrade:
                    return _("Die Datei '{0}' wurde von einer früheren Version von MelveVo erstellt!", SubMessage);

                case PACErrorType.FailedBackup:
                    return _("Die Sicherungskopie '{0}' konnte nicht erstellt werden!", SubMessage);

                default:
                    // Type is always InternalError in this branch. For code 42 the arguments are
                    // "InternalError" and 42, giving text like Operation fehlgeschlagen
                    // (InternalError/42)!.
                    return _("Operation fehlgeschlagen ({0}/{1})!", Type.ToString("g"), Code);
            }
        }

        /// <summary>
        /// Maps PAC error kinds that have a public equivalent onto RequestResultType, mostly name
        /// for name. Anything else, including open-file and journal problems, becomes
        /// InternalError, which tells IntTypeFromError and ToString to use the finer PACErrorType.
        /// </summary>
        private static RequestResultType TypeFromError(PacErrorType type)
        {
            switch (type)
            {
                case PacErrorType.AlreadyLocked:
                    return RequestResultType.AlreadyLocked;

                case PacErrorType.BgJobStarted:
                    return RequestResultType.BgJobStarted;

                case PacErrorType.DataCorrupted:
                    return RequestResultType.DataCorrupted;

                case PacErrorType.FavoriteExists:
                    return RequestResultType.FavoriteExists;

                case PacErrorType.FieldExists:
                    return RequestResultType.FieldExists;

                case PacErrorType.FieldGroupExists:
                    return RequestResultType.FieldGroupExists;

                case PacErrorType.FieldNotExists:
                    return RequestResultType.FieldNotExists;

                case PacErrorType.FileExists:
                    return RequestResultType.FileExists;

                case PacErrorType.LinkExists:
                    return RequestResultType.LinkExists;

                case PacErrorType.FileIsArchived:
                    return RequestResultType.FileIsArchived;

                case PacErrorType.FolderExists:
                    return RequestResultType.FolderExists;

                case PacErrorType.InvalidId:
                    return RequestResultType.InvalidId;

                case PacErrorType.InvalidName:
                    return RequestResultType.InvalidName;

                case PacErrorType.InvalidFile:
                    return RequestResultType.InvalidFile;

                case PacErrorType.InvalidParent:
                    return RequestResultType.InvalidParent;

                case PacErrorType.InvalidQuery:
                    return RequestResultType.InvalidQuery;

                case PacErrorType.InvalidVersion:
                    return RequestResultType.InvalidVersion;

                case PacErrorType.NotCopyFile:
                    return RequestResultType.NotCopyFile;

                case PacErrorType.NotCreateFolder:
                    return RequestResultType.NotCreateFolder;

                case PacErrorType.NotEmpty:
                    return RequestResultType.NotEmpty;

                case PacErrorType.NotExists:
                    return RequestResultType.NotExists;

                case PacErrorType.NotLocked:
                    return RequestResultType.NotLocked;

                case PacErrorType.NotOwnLock:
                    return RequestResultType.NotOwnLock;

                case PacErrorType.LockError:
                    return RequestResultType.LockError;

                case PacErrorType.ReadOnly:
                    return RequestResultType.ReadOnly;

                case PacErrorType.VersionExists:
                    return RequestResultType.VersionExists;

                case PacErrorType.DiscQuotaExceeded:
                    return RequestResultType.DiscQuotaExceeded;

                // Two kinds change name in the mapping: a linked file is reported as a grouped
                // file, and an invalid subfile link below is reported as invalid group data.
                case PacErrorType.FileIsLinked:
                    return RequestResultType.FileIsGrouped;

                case PacErrorType.InvalidSubfileLink:
                    return RequestResultType.InvalidGroupData;

                // This default is what makes a kind internal. Adding a case here takes that kind
                // out of IntTypeFromError's switch, because that method checks this result first.
                default:
                    return RequestResultType.InternalError;
            }
        }

        /// <summary>
        /// Gives the internal kind for a PAC error, but only for errors that TypeFromError leaves
        /// as InternalError, so the two methods must stay consistent.
        /// </summary>
        private static PACErrorType IntTypeFromError(PacErrorType type)
        {
            // Example: PAC DiscQuotaExceeded and InvalidFile both have public results in
            // TypeFromError, so this returns None for them before the switch below is consulted.
            if (TypeFromError(type) != RequestResultType.InternalError)
            {
                return PACErrorType.None;
            }

            switch (type)
            {
                case PacErrorType.InvalidFileName:
                    return PACErrorType.InvalidFileName;

                case PacErrorType.FileNotExists:
                    return PACErrorType.FileNotExists;

                case PacErrorType.InvalidPassword:
                    return PACErrorType.InvalidPassword;

                case PacErrorType.InvalidFile:
                    return PACErrorType.InvalidFile;

                case PacErrorType.FileVersionTooNew:
                    return PACErrorType.FileVersionTooNew;

                case PacErrorType.FileVersionTooOld:
                    return PACErrorType.FileVersionTooOld;

                case PacErrorType.NotClosedRecoverable:
                    return PACErrorType.NotClosedRecoverable;

                case PacErrorType.NotClosedNotRecoverable:
                    return PACErrorType.NotClosedNotRecoverable;

                case PacErrorType.NotClosedDataCorrupted:
                    return PACErrorType.NotClosedDataCorrupted;

                case PacErrorType.AlreadyOpen:
                    return PACErrorType.AlreadyOpen;

                case PacErrorType.WriteError:
                    return PACErrorType.WriteError;

                case PacErrorType.SaveError:
                    return PACErrorType.SaveError;

                case PacErrorType.NotOpen:
                    return PACErrorType.NotOpen;

                case PacErrorType.NoJournal:
                    return PACErrorType.NoJournal;

                case PacErrorType.DiscQuotaExceeded:
                    return PACErrorType.DiscQuotaExceeded;

                case PacErrorType.NotClosedWrongVersion:
                    return PACErrorType.NotClosedWrongVersion;

                case PacErrorType.NeedsUpgrade:
                    return PACErrorType.NeedsUpgrade;

                case PacErrorType.FailedBackup:
                    return PACErrorType.FailedBackup;

                // Unlisted internal PAC kinds become the generic Failed, which ToString shows with
                // the default message.
                default:
                    return PACErrorType.Failed;
            }
        }
    }
}
