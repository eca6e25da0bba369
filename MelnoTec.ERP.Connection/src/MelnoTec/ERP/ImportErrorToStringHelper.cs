/*
 * Turns an import error code and its named parameters into a German user message.
 * ImportErrorToString picks a message template by matching the code against fixed case labels. For
 * each placeholder it fetches a value from the dictionary through GetParam, using the key
 * constants declared at the top. The template and values are handed to tr._ and its result is
 * returned. A null dictionary or a missing parameter does not throw, because GetParam supplies a
 * bracketed placeholder instead. A code that matches no label still produces a message that
 * carries the code.
 */
using System.Collections.Generic;
using MelnoTec.Common;

namespace MelnoTec.ERP
{
    public class ImportErrorToStringHelper
    {
        /// <summary>
        /// These are the dictionary keys read from para. Each case reads only the keys its message
        /// uses; for example, ColumnNotFound reads COLUMN and TABLE.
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
        /// <summary>
        /// NAME holds the offending name in the DuplicateName and InvalidName cases. The entity
        /// that name lives in comes from its own key, such as TABLE, DIALOG or INTERFACE.
        /// </summary>
        public const string NAME = "name";
        /// <summary>
        /// LINE and VALUE are read only by DataInvalidLineCount and DataInvliadValue.
        /// </summary>
        public const string LINE = "line";
        public const string VALUE = "value";
        /// <summary>
        /// ERROR is optional: only DialogInvalidLayout reads it, and only when it is present.
        /// </summary>
        public const string ERROR = "error";


