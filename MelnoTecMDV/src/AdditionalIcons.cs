/*
 * Adds four 512 by 512 SVG icons under fixed names to the shared icon cache, guarded by a static
 * flag so that they are added only once.
 */
using MelnoTec.Common.WPF;

namespace TorroNix
{
    /// <summary>
    /// Defines additional application icons.
    /// </summary>
    class AdditionalIcons
    {
        /// <summary>
        /// Set only after all four registrations succeed; if one of them throws, a later call
        /// starts over with the first icon.
        /// </summary>
        private static bool alreadyRegistered;
        /// <summary>
        /// Registers the application icons in the global icon cache.
        /// </summary>
        public static void RegisterIcons()
        {
            // Once the flag is set, repeated calls return without doing anything.
            if (!alreadyRegistered)
            {
                // Each entry pairs a name with a relative SVG path and a size of 512 by 512.
                var newIcons = new IconInfo[]
                {
                    new IconInfo("S_Office365")
                    {
                        Path = "Runtime/Client3/Icons/Segoe/EA86.svg",
                        Width = 512,
                        Height = 512
                    },

                    new IconInfo("S_UserToUser")
                    {
                        Path = "Runtime/Client3/Icons/Segoe/EBD8.svg",
                        Width = 512,
                        Height = 512
                    },
                    
                    new IconInfo("S_FileReceive")
                    {
                        Path = "Runtime/Client3/Icons/Segoe/EC39.svg",
                        Width = 512,
                        Height = 512
                    },

                    new IconInfo("S_Email")
                    {
                        Path = "Runtime/Client3/Icons/Segoe/EDDA.svg",
                        Width = 512,
                        Height = 512
                    }
                };

                foreach (var info in newIcons)
                {
                    Icons.RegisterCustomIcon(info);
                }

                alreadyRegistered = true;
            }
        }
    }
}
