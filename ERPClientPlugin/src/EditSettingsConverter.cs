/*
 * A one-way WPF converter that maps a grid column's IColumnInfo to the DevExpress editor settings
 * used to show it. Text columns get plain BaseEditSettings. Otherwise the ERPDataType picks an
 * entry from a TableViewEditSettings dictionary that each converter instance creates on first use.
 * Expression columns are resolved further, first by storage type and then by the expression's date
 * or display type. Values that are not IColumnInfo, and types with no match, give null.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP
{
    using System;
    using System.Windows;
    using System.Windows.Data;

    using DevExpress.Xpf.Editors.Settings;

    using MelnoTec.DMS.ClientPlugin.ERP.Models;
    using MelnoTec.ERP.Connection;

    public class EditSettingsConverter : IValueConverter
    {
        /// <summary>
        /// Held per converter instance, unlike the thread-static cache in the template selector,
        /// and built on the first read of Resources.
        /// </summary>
        private ResourceDictionary m_dict;

        public EditSettingsConverter()
        {
        }

        public ResourceDictionary Resources
        {
            get
            {
                m_dict = m_dict ?? new Templates.TableViewEditSettings();
                return m_dict;
            }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            BaseEditSettings settings = null;

            if (value is IColumnInfo columnInfo)
            {
                // Checked before the type switch, so a text column gets BaseEditSettings whatever
                // its data type.
                if (columnInfo.IsTextColumn())
                {
                    return (BaseEditSettings)Resources["BaseEditSettings"];
                }

                switch (columnInfo.DataType)
                {
                    case ERPDataType.Date:
                        // Plain resource lookups return the one settings object stored in the
                        // dictionary, so all columns of this type share it.
                        settings = (BaseEditSettings)this.Resources["DateEditSettings"];
                        break;
                    case ERPDataType.Timestamp:
                        settings = (BaseEditSettings)this.Resources["DateTimeEditSettings"];
                        break;
                    case ERPDataType.Time:
                        settings = (BaseEditSettings)this.Resources["TimeEditSettings"];
                        break;
                    case ERPDataType.Guid:
                        // Guid and XML settings are stored as DataTemplates, and LoadContent
                        // creates a new settings object on each call. A resource of another type
                        // makes the cast throw.
                        settings = (BaseEditSettings)((DataTemplate)this.Resources["GuidEditSetting"]).LoadContent();
                        break;
                    case ERPDataType.XML_Export:
                        settings = (BaseEditSettings)((DataTemplate)this.Resources["XmlEditSetting"]).LoadContent();
                        break;
                    case ERPDataType.Picture:
                        settings = (BaseEditSettings)this.Resources["PictureEditSettings"];
                        break;
                    case ERPDataType.URL:
                        return (BaseEditSettings)this.Resources["HyperlinkEditsSettings"];
                    case ERPDataType.Mail:
                        return (BaseEditSettings)this.Resources["MailEditSetting"];
                    case ERPDataType.Double:
                        return (BaseEditSettings)this.Resources["DoubleEditSettings"];
                    case ERPDataType.Expression:
                        // Example: an Expression column with StorageType Timestamp and
                        // ExpressionDateType DateTime gets DateTimeEditSettings. Any date type
                        // other than Time or DateTime gets DateEditSettings.
                        switch (columnInfo.StorageType)
                        {
                            case ERPStorageType.XML:
                                settings = (BaseEditSettings)((DataTemplate)this.Resources["XmlEditSetting"]).LoadContent();
                                break;
                            case ERPStorageType.Timestamp:
                                switch (columnInfo.ExpressionDateType)
                                {
                                    case ERPExpressionDateType.Time:
                                        settings = (BaseEditSettings)this.Resources["TimeEditSettings"];
                                        break;
                                    case ERPExpressionDateType.DateTime:
                                        settings = (BaseEditSettings)this.Resources["DateTimeEditSettings"];
                                        break;
                                    default:
                                        settings = (BaseEditSettings)this.Resources["DateEditSettings"];
                                        break;
                                }

                                break;
                            case ERPStorageType.Guid:
                                settings = (BaseEditSettings)((DataTemplate)this.Resources["GuidEditSetting"]).LoadContent();
                                break;
                            case ERPStorageType.Pict:
                                settings = (BaseEditSettings)this.Resources["PictureEditSettings"];
                                break;
                            case ERPStorageType.Blob:
                                // A Blob whose display type is neither Mail nor URL leaves
                                // settings null.
                                switch (columnInfo.ExpressionDisplayType)
                                {
                                    case ERPExpressionDisplayType.Mail:
                                        return (BaseEditSettings)this.Resources["MailEditSetting"];
                                    case ERPExpressionDisplayType.URL:
                                        return (BaseEditSettings)this.Resources["HyperlinkEditsSettings"];
                                }

                                break;
                        }

                        break;
                }
            }

            // Null for types the switch does not list, such as Int or String, and for Expression
            // storage types it does not list.
            return settings;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The binding is one-way; nothing flows back to the column info.
            return null;
        }
    }
}
