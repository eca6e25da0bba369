/*
 * Clones a DatevProLedger record by building a new instance and copying its properties one by one;
 * a null source gives null. Every property is assigned directly except File. File goes through the
 * mapper as a FileDataInfo to FileDataInfo pair, which is the pair FileDataInfoCloneMapper
 * handles. Values such as BookingText or DocumentLink are assigned as they are.
 */
using MelnoTec.DMS.ClientPlugin.ERP.DataExport.Datev;

namespace MelnoTec.DMS.ClientPlugin.ERP.Mapping
{
    #region DatevProLedger

    [MelnoTec.Mapping.Abstractions.GeneratedMapper(typeof(DatevProLedger), typeof(DatevProLedger))]
    class DatevProLedgerMapper : MelnoTec.Mapping.Abstractions.TypeMapperBase<DatevProLedger, DatevProLedger>
    {
        protected override DatevProLedger Map(DatevProLedger source, MelnoTec.Mapping.Abstractions.IMapper mapper)
        {
            if (source == null) return null;
            // Any property added to DatevProLedger must be listed here, or the clone leaves it at
            // its default. For example, a ledger with Amount 100 and File set yields a copy with
            // Amount 100 and a File produced by the FileDataInfo mapping.
            return new DatevProLedger()
            {
                SaveBPAccountAsAccount = source.SaveBPAccountAsAccount,
                Amount = source.Amount,
                BPAccountNo = source.BPAccountNo,
                CurrenyCode = source.CurrenyCode,
                Date = source.Date,
                PerformanceDate = source.PerformanceDate,
                InvoiceId = source.InvoiceId,
                InvoiceId2 = source.InvoiceId2,
                IsEK = source.IsEK,
                BookingText = source.BookingText,
                EUState_VatId = source.EUState_VatId,
                AssesmentYear = source.AssesmentYear,
                Kost1 = source.Kost1,
                Kost2 = source.Kost2,
                KostAmount = source.KostAmount,
                KostDate = source.KostDate,
                AccountNo = source.AccountNo,
                BuCode = source.BuCode,
                DMSId = source.DMSId,
                DiscountAmount = source.DiscountAmount,
                GroupDate = source.GroupDate,
                DocumentLink = source.DocumentLink,
                File = mapper.Map<App.Connect.FileDataInfo, App.Connect.FileDataInfo>(source.File),
                DocumentName = source.DocumentName,
                DocumentStorage1 = source.DocumentStorage1,
                DocumentStorage2 = source.DocumentStorage2,
                DocumentStorage2Id = source.DocumentStorage2Id,
                DocumentStorage3 = source.DocumentStorage3,
                DocumentStorage4 = source.DocumentStorage4,
            };
        }
    }

    #endregion
}
