using System;
using System.Reflection;

namespace MelnoTec.DMS.App.Connect
{
    /// <summary>
    /// Created inside a separate application domain to look at an executable without loading it
    /// into the caller's domain: it tells whether the file is the desktop client, whose assembly
    /// is named MelnoTecMDV.
    /// </summary>
    public class RenlarelSMECheckProxy : MarshalByRefObject
    {
        private const string DesktopClientAssembly = "MelnoTecMDV";

        public bool IsValidRenlarelSMEAssembly(string path)
        {
            try
            {
                return string.Equals(AssemblyName.GetAssemblyName(path).Name, DesktopClientAssembly, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
