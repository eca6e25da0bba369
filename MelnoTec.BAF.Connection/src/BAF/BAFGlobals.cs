/*
 * Collects string constants for a root resource name, two app-management permission names and a
 * scan prefix.
 */
using MelnoTec.DMS;

namespace MelnoTec.BAF
{
    internal class BAFGlobals
    {
        public const string BAFRootResource = "__baf";
        public const string AppManagementPermission = "baf_app_mgmt";
        public const string AppManagementEditCredentials = "baf_app_edit_cred";
        public const string BAFScanPrefix = "baf";
    }
}
