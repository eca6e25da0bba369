/*
 * A fixed mail-server entry that is always valid, hides server details and cannot be edited, added
 * or removed. CompareState returns true unconditionally. The display name falls back to a
 * generated one when none is given.
 */
using System;
using MelnoTec.Common;
using MelnoTec.Common.WPF;

namespace TorroNix.Config
{
    /// <summary>Read only (Preset) Einstellungen für einen SMTP Server</summary>
    internal class SmtpPreset : MailServerSettings
    {
        #region Properties
        public override Boolean IsValid => true;

        public override Boolean ShowServerDetails => false;

        public override Boolean IsReadOnly => true;

        public override Boolean AllowAdd => false;

        public override Boolean AllowRemove => false;


        /// <summary>
        /// Translated text used as the generated name when the constructor gets a blank
        /// displayName.
        /// </summary>
        protected override String DefaultDisplayName => tr._("<Senden via Outlook-MAPI>");
        #endregion

        #region Methods
        protected override Boolean CompareState()
        {
            return true;
        }
        #endregion

        #region Constructors
        /// <summary>Initialisiert die Klasse</summary>
        /// <param name="parent">Eltern-Element</param>
        /// <param name="displayName">Angezeigter Name (leer für generierten Namen)</param>
        /// <param name="name">Interner Name</param>
        public SmtpPreset(MailSettingsModel parent, String displayName, String name)
            : base(parent, name, true)
        {
            // A null, empty or whitespace displayName is replaced by the name from
            // CreateDisplayName.
            DisplayName = !String.IsNullOrWhiteSpace(displayName) ? displayName : CreateDisplayName();
        }
        #endregion
    }
}
