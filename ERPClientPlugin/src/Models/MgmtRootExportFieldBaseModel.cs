/*
 * Base for the root node of an export field tree. The node itself has no field, so GetField yields
 * null. The node is read-only, and its name can be edited only when the constructor allowed it and
 * the parent is not read-only. It counts as changed when its name differs from the name it was
 * created with or when the base reports a change. It is valid when the name is non-empty and the
 * child names are set and unique.
 */
using System;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
	abstract class MgmtRootExportFieldBaseModel : MgmtEditExportBaseModel
	{
		private bool m_AllowEditingOfName;
		private string m_InitialName;

		public MgmtRootExportFieldBaseModel(String name, IMgmtExportModel parent, Boolean allowEditingOfName, Boolean isNew) : base(parent, isNew)
		{
			FieldName = name;
			m_AllowEditingOfName = allowEditingOfName;
			m_InitialName = name;
		}
		public override bool HasChanged
		{
			get
			{
				// Uses a case-sensitive, culture-aware comparison, so renaming back to the initial
				// name clears the flag.
				return String.Compare(FieldName, m_InitialName) != 0 || base.HasChanged;
			}
		}

		public override Boolean IsDynamicField => false;

		public override Boolean IsReadOnly => true;

		public override MgmtFieldWrapperBase TableColumn { get; set; }

		public override void Reset()
		{
			ResetChilds();
		}

		public override Boolean AllowAddFields => true;

		public override Boolean IsValid => !String.IsNullOrEmpty(FieldName) && ChildNamesAreSetAndUnique();

		public override String FieldName
		{
			get {
				return GetValue<String>();
			}
			set {
				if (SetValue(value))
				{
					// The display text depends on the field name, so it is refreshed whenever it
					// really changes.
					RaisePropertiesChanged(nameof(DisplayName));
				}
			}
		}

		protected override MgmtExportField GetField()
		{
			return null;
		}

		public override Boolean ShowFieldSelection => false;

		public override Boolean BoldText => true;

		/// <summary>
		/// A read-only parent overrides the flag passed to the constructor.
		/// </summary>
		public override Boolean AllowEditingOfName => m_AllowEditingOfName && !Parent.IsReadOnly;
	}
}
