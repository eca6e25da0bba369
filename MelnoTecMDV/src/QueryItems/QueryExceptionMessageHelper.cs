using MelnoTec.Common;

namespace TorroNix.QueryItems
{
    /// <summary>
    /// The text shown for an invalid search query: the error codes of the search expression parser
    /// (SearchException.Code, also a server's query error code) with the detail the parser handed
    /// along (the character or the part of the query).
    /// </summary>
    internal static class QueryExceptionMessageHelper
    {
        /// <summary>
        /// Only the listed codes get a fixed message. The detail is shown only by the messages with
        /// a '{0}' placeholder; the others ignore it.
        /// </summary>
        public static string GetMessage(int code, string detail)
        {
            switch (code)
            {
                case -55:
                    return tr._("Eine UND-Verknüpfung ohne Suchbegriffe.");
                case -56:
                    return tr._("Eine ODER-Verknüpfung ohne Suchbegriffe.");
                case -201:
                    return tr._("Vor dem Doppelpunkt muss ein Feldname stehen.");
                case -203:
                    return tr._("Der Suchwert enthält einen weiteren Doppelpunkt.");
                case -204:
                    return tr._("Ein Ausdruck in Klammern oder Anführungszeichen steht innerhalb eines Wortes.");
                case -205:
                    return tr._("Das Zeichen '{0}' ist hier nicht erlaubt.", detail);
                case -207:
                    return tr._("Die Zeichen '*' und '$' sind in einer Wortgruppe nicht erlaubt.");
                case -208:
                    return tr._("Vor dem Anführungszeichen steht das Zeichen '{0}'.", detail);
                case -209:
                    return tr._("Nach dem Anführungszeichen steht das Zeichen '{0}'.", detail);
                case -210:
                    return tr._("Zu einer schließenden Klammer fehlt die öffnende Klammer.");
                case -211:
                    return tr._("Zu einer öffnenden Klammer fehlt die schließende Klammer.");
                case -212:
                    return tr._("Ein Feld kann nur mit einem einfachen Wert verglichen werden.");
                case -213:
                    return tr._("Das Feld '{0}' ist unbekannt.", detail);
                case -217:
                    return tr._("Eine Suche nur mit einer Verneinung ist nicht möglich.");
                case -220:
                    return tr._("Zu einem Anführungszeichen fehlt das schließende Anführungszeichen.");
                case -221:
                    return tr._("Vor dem Doppelpunkt fehlt der Feldname.");
                case -222:
                    return tr._("Nach dem Doppelpunkt fehlt der Suchwert.");
                case -223:
                    return tr._("Ein Suchbegriff muss mit einem Buchstaben oder einer Ziffer beginnen.");
                case -224:
                    return tr._("Ein Suchbegriff darf nicht mit '*' beginnen oder enden.");
                default:
                    // Other codes (a server's own) carry their reason in the detail.
                    return string.IsNullOrEmpty(detail) ? tr._("Die Suchanfrage entspricht nicht den Abfrageregeln!") : detail;
            }
        }
    }
}
