/*
 * Holds the DATEV exporter's extra settings as JSON-serialized strings, and provides a WPF control
 * to edit them.
 */
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Windows.Controls;
using MelnoTec.Common;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.Datev
{
    class DatevAdditionalConfig
    {
        /// <summary>
        /// Kept as a string like the other settings; the parameterless constructor assigns it to
        /// MaxReceiptFieldLength.
        /// </summary>
        internal const string DefaultMaxReceiptFieldLength = "12";

        /// <summary>
        /// Flags hold text such as "Yes" or "No" rather than bool.
        /// </summary>
        public string DoAggregate;
        /// <summary>
        /// Сохранять обьект из обмена в аккаунт
        /// </summary>
        public string SaveBPAccountAsAccount;
        /// <summary>
        /// Группировать
        /// </summary>
        public string DoGroup;
        /// <summary>
        /// Конфигурация группировки
        /// </summary>
        public string GroupField;
        /// <summary>
        /// Требовать сопоставление бух-счетов
        /// </summary>
        [DefaultValue("True")]
        public string EnforceAccounts;

        [DefaultValue("True")]
        public string AddLinkToDatev;
        /// <summary>
        /// Экспортировать документ
        /// </summary>
        [DefaultValue("True")]
        public string ExportDocAsLink;
        /// <summary>
        /// ID приложения
        /// </summary>
        public string LinkAppId;

        [DefaultValue(DefaultMaxReceiptFieldLength)]
        public string MaxReceiptFieldLength;

        /// <summary>
        /// Defaults are No for DoAggregate and DoGroup, a null GroupField, an empty LinkAppId and a
        /// length of "12". The other flags are Yes. Json.NET uses this public parameterless
        /// constructor when deserializing, so settings absent from the JSON keep these values.
        /// </summary>
        public DatevAdditionalConfig()
            : this("No", "Yes", "No", null, "Yes", "Yes", "Yes", string.Empty, DefaultMaxReceiptFieldLength)
        {

        }

        /// <summary>
        /// Arguments follow the field order; linkId fills LinkAppId.
        /// </summary>
        public DatevAdditionalConfig(string doAggregate, string saveBPAccountAsAccount, string doGroup, string groupField, string enforceAccounts, string addLinkToDatev, string exportDocAsLink, string linkId, string maxReceiptFieldLength)
        {
            DoAggregate = doAggregate;
            SaveBPAccountAsAccount = saveBPAccountAsAccount;
            DoGroup = doGroup;
            GroupField = groupField;
            EnforceAccounts = enforceAccounts;
            AddLinkToDatev = addLinkToDatev;
            ExportDocAsLink = exportDocAsLink;
            LinkAppId = linkId;
            MaxReceiptFieldLength = maxReceiptFieldLength;
        }
    }

    /// <summary>
    /// Логика взаимодействия для DatevAdditionalConfigControl.xaml
    /// </summary>
    public partial class DatevAdditionalConfigControl : UserControl
    {
        public DatevAdditionalConfigControl()
        {
            InitializeComponent();
        }
    }
}
