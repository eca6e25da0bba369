/*
 * Holds a DATEV import file's name and content stream. It reports the size as the stream's Length,
 * or 0 when no stream is set, which requires a seekable stream.
 */
using MelnoTec.DMS.ClientPlugin.API;
using System.IO;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.DatevOnline.DatevConnect
{
	class DatevImportFileERP : IDatevImportFile
	{
		#region Fields

		private Stream fileContent;
		private string fileName;

		#endregion

		#region Constructors
		public DatevImportFileERP()
		{
		}
		#endregion

		#region Public Methods
		public Stream FileContent { get { return fileContent; } set { fileContent = value; } }
		public string FileName { get { return fileName; } set { fileName = value; } }
		public long FileSize { get { return this.FileContent == null ? 0 : this.FileContent.Length; } }
		#endregion
	}
}
