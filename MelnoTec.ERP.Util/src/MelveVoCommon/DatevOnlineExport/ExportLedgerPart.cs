using System;
using MelnoTec.Common;

namespace MelveVoCommon.DatevOnlineExport
{
    /// <summary>
    /// One booking line of an invoice (ExportLedger.Parts): amount, account, tax, cost centres,
    /// discount.
    /// </summary>
    public class ExportLedgerPart
    {
        /// <summary>
        /// Check rejects booking texts longer than this many characters (string.Length); a null
        /// text passes.
        /// </summary>
        public const int BookingTextMaxLength = 60;

        public double Amount { get; set; }

        public DateTime? DeliveryDate { get; set; }

        public string BookingText { get; set; }

        public uint? AccountNo { get; set; }

        public decimal? Tax { get; set; }

        public byte? BuCode { get; set; }

        public decimal? DiscountPercentage { get; set; }

        public decimal? DiscountAmount { get; set; }

        public string Kost1 { get; set; }

        public string Kost2 { get; set; }

        public decimal? KostAmount { get; set; }

        /// <summary>
        /// False with the reason when the line cannot be written into the ledger file.
        /// </summary>
        public bool Check(ExportLedger ledger, out string message)
        {
            // Stays empty when the line passes, so callers only read it on false.
            message = string.Empty;
            if (BookingText != null && BookingText.Length > BookingTextMaxLength)
            {
                message = tr._("Der Buchungstext '{0}' der Rechnung {1} ist länger als {2} Zeichen.", BookingText, ledger.InvoiceId, BookingTextMaxLength);
                return false;
            }
            return true;
        }

        internal Ledger.ledgerEntry ToDatevType(ExportLedger ledger)
        {
            Ledger.ledgerEntry entry;
            // IsEK decides the element type: payable entries carry the supplier's name and city,
            // receivable ones the customer's.
            if (ledger.IsEK)
                entry = new Ledger.accountsPayableLedger { supplierName = ledger.BPName, supplierCity = ledger.BPCity };
            else
                entry = new Ledger.accountsReceivableLedger { customerName = ledger.BPName, customerCity = ledger.BPCity };
            entry.date = ledger.Date;
            entry.amount = ExportLedger.ToAmount(Amount);
            // Each nullable goes over as a value plus its ...Specified flag. Without a value, the
            // default written into the field is not serialized and the element is left out.
            entry.discountAmount = DiscountAmount.GetValueOrDefault();
            entry.discountAmountSpecified = DiscountAmount.HasValue;
            entry.accountNo = AccountNo.GetValueOrDefault();
            entry.accountNoSpecified = AccountNo.HasValue;
            entry.buCode = BuCode.GetValueOrDefault();
            entry.buCodeSpecified = BuCode.HasValue;
            entry.costAmount = KostAmount.GetValueOrDefault();
            entry.costAmountSpecified = KostAmount.HasValue;
            // Empty strings become null so the serializer leaves the element out instead of
            // writing an empty one.
            entry.costCategoryId = NullIfEmpty(Kost1);
            entry.costCategoryId2 = NullIfEmpty(Kost2);
            entry.tax = Tax.GetValueOrDefault();
            entry.taxSpecified = Tax.HasValue;
            entry.information = NullIfEmpty(ledger.Message);
            // Currency code and invoice id are passed as they are, so an empty string here is
            // written as an empty element.
            entry.currencyCode = ledger.CurrenyCode;
            entry.invoiceId = ledger.InvoiceId;
            entry.bookingText = NullIfEmpty(BookingText);
            entry.partyId = NullIfEmpty(ledger.PartyId);
            entry.paidAt = ledger.PaidAt.GetValueOrDefault();
            entry.paidAtSpecified = ledger.PaidAt.HasValue;
            entry.internalInvoiceId = NullIfEmpty(ledger.InternalInvoiceID);
            entry.vatId = NullIfEmpty(ledger.VatId);
            entry.iban = NullIfEmpty(ledger.IBAN);
            entry.swiftCode = NullIfEmpty(ledger.SwiftCode);
            entry.bankCountry = NullIfEmpty(ledger.BankCountry);
            entry.bpAccountNo = ledger.BPAccountNo.GetValueOrDefault();
            entry.bpAccountNoSpecified = ledger.BPAccountNo.HasValue;
            entry.deliveryDate = DeliveryDate.GetValueOrDefault();
            entry.deliveryDateSpecified = DeliveryDate.HasValue;
            entry.dueDate = ledger.DueDate.GetValueOrDefault();
            entry.dueDateSpecified = ledger.DueDate.HasValue;
            entry.discountPercentage = DiscountPercentage.GetValueOrDefault();
            entry.discountPercentageSpecified = DiscountPercentage.HasValue;
            entry.discountPaymentDate = ledger.DiscountPaymentDate.GetValueOrDefault();
            entry.discountPaymentDateSpecified = ledger.DiscountPaymentDate.HasValue;
            return entry;
        }

        /// <summary>
        /// Only null and "" become null; whitespace-only text is kept.
        /// </summary>
        internal static string NullIfEmpty(string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }
}
