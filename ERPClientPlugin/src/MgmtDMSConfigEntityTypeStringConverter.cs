/*
 * One-way WPF value converter that turns an MgmtDMSConfigEntityType into its translated display
 * text for bindings.
 */
using MelnoTec.Common;
using MelnoTec.ERP.Connection;
using System;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    public class MgmtDMSConfigEntityTypeStringConverter : System.Windows.Data.IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Values of any other type, including null, skip the switch.
            if (value is MgmtDMSConfigEntityType)
            {
                switch ((MgmtDMSConfigEntityType)value)
                {
                    case MgmtDMSConfigEntityType.DMSKey:
                        // Each of the five members maps to its own translation key, looked up
                        // through tr._.
                        return MelnoTec.Common.tr._("MGMT_ENTITYTYPE_DMSKEY");
                    case MgmtDMSConfigEntityType.PAVKey:
                        return MelnoTec.Common.tr._("MGMT_ENTITYTYPE_PAVKEY");
                    case MgmtDMSConfigEntityType.Parameter:
                        return MelnoTec.Common.tr._("MGMT_ENTITYTYPE_PARAM");
                    case MgmtDMSConfigEntityType.PAV:
                        return MelnoTec.Common.tr._("MGMT_ENTITYTYPE_PAV");
                    case MgmtDMSConfigEntityType.Boolean:
                        return MelnoTec.Common.tr._("MGMT_ENTITYTYPE_BOOL");
                }
            }
            // Enum values outside the five listed cases also end here, so the binding receives
            // null.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Edits from the target are never turned back into an entity type.
            return null;
        }
    }
}
