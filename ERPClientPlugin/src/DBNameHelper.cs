/*
 * Turns arbitrary text into lowercase names built from a to z, digits and underscores, and checks
 * names against those rules. ConvertName lowercases, spells out some special letters and strips
 * accents through Unicode decomposition. It replaces every other character with an underscore,
 * then appends a counter until the name avoids every entry in the invalid list. A null input
 * returns null.
 */
using MelnoTec.Common;
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    static class DBNameHelper
    {
        public static bool IsValidDBName(string s)
        {
            return IsValidDBName(s, new string[0]);
        }

        public static string ConvertName(string s, string[] invalidNames = null)
        {
            if (s == null)
                return null;
            s = s.ToLower();
            s = s.Replace(w.bcm(-643510291) /*"ß"*/, w.bcm(-643510315) /*"ss"*/).Replace(w.bcm(-643510308) /*"Ä"*/, w.bcm(-643510332) /*"Ae"*/).Replace(w.bcm(-643510321) /*"Ö"*/, w.bcm(-643510345) /*"Oe"*/).Replace(w.bcm(-643510338) /*"Ü"*/, w.bcm(-643510362) /*"Ue"*/);
            // FormD decomposition splits a letter such as é into e plus a combining mark, and the
            // loop drops the mark, so café becomes cafe.
            string normalized = s.Normalize(NormalizationForm.FormD);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < normalized.Length; i++)
            {
                char c = normalized[i];
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                {
                    // A digit is kept only after the first output character, so a leading digit
                    // becomes an underscore. A space or hyphen also becomes an underscore, so "a
                    // b" gives "a_b".
                    if ((c >= 'a' && c <= 'z') || (sb.Length != 0 && Char.IsNumber(c)))
                    {
                        sb.Append(c);
                    }
                    else
                    {
                        sb.Append(w.bcm(-643498379) /*"_"*/);
                    }
                }
            }
            if (sb.ToString().StartsWith(w.bcm(-643510359) /*"_"*/))
                sb.Insert(0, '_');

            int counter = 2;
            string str = sb.ToString();
            string final = str;
            // A name whose last character is an underscore gets a suffix appended before the
            // uniqueness check.
            if (final.LastOrDefault() == '_')
                final += w.bcm(-643508652) /*"1"*/;
            // On a collision the counter starts at 2 and is appended to the unsuffixed name. With
            // invalid names abc and abc2, the input abc becomes abc3.
            while (invalidNames != null && invalidNames.Contains(final))
            {
                final = str + (counter++).ToString();
            }
            return final;

        }

        private static bool IsValidDBName(string s, string[] invalidNames)
        {
            // The public overload passes an empty list, so only the character rules apply there. a
            // to z and underscore are allowed anywhere and digits anywhere except first: "a1" is
            // valid, while "1a" and "A" are not. An empty string passes.
            if (invalidNames.Contains(s)) // Reserved names
                return false;
            for (int i = 0; i < s.Length; i++)
            {
                var c = s[i];
                if (c < 'a' || c > 'z')
                {
                    if (c != '_')
                    {
                        if (i == 0 || !Char.IsNumber(c))
                            return false;
                    }
                }
            }
            return true;
        }
    }
}
