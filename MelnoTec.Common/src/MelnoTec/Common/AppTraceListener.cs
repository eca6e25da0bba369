/*
 * Supplies a base trace listener with its settings: product name, log directory, a fixed log file
 * name, a per-user switch and the current Windows user name, each through overrides the base class
 * reads. The product name comes from the constructor argument or the entry assembly's name, while
 * the directory, file name and per-user flag are set through public properties.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Principal;

namespace MelnoTec.Common
{
    public class AppTraceListener : CKTraceListener
    {
        private bool userLogfile = false;
        private string productName;
        /// <summary>
        /// Read once when the instance is created, so later changes of the working directory don't
        /// move the log.
        /// </summary>
        private string logPath = Directory.GetCurrentDirectory();
        private string fileName;

        private string userName;

        public AppTraceListener()
            : base()
        {
            productName = Assembly.GetEntryAssembly().GetName().Name;
        }

        public AppTraceListener(string productName)
        {
            this.productName = productName;
        }

        public bool UserLogfile
        {
            get { return userLogfile; }
            set
            {
                userLogfile = value;
            }
        }

        protected override bool PerUserLogfile
        {
            get
            {
                return userLogfile;
            }
        }

        protected override string ProductName
        {
            get { return productName; }
        }

        public string LogPath
        {
            get { return logPath; }
            set { logPath = value; }
        }

        protected override string LogFilePath
        {
            get { return logPath; }
        }

        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        /// <summary>
        /// The timestamp is ignored, so every call gives the same name, which stays null until
        /// FileName is set.
        /// </summary>
        public override string GetLogFileName(DateTime timestamp)
        {
            return FileName;
        }

        protected override string UserName
        {
            get
            {
                // Looked up on first read and then cached for the listener's lifetime.
                if (this.userName == null)
                {
                    this.userName = WindowsIdentity.GetCurrent().Name;
                }

                return this.userName;
            }
        }

        protected override void TraceException(Exception ex)
        {
        }
    }
}
