/*
 * Holds the twelve values of one booking and renders them as one comma-separated line. Each value
 * is nullable, so an unset field is passed as null to KarthagoLedger.Format, which produces the
 * text of each column.
 */
using System;
using System.Collections.Generic;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.Karthago
{
    /// <summary>
    /// Plain value holder with no checks; any field may be left unset.
    /// </summary>
    internal class KarthagoBooking
    {
        private double? _netto;
        private int? _taxId;
        private string _accountNo;
        private string _bookingText;
        private string _billingCircle;
        private string _tenantId;
        private DateTime? _validFrom;
        private DateTime? _validUntil;
        private int? _costId;
        private DateTime? _performanceDate;
        private double? _loanPart;
        private string _HDType;

        public KarthagoBooking() { }

        public double? Netto { get => _netto; set => _netto = value; }
        public int? TaxId { get => _taxId; set => _taxId = value; }
        public string AccountNo { get => _accountNo; set => _accountNo = value; }
        public string BookingText { get => _bookingText; set => _bookingText = value; }
        public string BillingCircle { get => _billingCircle; set => _billingCircle = value; }
        public string TenantId { get => _tenantId; set => _tenantId = value; }
        public DateTime? ValidFrom { get => _validFrom; set => _validFrom = value; }
        public DateTime? ValidUntil { get => _validUntil; set => _validUntil = value; }
        public int? CostId { get => _costId; set => _costId = value; }
        public DateTime? PerformanceDate { get => _performanceDate; set => _performanceDate = value; }
        public double? LoanPart { get => _loanPart; set => _loanPart = value; }
        public string HDType { get => _HDType; set => _HDType = value; }

        /// <summary>
        /// The column order is fixed by the order of the Add calls, Netto first and HDType last, so
        /// reordering them shifts every column of the output line. Parts are joined with plain
        /// commas, and no quoting is added at this level.
        /// </summary>
        public override string ToString()
        {
            List<string> fparts = new List<string>();
            fparts.Add(KarthagoLedger.Format(Netto));
            fparts.Add(KarthagoLedger.Format(TaxId));
            fparts.Add(KarthagoLedger.Format(AccountNo));
            fparts.Add(KarthagoLedger.Format(BookingText));
            fparts.Add(KarthagoLedger.Format(BillingCircle));
            fparts.Add(KarthagoLedger.Format(TenantId));
            fparts.Add(KarthagoLedger.Format(ValidFrom));
            fparts.Add(KarthagoLedger.Format(ValidUntil));
            fparts.Add(KarthagoLedger.Format(CostId));
            fparts.Add(KarthagoLedger.Format(PerformanceDate));
            fparts.Add(KarthagoLedger.Format(LoanPart));
            fparts.Add(KarthagoLedger.Format(HDType));
            return string.Join(",", fparts);
        }
    }
}
