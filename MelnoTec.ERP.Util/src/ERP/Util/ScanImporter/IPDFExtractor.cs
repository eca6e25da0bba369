using MelnoTec.ERP.Connection;
namespace MelnoTec.ERP.Util.ScanImporter;

/// <summary>
/// What PDFExtractor needs from its host: the ERP connection that resolves barcodes, the scan
/// import action, and the wait messages shown while pages are read.
/// </summary>
public interface IPDFExtractor
{
	ERPConnection ERPConnection { get; }

	ERPViewAction ViewAction { get; }

	void SetWaitMessage(string message);

	void SetWaitSubMessage(string message);
}
