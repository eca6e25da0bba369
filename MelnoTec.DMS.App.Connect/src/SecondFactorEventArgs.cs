namespace MelnoTec.DMS.App.Connect
{
    using System;

    /// <summary>
    /// Wrapper für möglichen zweite Faktor, der die Initialisierung und
    /// Sammlung der Zweitfaktor ereignisbasiert macht.
    /// </summary>
    public class SecondFactorEventArgs : EventArgs
    {
        /// <summary>
        /// Fixed at construction; a handler cannot turn a code-entry prompt into an initial send
        /// request.
        /// </summary>
        readonly bool initial;
        string secondFactorCode;
        /// <summary>
        /// Nullable so that null can mean the handler made no decision, as distinct from an
        /// explicit true or false.
        /// </summary>
        bool? cancel;

        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="isInitial">True, wenn eine Anfrage zum Senden des 2FA-Codes ausgelöst werden soll.</param>
        public SecondFactorEventArgs(bool isInitial)
        {
            initial = isInitial;
        }

        /// <summary>
        /// Zeigt an, ob die Anfrage die Einsendung zum Senden
        /// des Zweitfaktorcodes ist. Wenn true, dann sollte das System
        /// zuerst den 2FA-Code initialisieren und verschicken.
        /// </summary>
        public bool IsInitial 
        {
            get { return initial; }
        }

        /// <summary>
        /// Zweiter Faktor-Code.
        /// </summary>
        public string Code
        {
            get { return secondFactorCode; }
            // Stored as given, with no trimming or format check; null and empty are accepted.
            set { secondFactorCode = value; }
        }

        /// <summary>
        /// Die Anmeldung kann abgebrochen werden, wenn der 2-FA-Code nicht
        /// richtig ist oder nicht verfügbar ist.
        /// </summary>
        public bool? Cancel 
        {
            get { return cancel; }
            set { cancel = value; }
        }
    }
}
