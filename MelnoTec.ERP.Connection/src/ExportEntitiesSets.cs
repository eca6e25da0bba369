/*
 * Plain data classes for export results: a main set with entities, property descriptions, files
 * and message texts, plus subsets and an end marker. Unlike the BindableClass types, they use
 * auto-properties and raise no change notices.
 */
namespace MelnoTec.ERP.Connection {
	using System.Collections.Generic;

	public class ExportEntitiesSets {
		public ExportEntitiesMainSet MainSet { get; set; }

		public ExportEntitiesSubSet[] SubSets { get; set; }
	}

	public class ERPExportEntityProperty {
		public ERPDataType DataType { get; set; }

		public Dictionary<string, string> Properties { get; set; }
	}

	public class ExportEntitiesMainSet {
		public string DisplayName { get; set; }

		public ERPExportEntity[] Entities { get; set; }

		public Dictionary<string, ERPExportEntityProperty> Properties { get; set; }

		public ERPEntity[] ERPEntities { get; set; }

		public ERPDialogConfig Dialog { get; set; }

		/// <summary>
		/// Maps a string key to raw bytes; nothing here limits the count or size.
		/// </summary>
		public Dictionary<string, byte[]> Files { get; set; }

		/// <summary>
		/// Error, Warning, Info and Question are independent strings; several can be set at once.
		/// </summary>
		public string Error { get; set; }

		public string Warning { get; set; }

		public string Info { get; set; }

		public string Question { get; set; }
	}

	public class ExportEntitiesSubSet {
		public string DisplayName { get; set; }

		public ERPExportEntity[] Entities { get; set; }

		public Dictionary<string, ERPExportEntityProperty> Properties { get; set; }
	}

	public class ExportEntitiesEnd {
		public bool End { get; set; }
	}
}
