namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    /// <summary>
    /// The names of a view's phone column, the expression column the phone settings add to the view (its marker in
    /// the column's extended configuration, its field, the configuration key of its output type, and the
    /// availability expression it is always shown with).
    /// </summary>
    internal static class ERPUtil
    {
        public const string ExtendedConfigurationPhone = ConfigurationKeys.CONFIG_PHONE_INFOS;
        public const string SearchColumnPhoneField = "PhoneInfo";
        public const string SearchColumnExpressionOutputName = MgmtPropertyKeys.ExpressionDataType;
        public const string AvailableGridBindingExpression = ErpSession.DbTrue;
    }
}
