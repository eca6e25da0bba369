/*
 * One row in a list of log files the operator can pick for export. Each setter raises change
 * notification for binding, and FullPath joins Directory and FileName, which Path.Combine rejects
 * if either is null.
 */
using System;
using System.IO;
using DevExpress.Mvvm;

namespace TorroNix.Models
{
    public class LogFileSelectionItem : BindableBase
    {
        public LogFileSelectionItem()
        {
        }

        public string FileName
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string Directory
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public DateTime LastWriteTime
        {
            get { return GetValue<DateTime>(); }
            set { SetValue(value); }
        }

        public bool MarkedForExport
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public string FullPath => Path.Combine(Directory, FileName);
    }
}
