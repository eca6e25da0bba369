/*
 * Plain holder for a PAC id, project and description, where Project and Description start as empty
 * strings and Id as null.
 */
namespace MelnoTec.DMS.PAC
{
    public class PacInfo
    {
        public string Id;
        public string Project = string.Empty;
        public string Description = string.Empty;
    }
}
