namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
	using System;
	using System.Collections.Generic;
	using MelnoTec.ERP.Util.DataImport;

	/// <summary>
	/// Represents a model for importing VCF contact cards.
	/// </summary>
	internal class VcfImportModel
		: ImportModelBase
	{
		/// <summary>
		/// Initializes a new instance of the VcfImportModel class.
		/// </summary>
		/// <param name="config">The import configuration. It is not evaluated.</param>
		public VcfImportModel(string config)
		{

		}


		/// <inheritdoc />
		public override bool HasFields
		{
			get
			{
				// Fixed answers: a card import always has fields and is always valid, with no
				// template support.
				return true;
			}
		}

		/// <inheritdoc />
		public override bool IsValid
		{
			get
			{
				return true;
			}
		}

		/// <inheritdoc />
		public override string ImportType
		{
			get
			{
				return "Vcf";
			}
		}

		/// <inheritdoc />
		public override string ConfigurationJson
		{
			get
			{
				// There is no configuration to store, so the JSON is empty.
				return String.Empty;
			}
		}

		/// <inheritdoc />
		public override void DoCreateTemplate(string name, IEnumerable<DataImportField> fields)
		{

		}

		/// <inheritdoc />
		public override bool CanCreateTemplate
		{
			get
			{
				return false;
			}
		}
	}
}
