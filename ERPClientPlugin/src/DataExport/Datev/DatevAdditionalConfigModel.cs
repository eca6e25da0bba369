/*
 * Edits the extra settings of an export configuration as nine string expressions, held in the base
 * class's GetValue/SetValue store. SetData must run first. It reads the stored JSON, or a default
 * object if the JSON is missing or invalid, and migrates plain legacy values into expressions. It
 * then keeps that object as the baseline and unmasks each value into its property. HasChanged
 * compares the properties against the baseline, and GetData masks them back and serializes them to
 * JSON. Changing DoGroupExpression or ExportDocAsLinkExpression refreshes the matching read-only
 * flag, and switching grouping off clears the group field.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using Newtonsoft.Json;
using System;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.Datev
{
    internal class DatevAdditionalConfigModel : AdditionalConfigModelBase
    {
        /// <summary>
        /// Baseline captured by SetData. It stays null until SetData has run, and HasChanged treats
        /// that state as changed.
        /// </summary>
        private DatevAdditionalConfig m_initConfig;

        public DatevAdditionalConfigModel()
        {
        }

        public override bool HasChanged
        {
            get
            {
                // Before SetData there is nothing to compare against, so the model always reports
                // a change.
                if (m_initConfig == null)
                    return true;

                // Each of the nine properties is compared as a string against its baseline value
                // passed through UnmaskExpression, so the two sides are in the same unmasked form.
                return DoAggregateExpression != UnmaskExpression(m_initConfig.DoAggregate)
                    || SaveBPAccountAsAccountExpression != UnmaskExpression(m_initConfig.SaveBPAccountAsAccount)
                    || DoGroupExpression != UnmaskExpression(m_initConfig.DoGroup)
                    || GroupFieldExpr != UnmaskExpression(m_initConfig.GroupField)
                    || EnforceAccountsExpression != UnmaskExpression(m_initConfig.EnforceAccounts)
                    || AddLinkToDatevExpression != UnmaskExpression(m_initConfig.AddLinkToDatev)
                    || ExportDocAsLinkExpression != UnmaskExpression(m_initConfig.ExportDocAsLink)
                    || LinkAppIdExpression != UnmaskExpression(m_initConfig.LinkAppId)
                    || MaxReceiptFieldLengthExpression != UnmaskExpression(m_initConfig.MaxReceiptFieldLength);
            }
        }

        public override string GetData()
        {
            // The constructor arguments are positional, so this order must match the constructor's
            // parameter order. Each property is masked again before serialization, which is the
            // reverse of how SetData loads it.
            return JsonConvert.SerializeObject(new DatevAdditionalConfig(
                    MaskExpression(DoAggregateExpression),
                    MaskExpression(SaveBPAccountAsAccountExpression),
                    MaskExpression(DoGroupExpression),
                    MaskExpression(GroupFieldExpr),
                    MaskExpression(EnforceAccountsExpression),
                    MaskExpression(AddLinkToDatevExpression),
                    MaskExpression(ExportDocAsLinkExpression),
                    MaskExpression(LinkAppIdExpression),
                    MaskExpression(MaxReceiptFieldLengthExpression)
                    ));
        }

        public override void SetData(MelnoTec.ERP.Connection.MgmtExportConfiguration config, MgmtEditExportConfigModel parent)
        {
            // The property name is used exactly as declared on the connection type.
            var additionalConfigJson = config.AdditioanlConfigJson;
            Parent = parent;

            DatevAdditionalConfig additionalConfig = null;

            // A null or empty string skips parsing and falls through to the default object below.
            if (!string.IsNullOrEmpty(additionalConfigJson))
            {
                try
                {
                    additionalConfig = JsonConvert.DeserializeObject<DatevAdditionalConfig>(additionalConfigJson);
                }
                catch (Exception ex)
                {
                    // A parse error is only logged and then swallowed, so a corrupt stored value
                    // silently loads as defaults instead of failing the dialog.
                    Logging.WriteException(ex);
                }
            }

            if (additionalConfig == null)
            {
                additionalConfig = new DatevAdditionalConfig();
            }

            // This stores a reference and not a copy. The migration steps below change the same
            // instance, so the baseline holds the migrated values and a freshly loaded legacy
            // config does not show as changed.
            m_initConfig = additionalConfig;

            // Values stored without a mask are converted into expressions. These six flags go
            // through ToBool first, so a plain value becomes a boolean expression. Values that are
            // already masked or empty are left as they are.
            if (!string.IsNullOrEmpty(additionalConfig.DoAggregate) && !IsMaskedExpression(additionalConfig.DoAggregate))
                additionalConfig.DoAggregate = MigrateExpression(UtilityFunctions.ToBool(additionalConfig.DoAggregate));

            // Each check needs both a non-empty value and no mask. Empty values would otherwise be
            // turned into a bool, and already-masked ones would be migrated twice.
            if (!string.IsNullOrEmpty(additionalConfig.SaveBPAccountAsAccount) && !IsMaskedExpression(additionalConfig.SaveBPAccountAsAccount))
                additionalConfig.SaveBPAccountAsAccount = MigrateExpression(UtilityFunctions.ToBool(additionalConfig.SaveBPAccountAsAccount));

            if (!string.IsNullOrEmpty(additionalConfig.EnforceAccounts) && !IsMaskedExpression(additionalConfig.EnforceAccounts))
                additionalConfig.EnforceAccounts = MigrateExpression(UtilityFunctions.ToBool(additionalConfig.EnforceAccounts));

            if (!string.IsNullOrEmpty(additionalConfig.DoGroup) && !IsMaskedExpression(additionalConfig.DoGroup))
                additionalConfig.DoGroup = MigrateExpression(UtilityFunctions.ToBool(additionalConfig.DoGroup));

            if (!string.IsNullOrEmpty(additionalConfig.AddLinkToDatev) && !IsMaskedExpression(additionalConfig.AddLinkToDatev))
                additionalConfig.AddLinkToDatev = MigrateExpression(UtilityFunctions.ToBool(additionalConfig.AddLinkToDatev));

            if (!string.IsNullOrEmpty(additionalConfig.ExportDocAsLink) && !IsMaskedExpression(additionalConfig.ExportDocAsLink))
                additionalConfig.ExportDocAsLink = MigrateExpression(UtilityFunctions.ToBool(additionalConfig.ExportDocAsLink));

            // GroupField and MaxReceiptFieldLength are migrated from their raw text without a bool
            // conversion. LinkAppId is never migrated here.
            if (!string.IsNullOrEmpty(additionalConfig.GroupField) && !IsMaskedExpression(additionalConfig.GroupField))
                additionalConfig.GroupField = MigrateExpression(additionalConfig.GroupField);

            if (!string.IsNullOrEmpty(additionalConfig.MaxReceiptFieldLength) && !IsMaskedExpression(additionalConfig.MaxReceiptFieldLength))
                additionalConfig.MaxReceiptFieldLength = MigrateExpression(additionalConfig.MaxReceiptFieldLength);

            // The properties are filled only after all migrations, so every one of them receives
            // the expression form.
            DoAggregateExpression = UnmaskExpression(additionalConfig.DoAggregate);
            SaveBPAccountAsAccountExpression = UnmaskExpression(additionalConfig.SaveBPAccountAsAccount);
            EnforceAccountsExpression = UnmaskExpression(additionalConfig.EnforceAccounts);
            // DoGroupExpression is set before GroupFieldExpr on purpose. If the stored grouping
            // value is "0", its setter clears the group field, and the next line then restores the
            // stored value.
            DoGroupExpression = UnmaskExpression(additionalConfig.DoGroup);
            GroupFieldExpr = UnmaskExpression(additionalConfig.GroupField);
            AddLinkToDatevExpression = UnmaskExpression(additionalConfig.AddLinkToDatev);
            ExportDocAsLinkExpression = UnmaskExpression(additionalConfig.ExportDocAsLink);
            LinkAppIdExpression = UnmaskExpression(additionalConfig.LinkAppId);
            MaxReceiptFieldLengthExpression = UnmaskExpression(additionalConfig.MaxReceiptFieldLength);
        }

        /// <summary>
        /// Only the exact string "0" locks the group field. A null or empty DoGroupExpression
        /// leaves it editable unless the whole model is read-only.
        /// </summary>
        public bool IsReadOnlyGroup => IsReadOnly || DoGroupExpression == "0";

        public bool IsReadOnlyExportLink => IsReadOnly || ExportDocAsLinkExpression == "0";

        public string DoAggregateExpression
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string AddLinkToDatevExpression
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string ExportDocAsLinkExpression
        {
            get => GetValue<string>();
            set
            {
                // The dependent flag is raised only when SetValue reports a real change, which
                // avoids redundant UI notifications.
                if (SetValue(value))
                {
                    RaisePropertyChanged(nameof(IsReadOnlyExportLink));
                }
            }
        }

        public string LinkAppIdExpression
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string DoGroupExpression
        {
            get => GetValue<string>();
            set
            {
                // Both side effects run only on an actual change, so setting the same value twice
                // does not clear the group field again.
                if (SetValue(value))
                {
                    RaisePropertyChanged(nameof(IsReadOnlyGroup));
                    // Null, empty or "0" means grouping is off. The group field is then blanked,
                    // which also makes HasChanged true if the baseline had a group field.
                    if (string.IsNullOrEmpty(value) || value == "0")
                        GroupFieldExpr = string.Empty;
                }
            }
        }

        public string EnforceAccountsExpression
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string GroupFieldExpr
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string SaveBPAccountAsAccountExpression
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string MaxReceiptFieldLengthExpression
        {
            get => GetValue<string>();
            set => SetValue(value);
        }
    }
}
