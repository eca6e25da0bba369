/*
 * Describes one export field and turns it, together with its nested Fields, into a MgmtExportField
 * tree through ToConfig, where each child inherits the nearest non-null DMSField from its
 * ancestors.
 */
using MelnoTec.ERP.Connection;
using System.Collections.Generic;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport
{
	public class ExportField
	{
		#region Properties

		public string Name { get; set; }
		public string DMSField { get; set; }
		public string DisplayName { get; set; }
		public string DMSSubField { get; set; }
		public bool Optional { get; set; }
		/// <summary>
		/// Null means no type is set, and ToConfig passes it on as is.
		/// </summary>
		public ERPDataType? DataType { get; set; }
		public bool CanBeExpression { get; set; }
		public bool CanBeRef { get; set; }
		public bool CanBeSystemField { get; set; }
		public bool ShowInDialog { get; set; }
		/// <summary>
		/// Child fields, each converted with this field's resolved DMSField as its parent value.
		/// </summary>
		public IEnumerable<ExportField> Fields { get; set; }

		#endregion Properties

		#region Methods

		/// <summary>
		/// Builds a config field and recurses into Fields; a null Fields gives null SubFields
		/// rather than an empty array.
		/// </summary>
		public MgmtExportField ToConfig(string parentDMSField = null)
		{
			// For example, with parentDMSField "A" and a null DMSField, the config gets "A", and
			// so do all children lacking their own; an empty DisplayName falls back to Name.
			return new MgmtExportField
			{
				DMSField = DMSField ?? parentDMSField,
				Expression = null,
				Name = Name,
				DisplayName = string.IsNullOrEmpty(DisplayName) ? Name : DisplayName,
				CanBeExpression = CanBeExpression,
				CanBeRef = CanBeRef,
				IsDynamicField = false,
				DataType = DataType,
				Optional = Optional,
				DMSSubField = DMSSubField,
				CanBeSystemField = CanBeSystemField,
				ShowInDialog = ShowInDialog,
				SubFields = Fields?.Select(a => a.ToConfig(DMSField ?? parentDMSField)).ToArray()
			};
		}

		#endregion Methods
	}
}
