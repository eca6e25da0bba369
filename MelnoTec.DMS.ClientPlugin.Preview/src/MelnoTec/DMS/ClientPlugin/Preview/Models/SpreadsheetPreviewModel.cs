/*
 * Loads a spreadsheet file into a DevExpress Workbook for display, with paging turned off.
 */
using DevExpress.Spreadsheet;
using DevExpress.Xpf.Spreadsheet;

namespace MelnoTec.DMS.ClientPlugin.Preview.Models
{
    internal class SpreadsheetPreviewModel : PreviewModelBase
    {
        public Workbook Workbook { get; }

        public override bool CanChangePage => false;

        public SpreadsheetPreviewModel(API.IPreviewInfo info)
            : base(info)
        {
            Workbook workBook = new Workbook();
            // The whole workbook is loaded during construction; a load failure leaves the
            // constructor with an exception.
            workBook.LoadDocument(info.Uri.LocalPath);
            Workbook = workBook;
        }
    }
}
