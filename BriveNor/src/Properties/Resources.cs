// Stand-in for the designer-generated resources of the add-in, which were not shipped: blank
// placeholder images for the ribbon buttons (32 x 32, the size of a large ribbon button).
using System.Drawing;

namespace BriveNor.Properties
{
    internal static class Resources
    {
        static Bitmap Blank() { return new Bitmap(32, 32); }

        internal static Bitmap dms { get { return Blank(); } }
        internal static Bitmap save { get { return Blank(); } }
        internal static Bitmap save_as { get { return Blank(); } }
        internal static Bitmap actions { get { return Blank(); } }
        internal static Bitmap showsme { get { return Blank(); } }
        internal static Bitmap save_2016 { get { return Blank(); } }
        internal static Bitmap save_as_2016 { get { return Blank(); } }
        internal static Bitmap actions_2016 { get { return Blank(); } }
        internal static Bitmap actions_dms_2016 { get { return Blank(); } }
        internal static Bitmap showsme_2016 { get { return Blank(); } }
    }
}
