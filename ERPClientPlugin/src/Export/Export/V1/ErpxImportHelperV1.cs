/*
 * Opens a PAC package file with the fixed password held in m_pwd and offers private helpers for
 * reading it. GetIDFromFileName finds a file entry in a directory by matching its filesystem-safe
 * name without regard to case. GetLatestVersionInfo returns a file's version list. ReadFromStream
 * deserializes JSON with Newtonsoft.Json.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.Export.Export.V1;
using MelnoTec.DMS.PAC;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.Export.Export.V1
{
    internal static class ErpxImportHelperV1
    {
        internal static string m_pwd = "DFQ45#adg(452";
        
        
        #region Helpers
        private static string GetIDFromFileName(PACFile pacFile, string directory, string filename)
        {
            string filenameWithErpxExtension = filename;
            filenameWithErpxExtension = UtilityFunctions.CreateValidFileSystemName(filenameWithErpxExtension);

            // Both names are lower-cased, so names that differ only in case match, and the first
            // match wins. A missing entry throws a plain Exception that names the file.
            var file = pacFile.GetEntries(directory, PacFSEntryType.File).FirstOrDefault(f => f.Name.ToLower() == filenameWithErpxExtension.ToLower());
            if (file == null)
            {
                throw new Exception("Export-File \"" + filenameWithErpxExtension + "\" does not exist!");
            }

            return file.Id;
        }

        private static System.Collections.Generic.IEnumerable<PacVersionInfo> GetLatestVersionInfo(PACFile pacFile, string exportId)
        {
            // Returns the whole Versions collection of the file with the given id, not a single
            // entry.
            return pacFile.GetFile(exportId).Versions;
        }

        private static T ReadFromStream<T>(Stream stream)
        {
            JsonSerializer serializer = new JsonSerializer();
            // Disposing the StreamReader also disposes the stream that was passed in, so the
            // caller cannot reuse it afterwards.
            using (StreamReader sr = new StreamReader(stream))
            using (JsonTextReader reader = new JsonTextReader(sr))
            {
                return serializer.Deserialize<T>(reader);
            }
        }


        #endregion //Helpers

        public static PACFile OpenPacFile(string filename)
        {
            return PACFile.Open(Singleton<DummyProgressStatus, DummyProgressStatus>.Instance, filename, m_pwd);
        }
    }
}
