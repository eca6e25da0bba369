/*
 * Overrides the captions of nine DevExpress pivot grid string ids with German texts passed through
 * tr._, and leaves every other id to the resource-based base localizer.
 */
using DevExpress.XtraPivotGrid.Localization;
using MelnoTec.Common;

namespace MelnoTec.DMS.ClientPlugin.ERP.Pivot
{
	class PivotGridLocalizerEx : PivotGridResLocalizer
	{
		public PivotGridLocalizerEx()
		{
		}

		public override string GetLocalizedString(PivotGridStringId id)
		{
			switch (id)
			{
				case PivotGridStringId.ConditionNoCalculation:
					return tr._("Keine Berechnung");
				case PivotGridStringId.ConditionSum:
					return tr._("Summe");
				case PivotGridStringId.ConditionCount:
					return tr._("Anzahl");
				case PivotGridStringId.ConditionMin:
					return tr._("Minimum");
				case PivotGridStringId.ConditionMax:
					return tr._("Maximum");
				case PivotGridStringId.ConditionAverage:
					return tr._("Durchschnitt");
				case PivotGridStringId.ConditionMultiplication:
					return tr._("Multiplikation");
				case PivotGridStringId.ConditionStdDev:
					return tr._("StdAbw(fehler)");
				case PivotGridStringId.cbDragDropFieldsCaption:
					return tr._("Felder sortieren");
			}
			// Any id not matched above falls through to here, so the base class keeps supplying
			// its stock text for it.
			return base.GetLocalizedString(id);
		}
	}
}
