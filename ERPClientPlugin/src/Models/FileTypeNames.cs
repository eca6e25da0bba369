using System.Runtime.InteropServices;
using System.Text;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// The names the system gives file types (".docx" -> its document type name), for the output types a report
    /// template offers; the extension itself where the system knows no name.
    /// </summary>
    internal static class FileTypeNames
    {
        private const int ASSOCSTR_FRIENDLYDOCNAME = 3;

        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        private static extern int AssocQueryString(int flags, int str, string assoc, string extra, StringBuilder outBuffer, ref int outSize);

        public static string GetNameForExtension(string extension)
        {
            try
            {
                int size = 256;
                var name = new StringBuilder(size);
                if (AssocQueryString(0, ASSOCSTR_FRIENDLYDOCNAME, extension, null, name, ref size) == 0 && name.Length > 0)
                    return name.ToString();
            }
            catch (System.Exception)
            {
                // no shell here (shlwapi missing): the extension stands for its type
            }
            return extension;
        }
    }
}
