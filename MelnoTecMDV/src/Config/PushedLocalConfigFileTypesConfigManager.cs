/*
 * Push configuration manager that attaches one file-types group to its root group and exposes it
 * as General.
 */
namespace TorroNix.Config
{
    class PushedLocalConfigFileTypesConfigManager : PushConfigManager
    {
        /// <summary>allgemeine Einstellungen</summary>
        private readonly PushedLocalConfigFileTypesConfigGroup m_General;

        /// <summary>Initialisiert die PushedLocalConfigFileTypesConfigManager-Klasse.</summary>
        internal PushedLocalConfigFileTypesConfigManager() : base()
        {
            // The group is registered under the name "Tuner" below RootGroup, which is read after
            // the base constructor has run.
            m_General = new PushedLocalConfigFileTypesConfigGroup(RootGroup, "Tuner");
        }

        public PushedLocalConfigFileTypesConfigGroup General { get { return m_General; } }
    }
}
