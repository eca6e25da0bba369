/*
 * Date edit strategy that runs validation right after each successful spin up or down, so a spun
 * date is checked as the value changes.
 */
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Validation.Native;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    public class DateEditStrategyEx : DevExpress.Xpf.Editors.DateEditStrategy
    {
        public DateEditStrategyEx(DateEdit editor)
            : base(editor)
        {
        }

        protected override bool SpinUp()
        {
            if (base.SpinUp())
            {
                // Validation runs only when the base spin succeeded; a false result skips it and
                // is returned unchanged.
                this.DoValidate(UpdateEditorSource.ValueChanging);
                return true;
            }
            return false;
        }

        protected override bool SpinDown()
        {
            if (base.SpinDown())
            {
                this.DoValidate(UpdateEditorSource.ValueChanging);
                return true;
            }
            return false;
        }
    }
}
