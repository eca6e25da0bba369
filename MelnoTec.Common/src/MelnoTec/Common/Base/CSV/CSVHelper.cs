namespace MelnoTec.Common.Base.CSV
{
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// Class CSVHelper.
    /// </summary>
    public class CSVHelper
    {
        /// The table for converting cells for normal encoding.
        /// <summary>
        /// The cell conversion table
        /// </summary>
        private static Dictionary<char, KeyValuePair<bool, string>> cellConversionTable;

        /// The table for converting cells for alternate encoding.
        /// <summary>
        /// The cell conversion table alternate
        /// </summary>
        private static Dictionary<char, KeyValuePair<bool, string>> cellConversionTableAlternate;

        /// <summary>
        /// Initializes static members of the <see cref="CSVHelper" /> class.
        /// </summary>
        static CSVHelper()
        {
            cellConversionTable = new Dictionary<char, KeyValuePair<bool, string>>();
            // Each entry pairs a flag saying whether the character forces the cell to be enclosed
            // with the text written in its place. A quote is doubled.
            cellConversionTable.Add('"', new KeyValuePair<bool, string>(true, "\"\""));
            cellConversionTable.Add(' ', new KeyValuePair<bool, string>(true, " "));
            cellConversionTable.Add(';', new KeyValuePair<bool, string>(true, ";"));
            cellConversionTable.Add('\\', new KeyValuePair<bool, string>(true, "\\"));
            // Carriage returns are dropped and do not force enclosure; newlines are kept and do
            // force it.
            cellConversionTable.Add('\r', new KeyValuePair<bool, string>(false, string.Empty));
            cellConversionTable.Add('\n', new KeyValuePair<bool, string>(true, "\n"));

            // This table currently holds the same entries as the normal one, so the
            // useAlternateCsvEncode flag has no effect.
            cellConversionTableAlternate = new Dictionary<char, KeyValuePair<bool, string>>();
            cellConversionTableAlternate.Add('"', new KeyValuePair<bool, string>(true, "\"\""));
            cellConversionTableAlternate.Add(' ', new KeyValuePair<bool, string>(true, " "));
            cellConversionTableAlternate.Add(';', new KeyValuePair<bool, string>(true, ";"));
            cellConversionTableAlternate.Add('\\', new KeyValuePair<bool, string>(true, "\\"));
            cellConversionTableAlternate.Add('\r', new KeyValuePair<bool, string>(false, string.Empty));
            cellConversionTableAlternate.Add('\n', new KeyValuePair<bool, string>(true, "\n"));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CSVHelper" /> class.
        /// </summary>
        public CSVHelper()
        {
        }

        /// <summary>
        /// Gets the CSV string.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="separator">The separator.</param>
        /// <param name="bracket">The bracket.</param>
        /// <param name="useAlternateCsvEncode">Is to be used an alternate CSV encode alg</param>
        /// <returns>Escaped CSV string.</returns>
        public static string GetCSVString(string message, char? separator = null, char? bracket = null, bool useAlternateCsvEncode = false)
        {
            return GetCSVString(message, false, separator, bracket, useAlternateCsvEncode);
        }

        /// <summary>
        /// Gets the CSV string.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="noEnclose">Do not enclose string in brackets.</param>
        /// <param name="separator">The separator.</param>
        /// <param name="bracket">The bracket.</param>
        /// <param name="useAlternateCsvEncode">Is to be used an alternate CSV encode alg</param>
        /// <returns>Escaped CSV string.</returns>
        public static string GetCSVString(string message, bool noEnclose, char? separator = null, char? bracket = null, bool useAlternateCsvEncode = false)
        {
            // enclose cell in brakets
            bool encloseCell = true;
            // check null
            if (string.IsNullOrEmpty(message))
                return string.Empty;

            // Sonderzeichen becomes true once any character requires the cell to be enclosed.
            int Pos;
            bool Sonderzeichen = false;
            StringBuilder builder = new StringBuilder(message.Length * 2);

            for (Pos = 0; Pos < message.Length; Pos++)
            {
                KeyValuePair<bool, string> entry;
                bool fnd;

                if (useAlternateCsvEncode)
                    fnd = cellConversionTableAlternate.TryGetValue(message[Pos], out entry);
                else
                    fnd = cellConversionTable.TryGetValue(message[Pos], out entry);

                if (fnd)
                {
                    Sonderzeichen |= entry.Key;
                    builder.Append(entry.Value);
                }
                else if (message[Pos] == separator)
                {
                    Sonderzeichen |= encloseCell;
                    builder.Append(message[Pos]);
                }
                else if (message[Pos] != bracket)
                    builder.Append(message[Pos]);
            }

            if (bracket == null)
            {
                // The default bracket is applied only after the loop, so stripping never happens
                // when no bracket is passed.
                bracket = '\"';
            }

            // For example, a;b becomes "a;b", while ab is returned unchanged.
            if (Sonderzeichen && !noEnclose)
            {
                // Wenn Zeichen in Spezialzeichentablle enthalten, Klammern drumlegen
                return bracket + builder.ToString() + bracket;
            }
            else
            {
                return builder.ToString();
            }
        }
    }
}
