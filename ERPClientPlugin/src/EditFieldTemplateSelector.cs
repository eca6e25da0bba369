/*
 * Picks the WPF DataTemplate for an edit field from the field's ERPDataType and fetches it by key
 * from a lazily created EditFieldTemplates resource dictionary. The data type comes from items
 * that implement IEntityPropertyFieldInfo or are DialogLayoutFieldInfo. For Object fields, the
 * item's own settings decide between a tag-mode template and a reference picker template. The
 * dictionary sits in a thread-static field, so every selector on the same thread shares one
 * instance.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit;
    using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
    using MelnoTec.ERP.Connection;

    /// <summary>
    /// Select template for edit field
    /// </summary>
    internal class EditFieldTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Each thread gets its own copy, starting as null, so a dictionary built on one UI thread
        /// is never handed to elements on another thread.
        /// </summary>
        [ThreadStatic]
        private static ResourceDictionary m_dict;

        public EditFieldTemplateSelector()
        {
        }

        /// <summary>
        /// Built on the first access from each thread; later reads on that thread return the same
        /// instance.
        /// </summary>
        public static ResourceDictionary Resources
        {
            get
            {
                m_dict = m_dict ?? new Templates.EditFieldTemplates();
                return m_dict;
            }
        }

        /// <summary>
        /// Maps a field's ERPDataType to a named template; unknown item types return null, data
        /// types no template fits get the plain text editor.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            ERPDataType dataType;
            if (item is IEntityPropertyFieldInfo)
            {
                dataType = ((IEntityPropertyFieldInfo)item).DataType;
            }
            else if (item is DialogLayoutFieldInfo dialogLayoutFieldInfo)
            {
                dataType = dialogLayoutFieldInfo.DataType;
            }
            else
            {
                // Returning null selects no template for item types this selector does not know.
                return null;
            }

            switch (dataType)
            {
                case ERPDataType.Bool:
                    // Each lookup uses as, so a missing key or a resource of another type gives
                    // null rather than an exception.
                    return Resources["BooleanEditItemTemplate"] as DataTemplate;

                case ERPDataType.XML_Export:
                    return Resources["XmlEditItemTemplate"] as DataTemplate;

                case ERPDataType.Date:
                    return Resources["DateEditItemTemplate"] as DataTemplate;

                case ERPDataType.Time:
                    return Resources["TimeEditItemTemplate"] as DataTemplate;

                case ERPDataType.Timestamp:
                    return Resources["TimestampEditItemTemplate"] as DataTemplate;

                case ERPDataType.Int:
                    return Resources["IntEditItemTemplate"] as DataTemplate;

                case ERPDataType.Long:
                // LongTime shares the plain long editor.
                case ERPDataType.LongTime:
                    return Resources["LongEditItemTemplate"] as DataTemplate;

                case ERPDataType.UInt:
                    return Resources["UIntEditItemTemplate"] as DataTemplate;

                case ERPDataType.ULong:
                    return Resources["ULongEditItemTemplate"] as DataTemplate;

                case ERPDataType.Char:
                    return Resources["CharEditItemTemplate"] as DataTemplate;

                case ERPDataType.Object:
                    // Tag mode is chosen in two ways: by UseTagMode on an
                    // EntityExtReferencePropertyModel, or by a dialog field whose Params contain
                    // PARAM_NAME_PICKER_TAGMODE. Every other Object field gets the reference
                    // picker.
                    var attrInfo = item as EntityExtReferencePropertyModel;
                    if (attrInfo != null && attrInfo.UseTagMode)
                    {
                        return Resources["CredTagEditItemTemplate"] as DataTemplate;
                    }
                    else if (item is DialogLayoutFieldInfo
                        && ((DialogLayoutFieldInfo)item).Params.Contains(E5.PARAM_NAME_PICKER_TAGMODE))
                    {
                        return Resources["CredTagEditItemTemplate"] as DataTemplate;
                    }

                    return Resources["ReferenceEditItemTemplate"] as DataTemplate;

                case ERPDataType.Guid:
                    return Resources["GuidEditItemTemplate"] as DataTemplate;

                case ERPDataType.Picture:
                    return Resources["PictureEditItemTemplate"] as DataTemplate;

                case ERPDataType.String:
                    return Resources["StringEditItemTemplate"] as DataTemplate;

                case ERPDataType.Mail:
                    return Resources["MailEditItemTemplate"] as DataTemplate;

                case ERPDataType.URL:
                    return Resources["UrlEditItemTemplate"] as DataTemplate;

                case ERPDataType.Double:
                    return Resources["DoubleEditItemTemplate"] as DataTemplate;

                default:
                    break;
            }

            // Data types the switch does not list, such as Expression, fall through to the default
            // text editor.
            return Resources["DefaultEditItemTemplate"] as DataTemplate;
        }
    }
}
