/*
 * Static helpers that check a single address with a regex and split or rejoin separated address
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models.Mail
{
    public class EmailValidationHelper
    {
        /// <summary>
        /// Anchored and case-insensitive. The local part starts with a letter or digit and has at
        /// most 64 characters. The domain is made of dot-separated labels of at most 63 characters
        /// each, ending in any two letters or one of the listed names.
        /// </summary>
        private static readonly Regex regex = new Regex(@"\A[a-z0-9][a-z0-9._%+-]{0,63}@(?:[a-z0-9](?:[a-z0-9-]{0,61}[a-z0-9])?\.)+(?:[a-z]{2}|com|org|net|edu|gov|mil|biz|info|mobi|name|aero|asia|jobs|museum)\Z",
          RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled);

        private static readonly string[] separators = new string[] { ";", "," };

        public static bool IsEmailValid(string emailAddress)
        {
            return regex.Match(emailAddress).Length > 0;
        }

        public static IEnumerable<string> ExtractEmails(string emailsString)
        {
            return emailsString.Split(separators, StringSplitOptions.RemoveEmptyEntries)
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .Select(x => x.Trim());
        }

        /// <summary>
        /// Blank or null input gives an empty string; any other input is rejoined with semicolons.
        /// </summary>
        public static string NormalizeEmailsString(string emailsString)
        {
            if (!string.IsNullOrWhiteSpace(emailsString))
                return string.Join(";", ExtractEmails(emailsString));
            else return string.Empty;
        }
    }
}
