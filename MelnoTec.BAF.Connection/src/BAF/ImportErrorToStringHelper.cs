/*
 * Turns an import error type and its optional parameter dictionary into a German message passed
 * through tr._. Known types get fixed texts. Two of them insert the app name read from the
 * dictionary. Any other type falls through to a generic message that includes the type string
 * itself.
 */
using System.Collections.Generic;
using MelnoTec.Common;

namespace MelnoTec.BAF
{
    public class ImportErrorToStringHelper
    {
        /// <summary>
        /// Parameter keys a caller may put into the dictionary. ImportErrorToString reads only APP.
        /// </summary>
        public const string APP = "app";
        public const string COLUMN = "column";
        public const string TABLE = "table";
        public const string INTERFACE = "interface";
        public const string DIALOG = "dialog";
        public const string ACTION = "action";
        public const string PREFILTER = "prefilter";
        public const string FIELD = "field";
        public const string RULE = "rule";
        public const string VIEW = "view";
        public const string GROUP = "group";
        public const string PROFILE = "profile";
        public const string CONFIG = "config";
        public const string COUNTER = "counter";
        public const string NAME = "name";
        public const string LINE = "line";
        public const string VALUE = "value";
        public const string ERROR = "error";
        /// <summary>
        /// Matching is exact and case-sensitive. A null Type matches no case and reaches default.
        /// </summary>
        public static string ImportErrorToString(string Type, IReadOnlyDictionary<string, string> para)
        {
            switch (Type)
            {
                case "ApplicationInEditMode":
                    return tr._("Sie können die Anwendung nicht aktualisieren, wenn Sie das Entwicklungsrecht haben.");

                case "IncompatiblePackage":
                    return tr._("Dieses Paket ist nicht kompatibel zu der aktuell installierten Version.");

                case "InvalidPackageSignature":
                    return tr._("Die Signatur des Pakes konnte nicht verifiziert werden.");

                case "InvalidPackageFile":
                    return tr._("Das Paket enthält ungültige Dateien.");

                case "PackageFileMissing":
                    return tr._("Das Paket ist nicht vollständig.");

                case "CurrentVersionInstalled":
                    // If para is null or has no "app" key, GetParam supplies its placeholder, so a
                    // message is still produced.
                    return tr._("Die Anwendung '{0}' ist bereits in der aktuellen Version installiert.", GetParam(APP, para));

                case "NewerVersionInstalled":
                    return tr._("Die Anwendung '{0}' ist bereits in einer neueren Version installiert.", GetParam(APP, para));
                // Only the literal "Unknown" gets the message without a type. Any other unmatched
                // value, e.g. "Foo", is inserted as {0} of the default message.
                case "Unknown": return tr._("Unbekannter Fehler.");
                default:
                    return tr._("Unbekannter Fehler, Typ: {0}", Type);
            }
        }

        private static string GetParam(string param, IReadOnlyDictionary<string, string> parameter)
        {
            // A null dictionary and a missing key both give the placeholder. A key that is present
            // but mapped to null returns null.
            if (parameter != null && parameter.ContainsKey(param))
            {
                return parameter[param];
            }

            return "<" + tr._("Unbekannt") + ">";
        }

    }
}
