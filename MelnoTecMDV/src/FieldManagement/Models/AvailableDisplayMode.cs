/*
 * Pairs a name, which may be null, with a DisplayMode value.
 */
namespace TorroNix.FieldManagement.Models
{
    using System;

    public class AvailableDisplayMode
    {
        public AvailableDisplayMode()
        {
        }

        public String? Name { get; set; }

        public DisplayMode DisplayMode { get; set; }
    }
}
