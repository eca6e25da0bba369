using System.Text.RegularExpressions;
using System;

namespace MelnoTec.Reporting
{
    public class FieldName
    {
        public FieldName(string regex, string pattern, string name, MatchingType matching)
        {
            Name = name;
            Pattern = pattern;
            Matching = matching;
            RegexStr = regex;
        }

        public FieldName(string pattern, string name, MatchingType matching) : this(null, pattern, name, matching)
        {
        }

        /// <summary>
        /// an regex which is used for matching
        /// </summary>
        public string RegexStr { get; private set; }

        /// <summary>
        /// describes how Pattern should be used for matching
        /// </summary>
        public MatchingType Matching { get; private set; }

        /// <summary>
        /// An simple pattern which is used for matching, if RegexStr is null
        /// </summary>
        public string Pattern { get; private set; }

        /// <summary>
        /// The name that is replacing the fieldname 
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// A regex is used only when Matching is Regex and RegexStr is set. Otherwise Pattern is
        /// used, and an empty Pattern matches nothing.
        /// </summary>
        public bool IsMatch(string fieldName)
        {
            if (Matching == MatchingType.Regex && !string.IsNullOrEmpty(RegexStr))
            {
                return Regex.IsMatch(fieldName, RegexStr);
            }
            else if (string.IsNullOrEmpty(Pattern))
            {
                return false;
            }

            // Flags are checked in the order End, Beginn, Complete, so if several are set only the
            // first set one decides. All comparisons are ordinal and case-sensitive.
            if ((Matching & MatchingType.End) != 0)
                return fieldName.EndsWith(Pattern, StringComparison.Ordinal);
            if ((Matching & MatchingType.Beginn) != 0)
                return fieldName.StartsWith(Pattern, StringComparison.Ordinal);
            if ((Matching & MatchingType.Complete) != 0)
                return fieldName.Equals(Pattern, StringComparison.Ordinal);

            return false;
        }
    }
}
