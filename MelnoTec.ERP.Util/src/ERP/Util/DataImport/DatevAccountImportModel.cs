/*
 * Importer for DATEV account rows, with a fixed three-column field set and a rule that the third
 * column must be "C".
 */
using System.Collections.Generic;
using System.Linq;

namespace MelnoTec.ERP.Util.DataImport
{
    public class DatevAccountImportModel : DatevCsvDataImporterBase
    {
        public DatevAccountImportModel() : base()
        {
        }

        /// <summary>
        /// Shared by all instances and built once under the lock, so concurrent first calls return
        /// the same array.
        /// </summary>
        private static DataImportField[] s_datevFields;
        private static object s_syncObject = new object();
        protected override DataImportField[] GetDatevFields()
        {
            return GetDatevFieldsInternal();
        }

        private static DataImportField[] GetDatevFieldsInternal()
        {
            lock (s_syncObject)
            {
                if (s_datevFields == null)
                {
                    // Field order is the column order: key, business partner key, description.
                    var tempList = new List<DataImportField>()
                    {
                        new DataImportField("LogicalKey"),
                        new DataImportField("BusinessPartnerKey"),
                        new DataImportField("Description")
                    };
                    s_datevFields = tempList.ToArray();
                }
            }
            return s_datevFields;
        }

        /// <summary>
        /// A row with a third column is rejected unless that column is exactly "C", case-sensitive;
        /// rows with two or fewer columns pass here, as CheckData has already compared their length
        /// with the headers.
        /// </summary>
        protected override bool Validate(string[] line, out string message)
        {
            if (line.Length > 2 && line[2] != "C")
            {
                message = Common.Translator._("Der Kunden-Typ wird vom Kreditoren-Import nicht unterstützt.");
                return false;
            }
            message = string.Empty;
            return true;
        }
    }
}
