/*
 * Holds one file's path, the list of references read from it and whether reading it failed;
 * References stays null until assigned.
 */
using System.Collections.Generic;
using System.IO;

namespace MelnoTec.ERP.Util.XmlImporter
{
    public class ReferencedFileData
    {
        public ReferencedFileData()
        {
            
        }

        private string file;
        public string File {
            get => file;
            set => file = value;
        }

        private List<string> references;
        public List<string> References {
            get => references;
            set => references = value;
        }

        private bool hasReadError;
        public bool HasReadError {
            get => hasReadError;
            set => hasReadError = value;
        }
    }
}
