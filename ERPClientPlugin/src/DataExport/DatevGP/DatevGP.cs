/*
 * Holds one business-partner record for a DATEV export as plain settable properties with no logic
 * of its own; nothing here validates or trims the values.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.DatevGP
{
    public class DatevGP
    {
        /// <summary>
        /// AccountNo is the only integer; every other field except NaturalPerson is a string, so
        /// any length or format limits must be applied by the code that fills or writes them.
        /// </summary>
        public int AccountNo { get; set; }

        public string Name { get; set; }

        public string ShortName { get; set; }

        public string Street { get; set; }

        public string Zip { get; set; }

        public string City { get; set; }

        public string Postfach { get; set; }

        public string Country { get; set; }

        public bool NaturalPerson { get; set; }

        public string Phone { get; set; }

        public string Mail { get; set; }

        public string Fax { get; set; }

        public string VatID { get; set; }

        public string VatCountry { get; set; }

        public string BankName { get; set; }

        public string IBAN { get; set; }

        public string Swift { get; set; }

        public string NoForeign { get; set; }

        public string ClientNumber { get; set; }

        public string ContactPerson { get; set; }
    }
}
