/*
 * Defines the four CSV columns of the account export, Konto, Suchname, Länderkennzeichen and
 * Kontotext, in that order, each read from a DatevAccount. The account number is required and
 * written as text of at most nine characters; the other three columns are optional. A new list is
 * built on every access.
 */
using System.Collections.Generic;
using MelnoTec.DMS.ClientPlugin.ERP.DataExport.Datev;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.DatevAccount
{
    internal class DatevAccountFormat : DatevProCommon
    {
        #region Export Fields
        public override List<FieldDefinitionBase> ValueFields
        {
            get
            {
                return new List<FieldDefinitionBase>
                {
                    new TextFieldDefinition("Konto", a => (a as DatevAccount).AccountNo, 9, false),
                    new TextFieldDefinition("Suchname", a => (a as DatevAccount)?.Name, 40),
                    new TextFieldDefinition("Länderkennzeichen", a => (a as DatevAccount)?.Language, 5),
                    new TextFieldDefinition("Kontotext", a => (a as DatevAccount)?.LongName, 300),
                };
            }
        }
        #endregion
    }
}
