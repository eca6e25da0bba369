namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Kind of editor a configuration dialog shows for a setting (SimpleConfigDialogAttribute).
    /// </summary>
    public enum SettingsType
    {
        Boolean,
        String,
        StringList,
        Label,
        Mask,
        DecimalMask,
        IntNumber,
        NonNegIntNumber,
        Decimal,
        Date,
        Time,
        DateTime,
        Enum,
        EnumValue,
        Expression,
        TableRefExpression,
        TableColumn,
        TableColumnsRef,
        TableColumnsExRef,
        TagColumn,
        ExtractionConfig,
        AdditionalActions,
        ViewAction,
        Dialog,
        FilterDialog,
    }
}
