/*
 * Plain holder of a name and two creation flags, with no logic of its own.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    class AutoCreateType
    {
        public AutoCreateType()
        {
        }

        public string Name { get; set; }

        public bool AllowCreate { get; set; }

        public bool AlwaysCreate { get; set; }
    }
}
