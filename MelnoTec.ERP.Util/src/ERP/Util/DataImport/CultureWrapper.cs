/*
 * Wraps a culture as a display name and a culture name (Id), with a de-DE default whose display
 * name carries a translated suffix; equality and hashing use Id only.
 */
using MelnoTec.Common;
using System;
using System.Globalization;

namespace MelnoTec.ERP.Util.DataImport
{
    public class CultureWrapper : IEquatable<CultureWrapper>
    {
        private static CultureWrapper m_defaultCulture;

        /// <summary>
        /// A null culture takes the default's display name and Id.
        /// </summary>
        public CultureWrapper(CultureInfo ci)
        {
            if (ci == null)
            {
                DisplayName = DefaultCulture.DisplayName;
                Id = DefaultCulture.Id;
            }
            else
            {
                DisplayName = ci.DisplayName;
                Id = ci.Name;
            }
        }

        public string DisplayName { get; set; }

        public string Id { get; set; }

        /// <summary>
        /// Built on first access and then reused; the translated suffix is added to the culture's
        /// display name.
        /// </summary>
        public static CultureWrapper DefaultCulture
        {
            get
            {
                if (m_defaultCulture == null)
                {
                    m_defaultCulture = new CultureWrapper(CultureInfo.GetCultureInfo("de-DE"));
                    var defaultText = Translator._("Standard");
                    m_defaultCulture.DisplayName = $"{m_defaultCulture.DisplayName} ({defaultText})";
                }
                return m_defaultCulture;
            }
        }

        /// <summary>
        /// Compares Id only, so two wrappers with different display names are equal when their Ids
        /// match.
        /// </summary>
        public bool Equals(CultureWrapper other)
        {
            return other != null && string.Equals(Id, other.Id);
        }
        public override int GetHashCode()
        {
            unchecked // overflow is fine
            {
                int hash = 17;
                // This parses as (hash * 31 + Id?.GetHashCode()) ?? 0, so a null Id gives 0, and
                // otherwise the result is 527 plus the hash of Id.
                hash = hash * 31 + Id?.GetHashCode() ?? 0;
                return hash;
            }
        }
    }
}
