/*
 * Carries the settings for one export header. Derived properties resolve the date range and batch
 * name from optional values with fallbacks. Equals and GetHashCode let instances be compared by
 * their batch and client settings.
 */
using System;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.Datev
{
	class DatevProHeaderInformation
	{
		public DatevProHeaderInformation()
		{

		}

		public int ConsultantID { get; set; }
		public int ClientID { get; set; }
		public DateTime FYBegin { get; set; }
		public DateTime? Month { get; set; }
		public int LedgerAccountLength { get; set; }
		public DateTime? BatchBegin { get; set; }
		public DateTime StartDate => BatchBegin ?? MinDate;

		public DateTime EndDate => BatchEnd ?? MaxDate;
		public DateTime MinDate { get; set; }
		public DateTime MaxDate { get; set; }
		public DateTime? BatchEnd { get; set; }
		public string BatchName { get; set; }
		public int HeaderVersion { get; set; }
		public int Category { get; set; }
		public string FormatName { get; set; }
		public int FormatVersion { get; set; }
		/// <summary>
		/// A non-empty BatchName wins. Otherwise the name is "DMS_EXPORT_" followed by the year and
		/// month of Month, or of StartDate when Month is null; for a March month this ends in
		/// "-03".
		/// </summary>
		public string OutputBatchName
		{
			get
			{
				if (!String.IsNullOrEmpty(this.BatchName))
					return this.BatchName;
				else if (this.Month != null)
					return "DMS_EXPORT_"+this.Month.Value.ToString("yyyy-MM");
				else
					return "DMS_EXPORT_"+this.StartDate.ToString("yyyy-MM");
			}
		}

		public string Initials { get; set; }

		/// <summary>
		/// Compares only the batch dates, BatchName, client, consultant, FYBegin, Month and
		/// LedgerAccountLength; MinDate, MaxDate, format fields and Initials are ignored.
		/// </summary>
		public override bool Equals(object obj)
		{
			if(obj == this)
				return true;

			if(!(obj is DatevProHeaderInformation))
				return false;

			var other = obj as DatevProHeaderInformation;

			return other.BatchBegin == this.BatchBegin && other.BatchEnd == this.BatchEnd && other.BatchName == this.BatchName &&
				   other.ClientID == this.ClientID && other.ConsultantID == this.ConsultantID && other.FYBegin == this.FYBegin &&
				   other.Month == this.Month && other.LedgerAccountLength == this.LedgerAccountLength;
		}

		/// <summary>
		/// Uses the hash of the first set value among BatchBegin, BatchEnd and BatchName. Otherwise
		/// it sums the ClientID, ConsultantID, FYBegin and Month hashes, and falls to
		/// LedgerAccountLength's hash when Month is null.
		/// </summary>
		public override int GetHashCode()
		{
			return BatchBegin?.GetHashCode() ?? (BatchEnd?.GetHashCode() ?? (BatchName?.GetHashCode() ?? (ClientID.GetHashCode() + ConsultantID.GetHashCode() + FYBegin.GetHashCode() + Month?.GetHashCode() ?? LedgerAccountLength.GetHashCode())));
		}
	}
}