        /// <summary>
        /// Type is compared ordinally and case-sensitively with the labels, so "tablenotfound"
        /// falls through to default, and so does a null Type. para may be null or may lack keys.
        /// Example: "TableNotFound" with para {table: "Orders"} passes Orders as the value for
        /// '{0}'. With para null, the bracketed unknown placeholder from GetParam is passed
        /// instead.
        /// </summary>
        public static string ImportErrorToString(string Type, IReadOnlyDictionary<string, string> para)
        {
            switch (Type)
            {
#region Error

                // Codes whose templates have no placeholders ignore para entirely.
                case "ApplicationInEditMode":
                        return tr._("Sie können die Anwendung nicht aktualisieren, wenn Sie das Entwicklungsrecht haben.");

                case "IncompatiblePackage":
                        return tr._("Dieses Paket ist nicht kompatibel zu der aktuell installierten Version.");

                case "AppNameConflict":
                        return tr._("Es existiert bereits eine Anwendung mit dem internen Namen '{0}'.", GetParam(APP, para));

                case "ColumnNotFound":
                        // Argument order follows the placeholders, with the column first and the
                        // table second. Swapping the GetParam calls would swap the names in the
                        // message.
                        return tr._("Die Tabellenspalte '{0}' der Tabelle '{1}' wurde nicht gefunden.", GetParam(COLUMN,para), GetParam(TABLE,para));

                case "TableNotFound":
                        return tr._("Die Tabelle '{0}' wurde nicht gefunden.", GetParam(TABLE, para));

                case "InterfaceNotFound":
                        return tr._("Das Interface '{0}' wurde nicht gefunden.", GetParam(INTERFACE, para));

                case "ViewNotFound":
                        return tr._("Die Ansicht '{0}' wurde nicht gefunden.", GetParam(VIEW, para));

                case "DialogNotFound":
                        return tr._("Der Dialog '{0}' zur Tabelle '{1}' wurde nicht gefunden.", GetParam(DIALOG, para), GetParam(TABLE, para));

                // Both VirtualGroup codes take the role name from the GROUP key.
                case "VirtualGroupNotFound":
                        return tr._("Die Rolle '{0}' wurde nicht gefunden.", GetParam(GROUP, para));

                case "VirtualGroupNotFoundInApp":
                        return tr._("Die Rolle '{0}' wurde in der Anwendung '{1}' nicht gefunden.", GetParam(GROUP, para),GetParam(APP, para));

                case "CounterExists":
                        return tr._("Es existiert bereits ein Zähler mit dem Namen '{0}'.", GetParam(COUNTER,para));

                case "TableExists":
                        return tr._("Es existiert bereits eine Tabelle mit dem internen Namen '{0}'.", GetParam(TABLE, para));

                case "InterfaceExists":
                        return tr._("Es existiert bereits ein Interface mit dem internen Namen '{0}'.", GetParam(INTERFACE, para));

                case "ColumnExists":
                        return tr._("Es existiert bereits ein Spalte mit dem internen Namen '{0}'.", GetParam(COLUMN, para));

                // Labels must equal the incoming code character for character. Renaming any label,
                // SheduledActionExists for example, stops that code from matching and sends it to
                // default.
                case "SheduledActionExists":
                        return tr._("Es existiert bereits eine geplante Aufgabe '{0}' in der Anwendung '{1}'.", GetParam(ACTION, para),GetParam(APP, para));
                    
                case "VirtualGroupExists":
                        return tr._("Es existiert bereits eine Rolle '{0}' in der Anwendung '{1}'.", GetParam(GROUP, para), GetParam(APP, para));

                case "PermissionRuleExists":
                        return tr._("Es existiert bereits eine Berechtigungsregel '{0}' in der Anwendung '{1}'.", GetParam(RULE, para), GetParam(APP, para));

                case "FieldInTableExists":
                        return tr._("Es existiert bereits ein Feld mit dem internen Namen '{0}' in der Tabelle '{1}'.", GetParam(FIELD, para),GetParam(TABLE, para));

                case "FieldInInterfaceExists":
                        return tr._("Es existiert bereits ein Feld mit dem internen Namen '{0}' im Interface '{1}'.", GetParam(FIELD, para), GetParam(INTERFACE, para));

                case "ImportConfigExists":
                        return tr._("Es existiert bereits eine Exportkonfiguration mit dem internen Namen '{0}' in der Tabelle '{1}'.", GetParam(CONFIG, para), GetParam(TABLE, para));

                case "ExportConfigExists":
                        return tr._("Es existiert bereits eine Exportkonfiguration mit dem internen Namen '{0}' in der Tabelle '{1}'.", GetParam(CONFIG, para), GetParam(TABLE, para));

                case "ScanprofileExists":
                        return tr._("Es existiert bereits ein Scanprofil mit dem internen Namen '{0}' in der Tabelle '{1}'.", GetParam(PROFILE, para), GetParam(TABLE, para));

                case "ScanconfigExists":
                        return tr._("Es existiert bereits eine Scankonfiguration zu dem Feld mit dem internen Namen '{0}' in der Tabelle '{1}'.", GetParam(CONFIG, para), GetParam(TABLE, para));

                case "ActionInViewExists":
                        return tr._("Es existiert bereits eine Aktion zur Aktion '{0}' in der Ansicht '{1}'.", GetParam(ACTION, para), GetParam(VIEW, para));

                case "DialogExists":
                        return tr._("Es existiert bereits ein Dialog mit dem Namen '{0}' zu der Tabelle '{1}'.", GetParam(DIALOG, para), GetParam(TABLE, para));

                case "CurrentVersionInstalled":
                        return tr._("Die Anwendung '{0}' ist bereits in der aktuellen Version installiert.", GetParam(APP, para));

                case "NewerVersionInstalled":
                        return tr._("Die Anwendung '{0}' ist bereits in einer neueren Version installiert.", GetParam(APP, para));

                case "VirtaulGroupDuplicateName":
                        return tr._("Es gibt mehrere Rollen mit dem Namen '{0}'.", GetParam(NAME, para));

                case "ScheduledActionDuplicateName":
                        return tr._("Es gibt mehrere geplante Aufgaben mit dem Namen '{0}'.", GetParam(NAME, para));

                case "CounterDuplicateName":
                        return tr._("Es gibt mehrere Zähler mit dem Namen '{0}'.", GetParam(NAME, para));

                case "ViewGroupDuplicateName":
                        return tr._("Es gibt mehrere Ansichtsgruppen mit dem Namen '{0}'.", GetParam(NAME, para));

                case "ViewDuplicateName":
                        return tr._("Es gibt mehrere Ansichten mit dem Namen '{0}'.", GetParam(NAME, para));

                case "InterfaceDuplicateName":
                        return tr._("Es gibt mehrere externe Tabellen mit dem Namen '{0}'.", GetParam(NAME, para));

                // The Interface codes in this block read NAME for the interface or field name and
                // INTERFACE for the containing interface.
                case "InterfaceFieldDuplicateName":
                        return tr._("Es gibt mehrere Felder mit demNamen '{0}' in der externen Tabelle '{1}'.", GetParam(NAME, para), GetParam(INTERFACE, para));

                case "InterfaceInvalidName":
                        return tr._("Der interne Name der externen Tabelle '{0}' ist ungültig.", GetParam(NAME, para));

                case "InterfaceFieldInvalidName":
                        return tr._("Der interne Name des Feldes '{0}' in der externen Tabelle '{1}' ist ungültig.", GetParam(NAME, para), GetParam(INTERFACE, para));

                case "DialogDuplicateName":
                        return tr._("Es gibt mehrere Dialoge mit dem Namen '{0}'.", GetParam(NAME, para));

                case "DialogActionDuplicateName":
                        return tr._("Es gibt mehrere Aktionen mit dem Namen '{0}' im Dialog '{1}'.", GetParam(NAME, para), GetParam(DIALOG, para));

                case "DialogInvalidLayout":
                    // This is the only code with two templates. If para is null or has no ERROR
                    // entry, the short message is used; otherwise the ERROR text follows on a new
                    // line. para is checked for null first because ContainsKey on a null
                    // dictionary would throw, whereas GetParam accepts null.
                    if(para == null || !para.ContainsKey(ERROR))
                    { return tr._("Die Layout-Konfiguration im Dialog '{0}' ist ungültig.", GetParam(DIALOG, para)); }	                        
                    return tr._("Die Layout-Konfiguration im Dialog '{0}' ist ungültig:\n{1}", GetParam(DIALOG, para),GetParam(ERROR, para));

                case "DialogFieldDuplicateName":
                    return tr._("Es gibt mehrere Felder mit dem Namen '{0}' im Dialog '{1}'.", GetParam(NAME, para),GetParam(DIALOG, para));

                case "DialogConfigurationDuplicateKey":
                    // There are three placeholders, filled in order from NAME (configuration key),
                    // FIELD and DIALOG.
                    return tr._("Es gibt mehrere Konfigurationen mit dem Namen '{0}' im Feld '{1}' des Dialoges '{2}'.", GetParam(NAME, para), GetParam(FIELD, para), GetParam(DIALOG, para));

                case "FieldConfigurationDuplicateKey":
                    return tr._("Es gibt mehrere Konfigurationen mit dem Namen '{0}' im Feld '{1}' der Tabelle '{2}'.", GetParam(NAME, para), GetParam(FIELD, para), GetParam(TABLE, para));

                case "FieldNotFound":
                    return tr._("Das Feld mit dem Namen '{0}' der Tabelle '{1}' wurde nicht gefunden.", GetParam(FIELD, para),GetParam(TABLE, para));

                case "TableInvalidName":
                    return tr._("Der Name der Tabelle '{0}' ist ungültig.", GetParam(NAME, para));

                case "InvalidExportConfiguration":
                    return tr._("Die Exportkoniguration der Tabelle '{0}' ist ungültig.", GetParam(TABLE, para));

                case "InvalidImportConfiguration":
                    return tr._("Die Importkonfiguration der Tabelle '{0}' ist ungültig.", GetParam(TABLE, para));

                case "PostOpDuplicateName":
                    return tr._("Es gibt mehrere Post-Operationen mit dem Namen '{0}' in der Tabelle '{1}'.", GetParam(NAME, para), GetParam(TABLE, para));

                case "PostOpDuplicateActionType":
                    // The duplicated action type is passed through the NAME key, not a key of its
                    // own.
                    return tr._("Es gibt mehrere Post-Operationen mit dem Typen '{0}' in der Tabelle '{1}'.", GetParam(NAME, para), GetParam(TABLE, para));

                case "TableColumnDuplicateName":
                    return tr._("Es gibt mehrere Felder mit dem Namen '{0}' in der Tabelle '{1}'.", GetParam(NAME, para), GetParam(TABLE, para));

                case "TableColumnDuplicateRefName":
                    return tr._("Es gibt mehrere Felder mit dem Referenznamen '{0}' in der Tabelle '{1}'.", GetParam(NAME, para), GetParam(TABLE, para));

                case "ScanProfileDuplicateName":
                    return tr._("Es gibt mehrere Scanprofile mit dem Namen '{0}' in der Tabelle '{1}'.", GetParam(NAME, para), GetParam(TABLE, para));

                case "ScanProfileInvalidFieldAssignment":
                    return tr._("Die Feldzuweisung im Scanprofile '{0}' in der Tabelle '{1}' ist ungültig.", GetParam(PROFILE, para), GetParam(TABLE, para));

                case "ScanConfigDuplicateField":
                    // There are three placeholders, filled in order from FIELD, PROFILE and TABLE.
                    // ScanConfigInvalidTable below uses the same three keys.
                    return tr._("Es gibt mehrere Konfigurationen für das Feld '{0}' im Scanprofil '{1}' der Tabelle '{2}'.", GetParam(FIELD, para), GetParam(PROFILE, para), GetParam(TABLE, para));

                case "ScanConfigInvalidTable":
                    return tr._("Das Scanprofil für das Feld '{0}' im Scanprofil '{1}' der Tabelle '{2}' verweist auf ein Feld in einer anderen Tabelle.", GetParam(FIELD, para), GetParam(PROFILE, para), GetParam(TABLE, para));

                case "FieldInvalidName":
                    return tr._("Der Name des Feldes '{0}' in Tabelle '{1}' ist ungültig.", GetParam(NAME, para), GetParam(TABLE, para));

                // The view group name is read from the VIEW key, not from GROUP.
                case "ViewGroupNotFound":
                    return tr._("Die Ansichtsgruppe mit dem Namen '{0}' wurde nicht gefunden.", GetParam(VIEW, para));

                case "InvalidAppName":
                    return tr._("Der Name der Anwendung '{0}' ist ungültig.", GetParam(NAME, para));

                // This code and the next one take no parameters.
                case "InvalidConfigurationTemplate":
                    return tr._("Die Konfigurationsvorlage ist ungültig.");

                case "InvalidExportedFunctions":
                    return tr._("Die Definition der exportierten Funktionen ist ungültig.");

                case "InvalidFormatConditions":
                    return tr._("Die Definition der bedingten Formatierung der Ansicht '{0}' ist ungültig.", GetParam(VIEW, para));

                case "DialogActionNotFound":
                    return tr._("Die Aktion '{0}' des Dialoges '{1}' wurde nicht gefunden.", GetParam(ACTION, para), GetParam(DIALOG, para));

                // The column name comes from FIELD and the view is passed first.
                // ColumnConfigurationDuplicateKey below reads COLUMN instead.
                case "ViewColumnDuplicate":
                    return tr._("Die Ansicht '{0}' enthält mehrere Spalten mit dem Name '{1}'.", GetParam(VIEW, para), GetParam(FIELD, para));

                case "ColumnConfigurationDuplicateKey":
                    return tr._("Es gibt mehrere Konfigurationen mit dem Namen '{0}' im Feld '{1}' der Ansicht '{2}'.", GetParam(NAME, para), GetParam(COLUMN, para), GetParam(VIEW, para));

                case "ViewActionDuplicateName":
                    return tr._("Es gibt bereits eine Aktion mit dem Namen '{0}' in der Ansicht '{1}'.", GetParam(ACTION, para), GetParam(VIEW, para));

                case "DataInvalidLineCount":
                    // LINE is passed through as text, so the line number appears exactly as the
                    // caller stored it.
                    return tr._("Ungültige Spaltenanzahl bei Daten zur Tabelle '{0}' in Zeile {1}.", GetParam(TABLE, para), GetParam(LINE, para));

                case "DataInvliadValue":
                    // There are four placeholders: table, line, field and the rejected value,
                    // taken from TABLE, LINE, FIELD and VALUE in that order.
                    return tr._("Ungültige Daten zur Tabelle '{0}' in Zeile {1} für das Feld '{2}': {3}.", GetParam(TABLE, para), GetParam(LINE, para), GetParam(FIELD, para), GetParam(VALUE, para));

                case "InvalidAppRef":
                    return tr._("Der Verweis auf die Anwendung '{0} ist ungültig.", GetParam(APP, para));

                case "InvalidMenuConfiguration":
                    return tr._("Die Menükonfiguration ist ungültig.");

                case "IncompatibleExportVersion":
                    return tr._("Die Anwendung wurde mit einer nicht kompatiblen Serverversion erstellt.");

                // The literal code "Unknown" gets a plain message without the code. Any other
                // unmatched code lands in default, which passes the code itself for '{0}' so it
                // still appears in the message.
                case "Unknown":
                        return tr._("Unbekannter Fehler.");

                default:
                        return tr._("Unbekannter Fehler, Typ: {0}", Type);
                        
#endregion
            }
        }

        /// <summary>
        /// Returns the value stored under param. It returns "&lt;" + tr._("Unbekannt") + "&gt;"
        /// when the dictionary is null or lacks the key, so missing input never throws. A key
        /// stored with a null value returns null. The lookup uses the dictionary's own comparer, so
        /// whether key case matters depends on how the caller built it. Example: TABLE with {table:
        /// "Orders"} gives Orders, while an empty dictionary gives the bracketed form.
        /// </summary>
        private static string GetParam(string param, IReadOnlyDictionary<string,string> parameter)
        {
            if (parameter != null && parameter.ContainsKey(param))
            {
                return parameter[param];
            }
            return "<" + tr._("Unbekannt") + ">";
        }
    }
}
//ErrorStrings/ImportErrorToString.cs
