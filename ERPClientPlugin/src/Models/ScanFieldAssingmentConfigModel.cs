/*
 * Holds the editable Value and Expression for one table column in a scan profile, and compares
 * them with the stored field assignment to detect edits; the reset command clears only Value.
 */
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Util;
using DevExpress.Mvvm;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
	internal class ScanFieldAssingmentConfigModel : BindableBase
	{
		public ScanFieldAssingmentConfigModel(MgmtEditScanProfileModel parent, MgmtTableColumn field)
		{
			Parent = parent;
			Field = field;

			ResetCommand = new DelegateCommand(DoReset, CanReset);
		}

		public DelegateCommand ResetCommand { get; private set; }

		public MgmtTableColumn Field { get { return GetValue<MgmtTableColumn>(); } private set { SetValue(value); } }
		public string Value { get { return GetValue<string>(); } set { SetValue(value); } }
		public string Expression { get { return GetValue<string>(); } set { SetValue(value); } }
		public MgmtEditScanProfileModel Parent { get { return GetValue<MgmtEditScanProfileModel>(); } private set { SetValue(value); } }

		public bool HasValue => !string.IsNullOrEmpty(Value) || !string.IsNullOrEmpty(Expression);

		/// <summary>
		/// The stored assignment is read with null-conditional access, so when no assignment is
		/// stored, any non-null Value or Expression counts as changed.
		/// </summary>
		public bool HasChanged
		{
			get
			{
				if (Expression != m_dbCfg?.Expression) return true;
				if (Value != m_dbCfg?.Value) return true;

				return false;
			}
		}

		private MgmtScanProfileFieldAssignment m_dbCfg;
		public MgmtScanProfileFieldAssignment DBCfg
		{
			get { return m_dbCfg; }
			// Assigning the stored record also copies its Expression and Value into the editable
			// properties, so HasChanged is false right after.
			set
			{
				m_dbCfg = value;
				Expression = m_dbCfg?.Expression;
				Value = m_dbCfg?.Value;
			}
		}

		private void DoReset()
		{
			if (Value != null)
			{
				Value = null;
			}
		}

		private bool CanReset()
		{
			return !string.IsNullOrEmpty(Value);
		}
	}
}
