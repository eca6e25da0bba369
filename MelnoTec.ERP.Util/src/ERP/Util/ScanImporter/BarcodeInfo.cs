/*
 * Plain holder for one barcode's text, type, bounding box edges and direction.
 */
using MelnoTec.ERP.Connection;
namespace MelnoTec.ERP.Util.ScanImporter;

public class BarcodeInfo
{
	public string Barcode { get; set; }

	public string Type { get; set; }

	public int Left { get; set; }

	public int Top { get; set; }

	public int Right { get; set; }

	public int Bottom { get; set; }

	public BarcodeDirection Direction { get; set; }
}
