using MelnoTec.Common;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// This class holds semantically the same string constants as described in the EnumDisplayName attributes.
    /// <para>The purpose is that the translation generator can detect these strings to be translateable.</para>
    /// <para>This class is never to be used in code.</para>
    /// </summary>
    internal static class EnumTranslationMarking
    {
        /// <summary>
        /// Entries may repeat across arrays. Each tr._ call runs only when the static initializer
        /// runs, so these arrays only mark the strings for extraction.
        /// </summary>
        private static readonly string[] _rulesStringComparison = new string[] 
            {
                tr._("Starts with"),
                tr._("Equals"),
                tr._("Equals case insensitive"),
                tr._("Equals case insensitive and with any white space"),
                tr._("Contains"),
                tr._("Ends with"),
            };

        private static readonly string[] _rulesAddressRest = new string[] 
            {
                tr._("Equals"),
                tr._("Starts with"),
                tr._("Contains"),
            };

        private static readonly string[] _rulesCombinedComparison = new string[] 
            {
                tr._("Equals"),
                tr._("And"),
                tr._("Or"),
            };
    }
}
