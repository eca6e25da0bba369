/*
 * Reports a failed connection initialization through an InitializeResultType. Message maps that
 * type to a fixed German text passed to tr._, and Type exposes the raw value for callers that
 * branch on the result.
 */
using System;
using MelnoTec.Common;

namespace MelnoTec.ERP.Connection {
    /// <summary>
    /// Exception von Initialize()
    /// </summary>
    public class ERPInitializeException : Exception {
        /// <summary>
        /// The only input to Message; each constructor sets it once.
        /// </summary>
        private InitializeResultType m_type;

        /// <summary>
        /// Initialisierungs-Fehler
        /// </summary>
        /// <param name="type"></param>
        public ERPInitializeException(InitializeResultType type) {
            m_type = type;
        }
        /// <summary>
        /// Initialisierungs-Fehler, der aus einem anderen Fehler resultiert
        /// </summary>
        /// <param name="type"></param>
        /// <param name="inner"></param>
        public ERPInitializeException(InitializeResultType type, Exception inner) : base("", inner) {
            m_type = type;
        }

        /// <summary>
        /// Ignores both the base message and the inner exception, so the text depends on m_type
        /// alone.
        /// </summary>
        public override string Message {
            get {
                switch (m_type) {
                    case InitializeResultType.AlreadyInitialized: return tr._("Verbindung bereits initialisiert.");
                    case InitializeResultType.InvalidClientVersion: return tr._("Nicht unterstützte Serverversion festgestellt.\nBitte aktualisieren Sie Ihren Client, um sich mit diesem Server oder Cloudkonto zu verbinden.");
                    case InitializeResultType.InternalError: return tr._("Interner Fehler.");
                    case InitializeResultType.PermissionDenied: return tr._("Zugriff verweigert.");
                    case InitializeResultType.InvalidAPIKey: return tr._("Der verwendete API Schlüssel wird nicht vom Server akzeptiert.");
                    case InitializeResultType.InvalidAPIKeyChallenge: return tr._("API Schlüsselidentifikation war nicht eindeutig.");
                    // Types without their own case get a generic text with the enum member name,
                    // or its number if the value is not defined in the enum.
                    default: return tr._("Aktion fehlgeschlagen ({0})!", m_type.ToString("g"));
                }
            }
        }
        /// <summary>
        /// Auftretender Fehlertyp
        /// </summary>
        public InitializeResultType Type { get { return m_type; } }
    }
}
