/*
 * Date editor that swaps in DateEditStrategyEx, so spinning the date triggers validation.
 */
using DevExpress.Xpf.Editors;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    public class DateEditEx : DevExpress.Xpf.Editors.DateEdit
    {
        protected override DevExpress.Xpf.Editors.EditStrategyBase CreateEditStrategy()
        {
            return new DateEditStrategyEx(this);
        }
    }
}
