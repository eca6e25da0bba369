/*
 * Plain holder for an action name with its parameter and data strings.
 */
namespace TorroNix
{
    public class DMSActionLink
    {
        public DMSActionLink()
        {}

        public string Action { get; set; }

        public string Param { get; set; }

        public string Data { get; set; }
    }
}
