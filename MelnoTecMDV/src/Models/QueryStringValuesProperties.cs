using System;
using System.Collections.Generic;
using System.Linq;

namespace TorroNix.Models
{
    /// <summary>One text the QueryStringDialog asks for: its name, the entered text, the values it must not repeat and its check.</summary>
    public class QueryStringValuesProperties
    {
        public delegate bool CheckDelegate(string valueToCheck, IEnumerable<string> existingValues);

        public string ValueName { get; set; }
        public string NewValue { get; set; }
        public string AdditionalText { get; set; }
        public IEnumerable<string> ExistingValues { get; set; } = new string[0];
        public CheckDelegate Criteria { get; set; }
        public int? SelectionStart { get; set; }
        public int? SelectionLength { get; set; }

        /// <summary>A display name: not blank and not one of the existing names (case ignored).</summary>
        public static bool IsAllowedDisplayName(string valueToCheck, IEnumerable<string> existingValues) =>
            !string.IsNullOrWhiteSpace(valueToCheck) && existingValues?.Any(a => string.Equals(a?.Trim(), valueToCheck.Trim(), StringComparison.CurrentCultureIgnoreCase)) != true;
    }
}
