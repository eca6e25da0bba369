/*
 * Extension that adds an increment version to a CKVersion in place, with each field kept within 0
 * to 999. The most significant nonzero field of the increment decides which lower fields are reset
 * to zero. Carries then ripple upward. If Major passes 999, the lower fields are bumped on a copy
 * at the last displayed field and copied back. Major is then capped at 999 and the method returns
 * true when it is still out of range.
 */
using MelnoTec.Common;

namespace MelnoTec.DMS
{
    internal static class CKVersionHelper
    {
        public static bool Increment(this CKVersion ver, CKVersion incVer, int displayedVersionFields)
        {
            bool overflow = false;

            if (incVer.Major > 0 && incVer.Minor == 0 && incVer.Patch == 0 && incVer.Build == 0)
            {
                ver.Major += incVer.Major;
                ver.Minor = 0; 
                ver.Patch = 0; 
                ver.Build = 0;
            }
            else
                if (incVer.Minor > 0 && incVer.Patch == 0 && incVer.Build == 0)
                    {
                        ver.Major += incVer.Major;
                        ver.Minor += incVer.Minor; 
                        ver.Patch = 0; 
                        ver.Build = 0;
                    }
                else
                    if (incVer.Patch > 0 && incVer.Build == 0)
                        {
                            ver.Major += incVer.Major;
                            ver.Minor += incVer.Minor;
                            ver.Patch += incVer.Patch; 
                            ver.Build = 0;
                        }
                    else
                        {
                            ver.Major += incVer.Major;
                            ver.Minor += incVer.Minor;
                            ver.Patch += incVer.Patch;
                            ver.Build += incVer.Build;
                        }
            // Each carry also resets every lower field. Example: 1.2.999.1000 first becomes
            // 1.2.1000.0, then 1.3.0.0.
            if (ver.Build > 999)
            {
                ver.Build = 0;
                ver.Patch++;
            }

            if (ver.Patch > 999)
            {
                ver.Build = 0;
                ver.Patch = 0;
                ver.Minor++;
            }

            if (ver.Minor > 999)
            {
                ver.Build = 0;
                ver.Patch = 0;
                ver.Minor = 0;
                ver.Major++;
            }


            // The copy is bumped at the lowest displayed field: case 4 bumps Build and case 1
            // bumps Major. Any other field count leaves the copy unchanged. Example: with 3 fields
            // and a copy of 1000.4.999.7, Build becomes 0 and Patch 1000, which the carry below
            // turns into Minor 5, Patch 0 and Build 0.
            if (ver.Major > 999)
            {
                CKVersion cOverflow = new CKVersion( ver);

                switch (displayedVersionFields)
                {
                    case 4:
                        cOverflow.Build++;
                        break;
                    case 3:
                        cOverflow.Build = 0;
                        cOverflow.Patch++;
                        break;
                    case 2:
                        cOverflow.Build = 0;
                        cOverflow.Patch = 0;
                        cOverflow.Minor++;
                        break;
                    case 1:
                        cOverflow.Build = 0;
                        cOverflow.Patch = 0;
                        cOverflow.Minor = 0;
                        cOverflow.Major++;
                        break;
                }
                // Wenn durch inkrement der nicht angezeigten
                // Versions-Felder ein Überlauf von 1000 entsteht
                // muss dieser behandelt und nachgezogen werden.
                if (cOverflow.Build > 999)
                {
                    cOverflow.Build = 0;
                    cOverflow.Patch++;
                }
                if (cOverflow.Patch > 999)
                {
                    cOverflow.Build = 0;
                    cOverflow.Patch = 0;
                    cOverflow.Minor++;
                }
                if (cOverflow.Minor > 999)
                {
                    cOverflow.Build = 0;
                    cOverflow.Patch = 0;
                    cOverflow.Minor = 0;
                    cOverflow.Major++;
                }
                // Für die Versions-Felder, die 
                // innerhalb des Wertebereiches sind,
                // muss der neue Wert übernommen werden.
                ver.Build = cOverflow.Build;
                ver.Patch = cOverflow.Patch;
                ver.Minor = cOverflow.Minor;
                ver.Major = cOverflow.Major;
                // Wenn trotz des Überlaufs der Versions-Bereich
                // den gültigen Bereich verlässt, setze
                // die Overflow-Flag auf TRUE.
                if ( ver.Major > 999 )
                {
                    ver.Major = 999;
                    overflow = true;
                }
            }
            return overflow;
        }
    }
}
