/*
 * Holds one payment group: the own account, initiator, execution date and flags its transactions
 * share, with count and control sum derived from the transaction list. Equality covers this shared
 * data but leaves out AllowGrouping and the transactions. The exporter relies on it to find groups
 * that may share a document or take merged transactions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.SepaExport
{
    internal class SepaGroup
    {
        public List<SepaTransaction> Transactions { get; } = new List<SepaTransaction>();

        public SepaGroup()
        {
            // The id is cut to 35 characters.
            GroupID = Guid.NewGuid().ToString().Substring(0, 35);
        }

        public string InitiatorName { get; set; }
        private string GroupID { get; }

        public bool BatchBooking { get; set; }
        public bool AllowGrouping { get; set; }

        public DateTime ExecutionDate { get; set; }

        public string MyName { get; set; }
        public string MyIBAN { get; set; }
        public string MyBIC { get; set; }

        public string CreditorIdentifier { get; set; }

        public int TransactionsCount => Transactions.Count;
        /// <summary>
        /// Adds up the already rounded amounts and gives zero for an empty group.
        /// </summary>
        public decimal ControlSum => Transactions.Sum(a => a.Amount);

        public bool UseB2B { get; set; }

        /// <summary>
        /// ExecutionDate is compared by date only, so different times on the same day still match.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is SepaGroup))
            {
                return false;
            }

            var group = obj as SepaGroup;
            return group.BatchBooking == BatchBooking
                   && group.MyBIC == MyBIC
                   && group.MyIBAN == MyIBAN
                   && group.MyName == MyName
                   && group.CreditorIdentifier == CreditorIdentifier
                   && group.UseB2B == UseB2B
                   && group.ExecutionDate.Date == ExecutionDate.Date
                   && group.InitiatorName == InitiatorName;
        }

        /// <summary>
        /// Built only from values that Equals compares, so equal groups get equal hashes in the
        /// exporter's HashSet and Dictionary.
        /// </summary>
        public override int GetHashCode()
        {
            return BatchBooking.GetHashCode()
                   + MyBIC?.GetHashCode()
                   ?? 1 + MyIBAN?.GetHashCode()
                   ?? 2 + MyName?.GetHashCode()
                   ?? 4 + CreditorIdentifier?.GetHashCode()
                   ?? 8 + InitiatorName?.GetHashCode()
                   ?? 16 + UseB2B.GetHashCode()
                   + ExecutionDate.Date.GetHashCode();
        }
    }
}
