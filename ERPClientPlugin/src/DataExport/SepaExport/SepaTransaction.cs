/*
 * Holds one SEPA transaction's payment data together with the ERP entities it came from, and
 * builds a combined remittance text when two transactions are joined. If an edit model and a
 * script are present, the text comes from running that script over both transactions' entities;
 * otherwise the two remittance texts are joined with a slash.
 */
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Scripting;
using System.Linq;
using System.Collections.Generic;
using MelnoTec.ERP.Connection;
using System;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.SepaExport
{
    class SepaTransaction
    {
        private EntityEditModel m_model;
        private string m_script;
        #region Properties
        /// <summary>
        /// Entities behind this transaction; GetRemittanceInformation hands them to the script
        /// ahead of the other transaction's entities.
        /// </summary>
        public List<ERPEntity> Entities { get; } = new List<ERPEntity>( );
        #endregion //Properties

        public SepaTransaction(EntityEditModel model, string script)
        {
            m_model = model;
            m_script = script;
            // Guid.ToString() gives 36 characters in its default dashed form, so taking the first
            // 35 drops the last hex digit. The ID is set only here and stays fixed for the
            // object's lifetime.
            TransactionId = Guid.NewGuid( ).ToString( ).Substring( 0, 35 );
        }
        #region Public Properties
        /// <summary>
        /// Übergeordnete Payment Information
        /// </summary>
        public bool AllowMerging { get; set; }

        /// <summary>
        /// Transaktionsbetrag
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// Name Kontoinhaber Empfänger
        /// </summary>
        public string OtherName
        {
            get; set;
        }

        /// <summary>
        /// IBAN Empfänger
        /// </summary>
        public string OtherIBAN
        {
            get; set;
        }

        /// <summary>
        /// BIC des Empfänger
        /// </summary>
        public string OtherBIC
        {
            get; set;
        }

        /// <summary>
        /// Mandatsreferenz
        /// </summary>
        public string MandateId
        {
            get; set;
        }

        /// <summary>
        /// Datum des Mandats
        /// </summary>
        public DateTime? DateOfSignature
        {
            get; set;
        }

        /// <summary>
        /// End to End ID beim Lastschrifteinzug
        /// </summary>
        internal string TransactionId
        {
            get;
        }

        /// <summary>
        /// Verwendungszweck
        /// </summary>
        public string RemittanceInformation
        {
            get; set;
        }

        public string GetRemittanceInformation(SepaTransaction otherTrans)
        {
            if (m_model != null && !string.IsNullOrEmpty(m_script))
            {
                //create JS wrapper for serailized transactions
                var list = Entities.Select(e => new JSEntityContainerWrapper(m_model.ScriptContext.ScriptContext, m_model, m_model.FieldList.Values.FirstOrDefault(a => a.Entity == e))).ToList();
                // The other transaction's entities are appended after this one's, so the script
                // sees both sets in that order. Each wrapper gets the first field-list entry bound
                // to its entity.
                list.AddRange(otherTrans.Entities.Select(e => new JSEntityContainerWrapper(m_model.ScriptContext.ScriptContext, m_model, m_model.FieldList.Values.FirstOrDefault(a => a.Entity == e))));
                var wrapper = new JSListWrapper<JSEntityContainerWrapper>(list);

                //run script
                var result = m_model.ScriptContext.Invoke(m_script, new object[] { wrapper });
                // A script result that is not a string yields null here rather than an exception.
                return result as string;
            }
            // Without a model or script the texts are joined, so "Rent" and "Fees" give
            // "Rent/Fees". A null side becomes empty, so null and "Fees" give "/Fees".
            return RemittanceInformation + "/" + otherTrans.RemittanceInformation;
        }


        /// <summary>
        /// Sepa Purpose Code
        /// </summary>
        public string PurposeCode { get; set; }

        #endregion Public Properties
    }
}
