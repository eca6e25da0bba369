/*
 * Declares the contact-data export type as a set of string keys, a static array of field
 * descriptors built from those keys, and a factory that packages them into an export type
 * definition. The descriptors differ only in key, display label and data type: each one is
 * optional and accepts an expression, a reference or a system field. Only the birthday descriptor
 * uses the date type, and every other one is a string. Create assigns the same static array to
 * each definition it returns rather than building a new one. It names vCardExporter as the
 * exporter and pairs the additional configuration model with its control.
 */
using System;
using MelnoTec.DMS.ClientPlugin.ERP.DataExport;
using MelnoTec.ERP.Connection;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.Common;
using System.IO;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.vCardExport
{
    /// <summary>
    /// Defines the contact file export type; every field is optional, and the single-file option
    /// comes from the additional configuration model and control.
    /// </summary>
    class vCardExportType
    {
        /// <summary>
        /// Name of the Export Type
        /// </summary>
        public const string EXPORT_TYPE_NAME = "vcf";
        /// <summary>
        /// Unique ID of the Export Type
        /// </summary>
        public const string EXPORT_TYPE_ID = "86b90cb4-f7d2-470e-8d9e-0ba1e4a59243";

        #region Constants
        /// <summary>
        /// Maps to the descriptor labelled Name. It is separate from the forename and surname keys,
        /// so a configuration can fill the combined name, the parts, or both.
        /// </summary>
        public const string FULL_NAME_FIELD = "fullname";
        /// <summary>
        /// The stored key is "forname"; changing it would stop existing configurations from
        /// matching this field.
        /// </summary>
        public const string FORENAME_FIELD = "forname";
        /// <summary>
        /// Together with the forename key, this holds a person's name split into parts. Its
        /// descriptor is labelled Last name.
        /// </summary>
        public const string SURNAME_FIELD = "surname";
        /// <summary>
        /// Title is its own key, distinct from position, so the two can be mapped to different
        /// entity values.
        /// </summary>
        public const string TITLE_FIELD = "title";
        /// <summary>
        /// Organisation and position are separate keys, so a company name can be exported without a
        /// job title and the other way round.
        /// </summary>
        public const string ORGANISATION_FIELD = "organisation";
        /// <summary>
        /// The position descriptor is a plain string like the organisation, with no link between
        /// the two.
        /// </summary>
        public const string POSITION_FIELD = "position";
        /// <summary>
        /// The URL is typed as a plain string, so the descriptor applies no URL format check.
        /// </summary>
        public const string URL_FIELD = "url";
        /// <summary>
        /// This is the only key whose descriptor uses the date type rather than the string type
        /// shared by all other keys here.
        /// </summary>
        public const string BIRTHDAY_FIELD = "birthday";
        /// <summary>
        /// Email keys come in work, private and other variants. Each is its own optional
        /// descriptor, so any subset of them can be mapped.
        /// </summary>
        public const string EMAIL_WORK_FIELD = "email_work";
        /// <summary>
        /// Private email mirrors the work key and differs only by its suffix.
        /// </summary>
        public const string EMAIL_PRIVATE_FIELD = "email_private";
        /// <summary>
        /// The other variant covers an address that fits neither the work nor the private key.
        /// </summary>
        public const string EMAIL_OTHER_FIELD = "email_other";
        /// <summary>
        /// Phone keys add a cell variant besides work, private and other, unlike the email and fax
        /// groups.
        /// </summary>
        public const string PHONE_WORK_FIELD = "phone_work";
        /// <summary>
        /// Private phone follows the same suffix pattern as the email keys.
        /// </summary>
        public const string PHONE_PRIVATE_FIELD = "phone_private";
        /// <summary>
        /// Cell is the extra phone variant. It has no matching email or fax key.
        /// </summary>
        public const string PHONE_CELL_FIELD = "phone_cell";
        /// <summary>
        /// The other variant closes the phone group, as it does for email and fax.
        /// </summary>
        public const string PHONE_OTHER_FIELD = "phone_other";
        /// <summary>
        /// Fax keys follow the email pattern of work, private and other, with no cell variant.
        /// </summary>
        public const string FAX_WORK_FIELD = "fax_work";
        /// <summary>
        /// Private fax mirrors the work fax and differs only by its suffix.
        /// </summary>
        public const string FAX_PRIVATE_FIELD = "fax_private";
        /// <summary>
        /// The other fax key completes the three fax variants.
        /// </summary>
        public const string FAX_OTHER_FIELD = "fax_other";
        /// <summary>
        /// The work address is split into five separate keys (street, ZIP, city, region, country)
        /// rather than one address field, so each part is mapped on its own.
        /// </summary>
        public const string STREET_WORK = "street_work";
        /// <summary>
        /// The ZIP code is typed as a string, so postal codes with leading zeros keep them as
        /// entered.
        /// </summary>
        public const string ZIP_WORK = "zip_work";
        /// <summary>
        /// The work city key is independent of the ZIP key, so either can be mapped without the
        /// other.
        /// </summary>
        public const string CITY_WORK = "city_work";
        /// <summary>
        /// The region is optional like every address part, so an address without one is still
        /// accepted by the descriptor.
        /// </summary>
        public const string REGION_WORK = "region_work";
        /// <summary>
        /// The country is a plain string, and the descriptor does not restrict it to any code list.
        /// </summary>
        public const string COUNTRY_WORK = "country_work";
        /// <summary>
        /// Private address keys repeat the five work parts with a _private suffix. A new address
        /// part therefore needs a key and a descriptor in both groups.
        /// </summary>
        public const string STREET_PRIVATE = "street_private";
        /// <summary>
        /// The private ZIP is a string for the same reason as the work ZIP, keeping leading zeros.
        /// </summary>
        public const string ZIP_PRIVATE = "zip_private";
        /// <summary>
        /// The private city pairs with the work city key by suffix only.
        /// </summary>
        public const string CITY_PRIVATE = "city_private";
        /// <summary>
        /// The private region is optional like its work counterpart.
        /// </summary>
        public const string REGION_PRIVATE = "region_private";
        /// <summary>
        /// The private country is the last key. Its descriptor is also the last entry in the field
        /// array.
        /// </summary>
        public const string COUNTRY_PRIVATE = "country_private";
        #endregion Constants

        /// <summary>
        /// Field names are the keys saved in export configurations, so renaming any of them loses
        /// existing mappings.
        /// </summary>
        static readonly ExportField[] m_fields = new[]
        {
            new ExportField()
            {
                // Each descriptor pairs one key constant with a label translated through tr._. The
                // label only changes what the user sees, while the key is what configurations
                // match. All descriptors carry the same optional and allowed-source flags, so they
                // differ only in key, label and data type.
                Name = FULL_NAME_FIELD,
                DisplayName = tr._("Name"),
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.ERPDataTypeString,
            },
            new ExportField()
            {
                Name = FORENAME_FIELD,
                DisplayName = tr._("First name"),
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.ERPDataTypeString,
            },
            new ExportField()
            {
                Name = SURNAME_FIELD,
                DisplayName = tr._("Last name"),
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.ERPDataTypeString,
            },
            new ExportField()
            {
                Name = TITLE_FIELD,
                DisplayName = tr._("Title"),
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.ERPDataTypeString,
            },
             new ExportField()
            {
                Name = ORGANISATION_FIELD,
                DisplayName = tr._("Organisation"),
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.ERPDataTypeString,
            },
              new ExportField()
            {
                Name = POSITION_FIELD,
                DisplayName = tr._("Position"),
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.ERPDataTypeString,
            },
              new ExportField()
            {
                Name = URL_FIELD,
                DisplayName = tr._("URL"),
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.ERPDataTypeString,
            },
              new ExportField()
            {
                Name = BIRTHDAY_FIELD,
                DisplayName = tr._("Birthday"),
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.ERPDataTypeDate,
            },
              new ExportField()
            {
                Name = EMAIL_WORK_FIELD,
                DisplayName = tr._("Email (work)"),
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.ERPDataTypeString,
            },
              new ExportField()
            {
                Name = EMAIL_PRIVATE_FIELD,
                DisplayName = tr._("Email (private)"),
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.ERPDataTypeString,
            },
              new ExportField()
            {
                Name = EMAIL_OTHER_FIELD,
                DisplayName = tr._("Email (other)"),
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.ERPDataTypeString,
            },
              new ExportField()
            {
                Name = PHONE_WORK_FIELD,
                DisplayName = tr._("Phone (work)"),
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.ERPDataTypeString,
            },
              new ExportField()
            {
                Name = PHONE_PRIVATE_FIELD,
                DisplayName = tr._("Phone (private)"),
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.ERPDataTypeString,
            },
              new ExportField()
            {
                Name = PHONE_CELL_FIELD,
                DisplayName = tr._("Phone (cell)"),
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.ERPDataTypeString,
            },
             new ExportField()
            {
                Name = PHONE_OTHER_FIELD,
                DisplayName = tr._("Phone (other)"),
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.ERPDataTypeString,
            },
             new ExportField()
            {
                Name = FAX_WORK_FIELD,
                DisplayName = tr._("Fax (work)"),
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.ERPDataTypeString,
            },
             new ExportField()
            {
                Name = FAX_PRIVATE_FIELD,
                DisplayName = tr._("Fax (private)"),
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.ERPDataTypeString,
            },
            new ExportField()
            {
                Name = FAX_OTHER_FIELD,
                DisplayName = tr._("Fax (other)"),
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.ERPDataTypeString,
            },
            new ExportField()
            {
                Name = STREET_WORK,
                DisplayName = tr._("Street (work)"),
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.ERPDataTypeString,
            },
            new ExportField()
            {
                Name = ZIP_WORK,
                DisplayName = tr._("ZIP (work)"),
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.ERPDataTypeString,
            },
            new ExportField()
            {
                Name = CITY_WORK,
                DisplayName = tr._("City (work)"),
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.ERPDataTypeString,
            },
             new ExportField()
            {
                Name = REGION_WORK,
                DisplayName = tr._("Region (work)"),
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.ERPDataTypeString,
            }, 
            new ExportField()
            {
                Name = COUNTRY_WORK,
                DisplayName = tr._("Country (work)"),
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.ERPDataTypeString,
            },
            new ExportField()
            {
                Name = STREET_PRIVATE,
                DisplayName = tr._("Street (private)"),
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.ERPDataTypeString,
            },
            new ExportField()
            {
                Name = ZIP_PRIVATE,
                DisplayName = tr._("ZIP (private)"),
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.ERPDataTypeString,
            },
            new ExportField()
            {
                Name = CITY_PRIVATE,
                DisplayName = tr._("City (private)"),
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.ERPDataTypeString,
            },
             new ExportField()
            {
                Name = REGION_PRIVATE,
                DisplayName = tr._("Region (private)"),
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.ERPDataTypeString,
            },
             new ExportField()
            {
                Name = COUNTRY_PRIVATE,
                DisplayName = tr._("Country (private)"),
                Optional = true,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.ERPDataTypeString,
            },
           
        };

        /// <summary>
        /// Creates type instance
        /// </summary>
        /// <returns></returns>
        public static ExportTypeDefinition Create( )
        {
            // The additional config types tie the JSON stored in the export configuration to
            // vCardAdditionalConfigModel, which reads and writes it.
            return new ExportTypeDefinition()
            {
                DisplayName = tr._("File with contact data"),
                InternalName = EXPORT_TYPE_NAME,
                Version = 1,
                ExportTypeId = EXPORT_TYPE_ID,
                MultiExport = true,
                Fields = m_fields,
                ExporterType = typeof( vCardExporter ),
                FieldLabel = tr._("Fields on contact"),
                ActionName = "Generate contact file",
                IconName = "ExportContact.png",
                AdditionalConfigModelType = typeof( vCardAdditionalConfigModel ),
                AdditionalConfigControlType = typeof( vCardAdditionalConfigControl )
            };

     
        }
    }

}
