/*
 * Static helpers for the DATEV export. They turn a DatevException into a translated user message
 * and read the sandbox switch from the host application's ini file. The static constructor fixes
 * the ini path once from the running executable. UseSandbox reads the IsSandbox value from the
 * Settings section on first access and caches it for the rest of the process, so later edits to
 * the file are not seen. OfflineAccess is a constant false.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DATEVconnect;
using MelnoTec.DMS.ClientPlugin.Base;
using System.IO;
using System.Windows.Forms;

namespace TorroNix.DatevExport
{
    class DatevOnlineHelper
    {
        /// <summary>
        /// IsSandboxConfigName is the key that UseSandbox looks up in the ini Settings section.
        /// </summary>
        internal static readonly string IsSandboxConfigName = "IsSandbox";
        internal static readonly string OfflineAccessConfigName = "OfflineAccess";
        internal static readonly string PluginNameERP = "ERP_MANAGER";
        static string _configFilePath;
        /// <summary>
        /// Null until UseSandbox first runs; after that it holds the cached setting.
        /// </summary>
        static bool? _isSandbox = null;

        static DatevOnlineHelper()
        {
            // Application.ExecutablePath is the full path of the running exe. For example,
            // 'C:\App\TorroNix.exe' leads to 'C:\App\TorroNix.ini', the ini file next to the
            // executable with the same base name.
            var exePath = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            var separator = Path.DirectorySeparatorChar;
            // Path is executable folder + separator + executable name without extension + plugin
            // config subpath, e.g. "C:\App\TorroNix" followed by that subpath.
            _configFilePath = exePath + separator + Path.GetFileNameWithoutExtension(System.Windows.Forms.Application.ExecutablePath) + ".ini"; // the host's ini, where plug-ins read their settings too (026 Helper.MelveVo)
        }

        /// <summary>
        /// Maps each known DatevExceptionType to a message translated through tr._. Types without a
        /// case, and APIK_UNGUELTIG as well, fall back to the generic unknown-error text.
        /// </summary>
        public static string GetDatevExceptionMessage(DatevException dex)
        {
            switch (dex.Type)
            {
                case DatevExceptionType.APIK_UNGUELTIG:
                    return tr._("Unbekannter interner Fehler");
                case DatevExceptionType.ARCHIV_KOPF_UNGUELTIG:
                    return tr._("Die angegebenen Dokumenteneigenschaften sind nicht gültig.");
                case DatevExceptionType.ARCHIV_LIMIT:
                    return tr._("Exportlimit überschritten");
                case DatevExceptionType.ARCHIV_ZUGRIFF:
                    return tr._("Sie haben keine Berechtigung zum Archivieren von Dokumenten in dieser Mandantenakte");
                // Both resource-unavailable cases pass the HTTP code and its text from the
                // exception details as the {0} and {1} arguments of the same retry-later message.
                case DatevExceptionType.CORE_CONTRACT_ORGANIZATION_RESOURCE_UNAVAILABLE:
                    return tr._(@"Der Zugriff auf das DATEV Unternehmen Online Rechenzentrum für Ihren Mandanten ist zur Zeit nicht möglich, bitte wiederholen Sie die Aktion später.
Serverantwort: {0} : {1}"
                        , dex.GetDetail(DetailName.HTTP_CODE)
                        , dex.GetDetail(DetailName.HTTP_CODE_TEXT));
                case DatevExceptionType.DMS_CONTRACT_DOCUMENT_RESOURCE_UNAVAILABLE:
                    return tr._(@"Der Zugriff auf das DATEV Unternehmen Online Rechenzentrum für Ihren Mandanten ist zur Zeit nicht möglich, bitte wiederholen Sie die Aktion später.
Serverantwort: {0} : {1}"
                        , dex.GetDetail(DetailName.HTTP_CODE)
                        , dex.GetDetail(DetailName.HTTP_CODE_TEXT));
                case DatevExceptionType.ETAGE_UNGUELTIG:
                    return tr._("Interner Fehler: Die Anfrage ist nicht von Ihrem Unternehmen Online-Mandant zulässig");
                case DatevExceptionType.HOST_UNERREICHBAR:
                    return tr._("Der Name des Unternehmen Online-Rechenzentrums konnte nicht aufgelöst werden");
                case DatevExceptionType.INTERNER_FEHLER:
                    return tr._("Interner Fehler");
                case DatevExceptionType.INTERNER_SERVER_FEHLER:
                    return tr._("Interner Server Fehler");
                case DatevExceptionType.KONFIGURATION_FEHLERHAFT:
                    return tr._("Die Konfiguration von TorroNix.exe oder Datev ist fehlerhaft");
                case DatevExceptionType.MSO_QUERSUMME_UNGUELTIG:
                    return tr._("Die Querprüfsumme der Belegdaten weicht vom berechneten Wert ab.");
                case DatevExceptionType.MSO_MOSS_UNGUELTIG:
                    return tr._("Die Eigenschaft 'Mosskennzeichen' ist ungültig");
                case DatevExceptionType.MSO_MSAK_UNGUELTIG:
                    return tr._("Die Eigenschaft 'MSaK-Kennzeichen' ist ungültig");
                // This text and the one for UNGUELTIGE_ANMELDEDATEN ask the user to sign in again
                // in the dialog that follows.
                case DatevExceptionType.ORGANIZATION_CARDDATA_SUCHDATEN_NOTFOUND:
                    return tr._(@"Der Zugriff auf das DATEV Unternehmen Online Rechenzentrum wurde verweigert.
Bitte melden Sie sich im folgenden Dialog neu an.");
                case DatevExceptionType.ORGANIZATION_UEBERGABEAKTE_BELEGGUID_DOENLOAD:
                    return tr._("Der Import wurde in Datev nicht aktiviert");
                case DatevExceptionType.ORGANIZATION_UEBERGABEAKTE_BELEGGUID_NOTFOUND:
                    return tr._("Übergabeakte konnte nicht geladen werden");
                case DatevExceptionType.PROXY_AUTHENTIFIZIERUNG_FEHLGESCHLAGEN:
                    return tr._("Fehler bei der Proxy-Authentifizierung");
                case DatevExceptionType.ZUGRIFF_VERWEIGERT:
                    return tr._("Zugriff verweigert");
                case DatevExceptionType.SERVER_UNERREICHBAR:
                    return tr._("Die gewählte URL ist falsch oder der DATEV-Server besitzt keine Serverzertifikate, die von TorroNix.exe akzeptiert werden.");
                case DatevExceptionType.SESSION_ABGELAUFEN:
                    return tr._("Ihre Sitzung ist abgelaufen. Der Exportvorgang konnte nicht beendet werden.");
                case DatevExceptionType.SESSION_INVALIDIERT:
                    return tr._("Ihre aktuelle Sitzung erlaubt nicht die Ausführung dieses Vorgangs");
                case DatevExceptionType.TEMP_UNGUELTIG:
                    return tr._("Interner Fehler: Ungültige Firma angegeben");
                case DatevExceptionType.UNGUELTIGE_ANMELDEDATEN:
                    return tr._(@"Ihre Anmeldung konnte nicht validiert werden.
Bitte melden Sie sich im folgenden Dialog neu an.");
                case DatevExceptionType.VORGANG_ABGELEHNT:
                    return tr._("Der Vorgang wurde von Ihnen oder einem Drittanbieter abgebrochen. Bitte versuchen Sie es noch einmal.");
            }

            return tr._(@"Unbekannter interner Fehler");
        }

        /// <summary>
        /// Lazily reads the ini value once. DatevLoginWindowModel uses it to choose the red sandbox
        /// border.
        /// </summary>
        public static bool UseSandbox
        {
            get
            {
                if (_isSandbox == null)
                {
                    _isSandbox = DatevOnlineHelper.GetSandboxSetting(DatevOnlineHelper.IsSandboxConfigName);
                }
                return _isSandbox.Value;
            }
        }

        /// <summary>
        /// Always false; the ini key named by OfflineAccessConfigName is not consulted here.
        /// </summary>
        public static bool OfflineAccess
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false when the Settings section or the key is missing; otherwise the stored text
        /// is converted with UtilityFunctions.ToBool. The ini file is opened on every call, but
        /// UseSandbox calls this only while its cache is empty.
        /// </summary>
        static bool GetSandboxSetting(string name)
        {
            var config = new IniConfig(_configFilePath);
            var section = config.Sections["Settings"];
            if (section == null)
            {
                return false;
            }
            if (!section.HasValue(name))
            {
                return false;
            }

            return UtilityFunctions.ToBool(section[name].Value);
        }
    }
}
