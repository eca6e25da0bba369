/*
 * Pairs a configuration item type with the text shown for it in a selection list.
 */
using MelnoTec.ERP.Configuration;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs.Configuration {
    public class ParameterTypeWrapper {
        public ParameterTypeWrapper() {
        }

        public ERPConfigurationItemType ParameterType { get; set; }
        public string DisplayName { get; set; }
    }
}
