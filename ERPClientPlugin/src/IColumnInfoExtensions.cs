/*
 * Decides whether a column holds text: text and binary columns do, and so do expression columns
 * stored as text, unless they are shown as mail or URL.
 */
using MelnoTec.ERP.Connection;
using System.Windows;
namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal static class IColumnInfoExtensions
    {
        public static bool IsTextColumn(this IColumnInfo vc)
        {
            if (vc.DataType == MelnoTec.ERP.Connection.ERPDataType.Text || vc.DataType == MelnoTec.ERP.Connection.ERPDataType.Binary)
                return true;
            else if (vc.DataType == MelnoTec.ERP.Connection.ERPDataType.Expression && vc.StorageType == MelnoTec.ERP.Connection.ERPStorageType.Text && vc.ExpressionDisplayType != ERPExpressionDisplayType.Mail && vc.ExpressionDisplayType != ERPExpressionDisplayType.URL)
                return true;

            return false;
        }
    }
}
