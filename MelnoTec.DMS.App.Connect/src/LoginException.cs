namespace MelnoTec.DMS.App.Connect
{
    using System;
    using System.ServiceModel;

    /// <summary>
    /// Beschreibt einen Fehler während des Logins.
    /// </summary>
    public class LoginException : Exception
    {
        long code;
        string secondFactorKey;
        LoginErrorType type;

        /// <summary>
        /// Konstruktor für die Portabilitätsklasse.
        /// </summary>
        /// <param name="ex">Ausnahme, die die Basis der Portierung ist.</param>
        internal LoginException(MelnoTec.DMS.Connection.DMSLoginException ex)
            : base(ex.Message, ex)
        {
            // Type is mapped to the app-level enum while Code keeps the raw connection value, so
            // the two can differ numerically.
            type = TypeConversions.ToAppAPI(ex.Type);
            // Code is the numeric value of the connection-layer error type, widened to long, so it
            // always matches the type the exception was built from.
            code = (int)(ex.Type);
            // When the server sent no second-factor info, the key stays null instead of throwing.
            secondFactorKey = ex.SecondFactorInfo?.Key;
        }

        /// <summary>
        /// Konstruktor für einen Login Fehler.
        /// </summary>
        /// <param name="type">Der Typ des Fehlers.</param>
        /// <param name="code">Der Ausnahmecode.</param>
        /// <param name="message">Die Ausnahmenachricht.</param>
        /// <param name="tfaKey">Der Schlüssel, für die Anmeldung der weiteren Schritte nach der Authentifizierung.</param>
        /// <param name="innerException">Innere Ausnahme.</param>
        public LoginException(LoginErrorType type, long code, string message, string tfaKey, Exception innerException = null)
            : base(message, innerException)
        {
            // This constructor takes type and code separately and does not check that they agree.
            this.type = type;
            this.code = code;
            this.secondFactorKey = tfaKey;
        }

        /// <summary>
        /// Der Typ des Fehlers, der aufgetreten ist.
        /// </summary>
        public LoginErrorType Type 
        {
            get { return type; }
        }

        /// <summary>
        /// Der Code des Fehlers.
        /// </summary>
        public long Code
        {
            get { return code; }
        }

        /// <summary>
        /// Schlüssel, der für die Anmeldungsvervollständigung für die nächste Stufe benötigt wird.
        /// </summary>
        public string SecondFactorKey
        {
            get { return secondFactorKey; }
        }
    }
}
