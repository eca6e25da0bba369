using System;
using System.IO;

using MelnoTec.Common;
using MelnoTec.Common.WPF;

using MelnoTec.DMS.App.Connect;
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Util;
using MelnoTec.SME.GUI;

using DevExpress.Mvvm;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    /// <summary>
    ///     Model für das Exportieren einer Anwendung.
    /// </summary>
    internal class MgmtExportAppModel : ViewModelBase
    {
        #region • Constructors & Destructors

        /// <summary>
        ///     Initialisiert eine neue Instanz der <see cref="MgmtExportAppModel"/> Klasse.
        /// </summary>
        /// <param name="app">Die zu exportierenden <see cref="MgmtApplication"/>.</param>
        /// <param name="elementCache">Der genutzte Cache.</param>
        /// <param name="getHelperService">Eine Methode um an den genutzten <see cref="ISMEHelperService"/> zu gelangen.</param>
        public MgmtExportAppModel(MgmtApplication app, bool isMainApp, MgmtCache elementCache, Func<ISMEHelperService> getHelperService)
        {
            m_getHelperService = getHelperService;
            m_elementCache = elementCache;
            m_app = app;
            m_isMainApp = isMainApp;

            // Passes true so the first load also sets the export options (permissions, data, root
            // folder suggestion) from the stored export information; a later Reload(app) leaves
            // them as the user chose.
            Reload(true);
        }

        #endregion Constructors & Destructors

        #region • public methods

        /// <summary>
        /// Swaps in a fresh application and reloads only the editable fields; the export options
        /// set at construction stay as they are.
        /// </summary>
        public void Reload(MgmtApplication app)
        {
            m_app = app;
            Reload(false);
        }

        #endregion public methods

        #region • private methods

        /// <summary>
        /// Copies the stored values into the bound properties, so HasChanged is false right after
        /// any reload until the user edits something.
        /// </summary>
        private void Reload(bool isInit)
        {
            DisplayName = m_app.DisplayName;
            Copyright = m_app.Copyright;
            RootDir = m_app.RootDir;
            Description = m_app.Description;
            Changelog = m_app.Changelog;
            Version = m_app.Version;

            if (isInit)
            {
                // Permissions can be edited in the package only when the app is writable and
                // export information exists and is explicitly unlocked; null export information
                // counts as locked.
                EditPermissionInPackage = !IsReadOnly
                                       && (m_app.ExportInformation?.IsLocked == false);

                WithData = m_app.ExportInformation?.WithData ?? false;

                // Set before UpdateFolder runs below, so a stored suggestion keeps the RootDirName
                // setter from overwriting it.
                RootDirSuggestion = m_app.ExportInformation?.RootDirSuggestion ?? string.Empty;

                KeepPermissionInServer = !IsReadOnly;
            }

            // With no root folder there is nothing to look up on the server, so the name is
            // cleared instead.
            if (!string.IsNullOrEmpty(RootDir))
            {
                UpdateFolder();
            }
            else
            {
                RootDirName = string.Empty;
            }
        }

        #endregion private methods

        #region • public properties

        /// <summary>
        ///     Ermittelt oder bestimmt ob das RootDir importiert werden kann. 
        /// </summary>
        public bool IsAppRootDirSupported
        {
            get
            {
                return true;
            }
        }

        private void UpdateFolder()
        {
            if (string.IsNullOrEmpty(RootDir))
            {
                RootDirName = string.Empty;
                return;
            }

            FolderInfo rootFolderInfo = null;

            // A failed lookup is only logged; the null result then shows the "folder no longer
            // exists" text rather than stopping the reload.
            try
            {
                rootFolderInfo = DMSHelper.GetFolderFromDMSLink(m_elementCache.DMSConnection, RootDir);
            }
            catch (Exception e)
            {
                Common.Logging.WriteException(e);
            }

            if (rootFolderInfo != null)
            {
                // Shows the full server path, e.g. Path "Apps\Sales" and Name "Root" give
                // "Apps\Sales\Root".
                RootDirName = $@"{rootFolderInfo.Path}\{rootFolderInfo.Name}";
            }
            else
            {
                // Set past the setter, so the error text never becomes the suggestion.
                SetValue(tr._(@"Ordner existiert nicht mehr am DMS-Server."), nameof(RootDirName));
            }
        }

        /// <summary>
        ///     Ermittelt den Namen des Root-Verzeichnisses.
        /// </summary>
        public string RootDirName
        {
            get
            {
                return GetValue<string>();
            }
            set
            {
                // Fills the suggestion from the resolved folder name only when the value really
                // changed, the app is due for export and no suggestion exists yet, so a
                // user-entered suggestion is never replaced.
                if (SetValue(value) && HasApplicationChanged && string.IsNullOrEmpty(RootDirSuggestion) && !string.IsNullOrEmpty(RootDirName))
                {
                    RootDirSuggestion = RootDirName;
                }
            }
        }

        /// <summary>
        /// Ermittelt die angepasste Anwendung.
        /// </summary>
        public MgmtApplication GetApplication()
        {
            // Works on a mapped instance of the application rather than m_app, then overwrites the
            // editable fields with the values from this model.
            var app = m_elementCache.Addon.ERPConnection.MapTo<MgmtApplication, MgmtApplication>(m_app, false);
            // Marked as modified so the result is treated as an update of the existing
            // application.
            app.State = MgmtChangeState.Modified;
            app.Changelog = Changelog;
            app.RootDir = RootDir;
            app.Copyright = Copyright;
            app.Description = Description;
            app.DisplayName = DisplayName;
            app.Version = Version;

            return app;
        }

        /// <summary>
        ///     Ermittelt die Id der Anwendung.
        /// </summary>
        public string ApplicationId
        {
            get
            {
                return m_app?.ApplicationId;
            }
        }

        /// <summary>
        ///     Ermittelt den Anzeigenamen der Anwendung über welchen die 
        ///     Verpackung der Anwendung beim Import am Client bzw im Import-Createor identifiziert wird.
        /// </summary>
        public string PackageDisplayName
        {
            get
            {
                // Non-main apps get the "INTERNAL_" prefix so their package can be told apart,
                // e.g. "Orders" becomes "INTERNAL_Orders".
                return (m_isMainApp ? string.Empty : @"INTERNAL_") +  DisplayName;
            }
        }

        /// <summary>
        /// Ermittelt den Status des Exportes.
        /// </summary>
        public string Status
        {
            get
            {
                // Branch order matters: with no export or import information the app counts as new
                // before any change check runs.
                if ((m_app.ExportInformation == null)
                && (m_app.ImportInformation == null))
                {
                    return tr._(@"Neue Anwendung");
                }
                else if ((m_app.ExportInformation?.HasChanged == true)
                      || ((m_app.ImportInformation != null) && (m_app.ImportInformation.Version != m_app.Version)))
                {
                    return tr._(@"Zum Export vorgesehen");
                }
                else if (m_app.ImportInformation != null)
                {
                    return tr._(@"Anwendung ist aktuell");
                }
                else
                {
                    return tr._(@"Nicht Bestimmt");
                }
            }
        }

        /// <summary>
        /// Ermittelt ob die Anwendung zu exportieren ist.
        /// </summary>
        public bool HasApplicationChanged
        {
            get
            {
                // Read-only apps are never due for export, whatever their export or import state.
                if (m_app.IsReadOnly == true) return false;

                // Missing export information counts as changed, so an app that was never exported
                // is always due for export.
                if (m_app.ExportInformation?.HasChanged ?? true)
                {
                    return true;
                }
                else if ((m_app.ImportInformation != null) && (m_app.ImportInformation.Version != m_app.Version))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Ermittelt oder bestimmt ob die Anwendung exportiert werden kann.
        /// </summary>
        public bool CanExport { get { return true; } }

        /// <summary>
        ///  Ermittelt ob die Anwendung verändert wurde.
        /// </summary>
        public bool HasChanged
        {
            get
            {
                // Compares the edited values with the stored application; any one difference
                // counts as a change.
                return CanExport
                    && (DisplayName != m_app.DisplayName
                     || Copyright != m_app.Copyright
                     || RootDir != m_app.RootDir
                     || Description != m_app.Description
                     || Changelog != m_app.Changelog
                     || Version != m_app.Version);
            }
        }

        /// <summary>
        ///  Ermittelt oder bestimmt den Anzeigenamen.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return GetValue<string>();
            }
            set
            {
                SetValue(value);
            }
        }

        /// <summary>
        /// Ermitteln oder bestimmt ob die Berechtigungen in der Paketierung enthalten sind.
        /// </summary>
        public bool EditPermissionInPackage
        {
            get
            {
                return GetValue<bool>();
            }
            set
            {
                SetValue(value);
            }
        }

        /// <summary>
        /// Ermitteln oder bestimmt ob die Berechtigungen des Servers nachher genutzt werden sollen.
        /// </summary>
        public bool KeepPermissionInServer
        {
            get
            {
                return GetValue<bool>();
            }
            set
            {
                SetValue(value);
            }
        }

        /// <summary>
        /// Ermitteln oder bestimmt die Empfehlung für den RootDirName.
        /// </summary>
        public string RootDirSuggestion
        {
            get
            {
                return GetValue<string>();
            }
            set
            {
                SetValue(value);
            }
        }

        /// <summary>
        ///     Ermittelt oder bestimmt ob die Daten im Export enthalten sein sollen.
        /// </summary>
        public bool WithData
        {
            get
            {
                return GetValue<bool>();
            }
            set
            {
                SetValue(value);
            }
        }



        /// <summary>
        ///  Ermittelt oder bestimmt den Copyright-Vermerk.
        /// </summary>
        public string Copyright
        {
            get
            {
                return GetValue<string>();
            }
            set
            {
                SetValue(value);
            }
        }

        /// <summary>
        ///     Ermittelt oder bestimmt das Root-Verzeichnis im DMS.
        /// </summary>
        public string RootDir
        {
            get
            {
                return GetValue<string>();
            }
            set
            {
                SetValue(value);
            }
        }

        /// <summary>
        ///  Ermittelt oder bestimmt die Beschreibung. 
        /// </summary>
        public string Description
        {
            get
            {
                return GetValue<string>();
            }
            set
            {
                SetValue(value);
            }
        }

        /// <summary>
        ///  Ermittelt die Id. 
        /// </summary>
        public int Id
        {
            get
            {
                return m_app.Id;
            }
        }

        /// <summary>
        /// Ermittelt oder bestimmt ob die Anwendung nur lesbar ist.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return m_app.IsReadOnly;
            }
        }

        /// <summary>
        /// Ermittelt oder bestimmt die Protokollierung.
        /// </summary>
        public string Changelog
        {
            get
            {
                return GetValue<string>();
            }
            set
            {
                SetValue(value);
            }
        }

        /// <summary>
        /// Ermittelt oder bestimmt die Version.
        /// </summary>
        public int Version
        {
            get
            {
                return GetValue<int>();
            }
            set
            {
                SetValue(value);
            }
        }

        #endregion public properties

        #region • private fields

        /// <summary> Interne Variable zum Halten und Steuern der Anwendung.</summary>
        private MgmtApplication m_app;

        /// <summary>
        /// Decides whether PackageDisplayName gets the internal prefix.
        /// </summary>
        private bool m_isMainApp;

        /// <summary> Interne Variable zum halten und Nutzen des Caches.</summary>
        private MgmtCache m_elementCache;

        /// <summary> Interne Variable zum Steuern des Dialoges.</summary>
        private Func<ISMEHelperService> m_getHelperService;

        #endregion private fields
    }
}
