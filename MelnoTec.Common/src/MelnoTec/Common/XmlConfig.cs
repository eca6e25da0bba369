/*
 * Keeps one XML configuration file in memory, rereads it from disk when its refresh interval and
 * last-write time call for it, and hands out cached child sections. Each instance registers itself
 * in a ConfigCache under its lowercased full path. Reading goes through LoadRootNode, which calls
 * LoadXml to get the root element, and Persist writes the document back. Load failures raise the
 * static ConfigError event, whose handler decides whether an empty document is used or an
 * exception is thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;

namespace MelnoTec.Common
{
    public class XmlConfig : XmlSection
    {
        #region Variables

        XmlDocument xmlDoc;
        XmlNode memberMasterNode;

        DateTime lastXmlLoad;
        DateTime lastXmlFileInfo;
        int updateInterval;

        string configPath;

        /// <summary>
        /// Static and shared by every instance, so one handler sees load errors from all files.
        /// </summary>
        public static EventHandler<XmlConfigErrorArgs> ConfigError;

        ConfigCache xmlConfigBase;

        Dictionary<string, ChildSection> sections = new Dictionary<string, ChildSection>();

        #endregion

        #region Constructors

        public XmlConfig(int updateSeconds)
        {
            updateInterval = updateSeconds;

            // GetCallingAssembly is the assembly that called this constructor, so the default file
            // sits beside that caller's binary.
            var assemblyPath = new Uri(Assembly.GetCallingAssembly().CodeBase).LocalPath;

            // For an assembly at C:\app\Tool.dll this gives C:\app\Tool, to which the resolved
            // suffix is appended.
            string s = Path.Combine(Path.GetDirectoryName(assemblyPath), Path.GetFileNameWithoutExtension(assemblyPath));
            s += StringResolver.GetString(1872756206);

            configPath = Path.GetFullPath(s);

            this.xmlConfigBase = new ConfigCache();

            // Keying by lowercased full path makes differently cased paths share one entry, and a
            // later instance for the same file replaces an earlier one.
            GetRegistry().GetConfigs()[configPath.ToLower()] = this;
        }

        /// <summary>
        /// Each instance made here gets its own new ConfigCache, so only the internal constructor
        /// lets instances share a registry.
        /// </summary>
        public XmlConfig(string filename, int updateSeconds) : this(filename, updateSeconds, new ConfigCache())
        {
        }

        internal XmlConfig(string filename, int updateSeconds, ConfigCache configBase)
        {
            updateInterval = updateSeconds;
            configPath = Path.GetFullPath(filename);

            this.xmlConfigBase = configBase;

            GetRegistry().GetConfigs()[configPath.ToLower()] = this;
        }

        #endregion

        #region Accessors

        internal ConfigCache GetRegistry()
        {
            return xmlConfigBase;
        }

        internal string GetFilePath()
        {
            return configPath;
        }

        internal int GetUpdateSeconds()
        {
            return updateInterval;
        }

        internal override XmlSection CloneSection()
        {
            return null;
        }

        #endregion

        #region Update

        /// <summary>
        /// Load needs refreshing, if file is newer or interval has ended.
        /// </summary>
        private XmlDocument LoadXml()
        {
            // With interval 0 the file is checked on every call. With a negative interval it is
            // checked only when nothing is loaded. With 30 it is checked once more than 30 seconds
            // have passed since the last check.
            if (xmlDoc == null || updateInterval == 0 || (updateInterval > 0 && (DateTime.Now - lastXmlLoad).TotalSeconds > updateInterval))
            {
                // If the file has vanished, an already loaded document is kept rather than
                // discarded.
                if (File.Exists(configPath)) //only update, if file still exists
                {
                    var f = new FileInfo(configPath);

                    if (f.LastWriteTime != lastXmlFileInfo)
                    {
                        xmlDoc = null;
                    }

                    lastXmlFileInfo = f.LastWriteTime;
                }

                if (xmlDoc == null)
                {
                    // Cached sections hold the old root, so they are dropped and rebuilt on demand
                    // against the new document.
                    sections.Clear(); //perform global info update, if file has changed. cached sections need to know about new root.

                    xmlDoc = LoadConfigFile(configPath);
                    memberMasterNode = xmlDoc.SelectSingleNode(StringResolver.GetString(1872756210));
                    // Creating the element means callers get a non-null root node even from an
                    // empty document.
                    if (memberMasterNode == null)
                    {
                        memberMasterNode = xmlDoc.CreateElement(StringResolver.GetString(1872755725));
                        xmlDoc.AppendChild(memberMasterNode);
                    }
                }

                // Set even when nothing was reread, so the interval restarts from this check.
                lastXmlLoad = DateTime.Now;
            }

            return xmlDoc;
        }

        private static XmlDocument LoadConfigFile(string filePath)
        {
            try
            {
                var xd = new XmlDocument();

                // A missing file yields an empty document, not an error.
                if (File.Exists(filePath))
                {
                    xd.Load(filePath);
                }

                return xd;
            }
            catch (Exception ex)
            {
                var args = new XmlConfigErrorArgs(StringResolver.GetString(1872755737) + filePath + StringResolver.GetString(1872755782) + ex.Message);
                // Raised with a null sender, and a handler can set IgnoreError to choose an empty
                // document over the exception.
                EventHandlerExt.Raise(ConfigError, null, args);

                if (args.IgnoreError)
                {
                    return new XmlDocument();
                }
                else
                {
                    throw new Exception(StringResolver.GetString(1872755737) + filePath + StringResolver.GetString(1872755782) + ex.Message, ex);
                }
            }
        }

        #endregion

        #region Write Access

        /// <summary>
        /// Returns the root node and the loaded document.
        /// </summary>
        internal override XmlNode LoadRootNode(bool autocreate, out XmlDocument doc)
        {
            // autocreate is not used here because LoadXml already creates a missing root.
            doc = LoadXml();

            return memberMasterNode;
        }

        internal override void Persist()
        {
            xmlDoc.Save(configPath);
        }

        /// <summary>
        /// Forces the next LoadXml to reload from disk regardless of interval or timestamp.
        /// </summary>
        public override void PerformConfigUpdate()
        {
            xmlDoc = null;
            sections.Clear();
        }

        public override IConfig GetSection(string name)
        {
            ChildSection s;
            // Names are matched with the dictionary's default, case-sensitive comparer, and one
            // ChildSection per name is reused until the next reload.
            if (sections.TryGetValue(name, out s))
            {
                return s;
            }
            else
            {
                s = sections[name] = new ChildSection(this, name);
                return s;
            }
        }

        #endregion
    }

    public class XmlConfigErrorArgs : EventArgs
    {
        string msg;
        bool ignore;

        public XmlConfigErrorArgs(string message)
        {
            ErrorMessage = message;
            // Starts false, so the loader throws unless a handler opts out.
            IgnoreError = false;
        }

        public string ErrorMessage
        {
            get { return msg; }
            private set { msg = value; }
        }

        public bool IgnoreError
        {
            get { return ignore; }
            set { ignore = value; }
        }
    }
}
