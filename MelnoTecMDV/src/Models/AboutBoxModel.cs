/*
 * View model for the about box. The constructor fills its bindable text properties in four steps:
 * assembly data, connection and plugin data, EULA text and third-party text. Each step catches and
 * logs its own exceptions, so one failure leaves only its own properties unset or empty and the
 * others still load. GetConfigData builds a list of ConfigDataEntry objects from the app id, cloud
 * connections, servers, the OfficePluginData probe and the loaded plugins. Each entry formats
 * itself with translated labels in ToString, and the results are joined into ConfigData. The two
 * commands hand WebAddress and MailAddress to the shell.
 */
using MelnoTec.Common;
using MelnoTec.Common.Expression;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.Connection;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Helper = TorroNix.Helper;

namespace TorroNix.Models
{
	class AboutBoxModel : ViewModelBase
	{
        /// <summary>
        /// The attribute exposes the method as a bindable command on the view model.
        /// </summary>
        [CommandAttribute]
        public void VisitSite()
        {
            try
            {
                // Passing a URL to Process.Start lets the shell open it with the default handler;
                // any failure is only logged, and the user sees nothing.
                System.Diagnostics.Process.Start(WebAddress);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }

        [CommandAttribute]
        public void WriteMail()
        {
            try
            {
                // The "mailto:" prefix makes the shell open the default mail client addressed to
                // MailAddress.
                System.Diagnostics.Process.Start("mailto:" + MailAddress);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }

		/// <summary>
		/// GetAssemblyData must succeed for WebAddress and MailAddress to be set, and the two
		/// commands rely on them.
		/// </summary>
		public AboutBoxModel()
		{
            GetAssemblyData();
            GetConfigData();
            GetEula();
            GetThirdParties();
        }

        /// <summary>
        /// Like the properties below, this uses the base class's GetValue/SetValue property store,
        /// which raises change notifications.
        /// </summary>
        public string Program
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string Version
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string Copyright
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string Author
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string Company
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string WebAddress
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string MailAddress
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string Eula
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string ThirdParties
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string ConfigData
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        private void GetEula()
        {
            try
            {
                // On failure Eula becomes an empty string rather than staying null, so the bound
                // view shows blank text.
                this.Eula = Helper.GetContentOfResourceFile("eula.txt", true);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                this.Eula = string.Empty;
            }
        }

        private void GetThirdParties()
        {
            try
            {
                this.ThirdParties = Helper.GetContentOfResourceFile("thirdparties.txt", true);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                this.ThirdParties = string.Empty;
            }
        }

        /// <summary>
        /// All assignments share one try block, so an exception in an early step leaves every later
        /// property null; e.g. a throw from GetProgramName leaves Version through MailAddress
        /// unset.
        /// </summary>
        private void GetAssemblyData()
        {
            try
            {
                this.Program = GetProgramName();
                this.Version = UtilityFunctions.ApplicationVersion;
                this.Copyright = UtilityFunctions.ApplicationCopyright;
                this.Company = UtilityFunctions.ApplicationCompany;
                this.Author = GetAuthor();
                this.WebAddress = GetWebAddress();
                this.MailAddress = GetMailAddress();
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }

        private string GetProgramName()
        {

            // Reads AssemblyProductAttribute from the assembly that contains this code, without
            // searching inherited attributes.
            object[] customAttributes = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
            if (customAttributes.Length != 0)
            {
                return ((AssemblyProductAttribute)customAttributes[0]).Product;
            }
            return string.Empty;
        }

        /// <summary>
        /// Author, WebAddress and MailAddress are fixed strings here, not read from assembly
        /// attributes.
        /// </summary>
        private string GetAuthor()
        {
            return "Example Software Cooperative, Example City/Example Country";
        }

        private string GetWebAddress()
        {
            return "http://www.vendor.example";
        }

        private string GetMailAddress()
        {
            return "sales@vendor.example";
        }

        private void GetConfigData()
        {

            try
            {
                // The order of these calls sets the order of sections in ConfigData: app id, cloud
                // connections, servers, OfficePluginData, then the other plugins.
                var result = new List<ConfigDataEntry>();
                result.Add(GetAppId());
                result.AddRange(GetCloudData());
                result.AddRange(GetServerData());
                result.Add(GetOfficePlugin());
                result.AddRange(GetPluginData());


                var stb = new StringBuilder();
                foreach (var entry in result)
                {
                    // Each entry is followed by a newline. Multi-line entries already end in one,
                    // which leaves a blank line between sections, and an entry with a blank Name
                    // adds only an empty line.
                    stb.AppendLine(entry.ToString());
                }

                this.ConfigData = stb.ToString();
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }

        /// <summary>
        /// Name is virtual so OfficePluginData can replace it with a fixed value.
        /// </summary>
        public abstract class ConfigDataEntry
        {
            protected ConfigDataEntry()
            {
            }

            public virtual string Name { get; set; }
        }

        public class CloudData : ConfigDataEntry
        {
            public string ClientId { get; set; }

            public bool Connected { get; set; }

            public override string ToString()
            {
                // A blank Name suppresses the whole entry.
                if (string.IsNullOrWhiteSpace(Name))
                    return string.Empty;

                var stb = new StringBuilder();

                stb.Append(tr._("DMS-Cloud"));
                stb.Append(": ");
                stb.AppendLine(Name);
                if (!string.IsNullOrWhiteSpace(ClientId))
                {
                    stb.Append(tr._("ClientId"));
                    stb.Append(": ");
                    stb.AppendLine(ClientId);
                }

                stb.Append(tr._("Status"));
                stb.Append(": ");
                // The status line is always written, unlike the optional ClientId line.
                if (Connected)
                    stb.AppendLine(tr._("Connected and authenticated"));
                else
                    stb.AppendLine(tr._("Not connected"));

                return stb.ToString();
            }
        }

        public class ServerData : ConfigDataEntry
        {
            public string Url { get; set; }

            public bool Connected { get; set; }

            public string Version { get; set; }

            public override string ToString()
            {
                if (string.IsNullOrWhiteSpace(Name))
                    return string.Empty;

                var stb = new StringBuilder();

                stb.Append(tr._("Server connection"));
                stb.Append(": ");
                stb.AppendLine(Name);
                if (!string.IsNullOrWhiteSpace(Url))
                {
                    stb.Append(tr._("Url"));
                    stb.Append(": ");
                    stb.AppendLine(Url);
                }

                stb.Append(tr._("Status"));
                stb.Append(": ");
                if (Connected)
                    stb.AppendLine(tr._("Connected and authenticated"));
                else
                    stb.AppendLine(tr._("Not connected"));

                if (!string.IsNullOrWhiteSpace(Version))
                {
                    stb.Append(tr._("Version"));
                    stb.Append(": ");
                    stb.AppendLine(Version);
                }

                return stb.ToString();
            }
        }

        public class AppIdEntry : ConfigDataEntry
        {
            public override string ToString()
            {
                if (string.IsNullOrWhiteSpace(Name))
                    return string.Empty;

                // The name is passed as a format argument to the translated text, e.g. Name "Main"
                // gives "Connect-App: 'Main'" before translation.
                return tr._("Connect-App: '{0}'", Name);
            }
        }

        public class PluginData : ConfigDataEntry
        {
            public string FullName { get; set; }

            public virtual bool Compatible { get; set; }

            public string Version { get; set; }

            public string Path { get; set; }

            public override string ToString()
            {
                if (string.IsNullOrWhiteSpace(Name))
                    return string.Empty;

                var stb = new StringBuilder();

                stb.Append(tr._("Plugin"));
                stb.Append(": ");
                stb.Append(Name);
                // GetPluginData fills FullName only when it differs from the display name, so the
                // quoted part appears only then.
                if (!string.IsNullOrWhiteSpace(FullName))
                    stb.Append($" ('{FullName}')");
                stb.AppendLine();

                if (!string.IsNullOrWhiteSpace(Version))
                {
                    stb.Append(tr._("Version"));
                    stb.Append(": ");
                    stb.AppendLine(Version);
                }

                // The marker line is added only for plugins flagged as incompatible.
                if (!Compatible)
                    stb.AppendLine(tr._("INCOMPATIBLE"));

                if (!string.IsNullOrWhiteSpace(Path))
                {
                    stb.Append(tr._("Path"));
                    stb.Append(": ");
                    stb.AppendLine(Path);
                }

                return stb.ToString();
            }
        }

        public class OfficePluginData : PluginData
        {
            /// <summary>
            /// Name is fixed and its setter ignores values, so the blank-Name check in ToString
            /// never applies to this type.
            /// </summary>
            public override string Name
            {
                get
                {
                    return "Office";
                }
                set { }
            }

            /// <summary>
            /// Compatible always reads true, so PluginData's incompatibility marker never shows for
            /// this entry.
            /// </summary>
            public override bool Compatible
            {
                get
                {
                    return true;
                }
                set { }
            }

            public bool PluginNotFound { get; set; }

            public bool ErrorsDetected { get; set; }

            public override string ToString()
            {
                if (string.IsNullOrWhiteSpace(Name))
                    return string.Empty;

                // The checks run in order of precedence: not found, then errors, then one line
                // that joins Name, " • Version: 16" and " • Path: 'C:\p'" when both are set.
                if (PluginNotFound)
                    return tr._("{0}: Plugin not found", Name);

                if (ErrorsDetected)
                    return tr._("{0}: Failed to check version", Name);

                var entry = Name;
                if (!string.IsNullOrWhiteSpace(Version))
                    entry += " \u2022 " + tr._("Version: {0}", Version);
                if (!string.IsNullOrWhiteSpace(Path))
                    entry += " \u2022 " + tr._("Path: '{0}'", Path);

                return entry;
            }
        }

        private AppIdEntry GetAppId()
        {
            return new AppIdEntry() { Name = Helper.AppId };
        }

        private CloudData[] GetCloudData()
        {
            var result = new List<CloudData>();

            // One CloudData per connection; with no connections this section adds nothing.
            var cloudConnections = ConnectionManager.GetCloudConnections();
            foreach (var connection in cloudConnections)
            {
                result.Add(new CloudData()
                {
                    Name = connection.Name,
                    ClientId = connection.ClientId,
                    Connected = connection.Connected
                });
            }

            return result.ToArray();
        }

        private ServerData[] GetServerData()
        {
            var result = new List<ServerData>();

            var servers = ConnectionManager.GetServers();
            foreach (var server in servers)
            {
                result.Add(new ServerData()
                {
                    Name = server.Name,
                    Url = server.Uri,
                    Connected = server.Connected,
                    Version = (server.ContentConnection as ServerConnection)?.ServerVersion,
                });
            }

            return result.ToArray();
        }

        private PluginData[] GetPluginData()
        {
            // The executing assembly's location is the base for showing each plugin path as a
            // relative path.
            Uri curPath = new Uri(System.Reflection.Assembly.GetExecutingAssembly().Location);

            string path = string.Empty;
            var result = new List<PluginData>();

            var plugins = PluginManager.Instance.AllPlugins;

            foreach (var plugin in plugins)
            {
                try
                {
                    var mpath = new Uri(plugin.Metadata.AssemblyPath);
                    // A file URI made relative to the base file, e.g. base C:/app/main.dll and
                    // plugin C:/app/plugins/p.dll gives "plugins/p.dll", and the slashes then
                    // become the platform separator. If the URI cannot be built, the raw assembly
                    // path is used instead.
                    path = curPath.MakeRelativeUri(mpath).ToString().Replace('/', System.IO.Path.DirectorySeparatorChar);
                }
                catch
                {
                    path = plugin.Metadata.AssemblyPath;
                }

                result.Add(new PluginData()
                {
                    Name = plugin.Metadata.DisplayName,
                    FullName = !plugin.Metadata.Name.Equals(plugin.Metadata.DisplayName) ? plugin.Metadata.Name : string.Empty,
                    Compatible = !plugin.Status.HasFlag(PluginCompatibilityStatus.WrongAPIVersion),
                    Version = plugin.Metadata.Version,
                    Path = path
                });
            }

            return result.ToArray();
        }

        private OfficePluginData GetOfficePlugin()
        {
            var result = new OfficePluginData();
            try
            {
                string path;
                CKVersion version;
                // The call returns whether the plugin was found, but path and version are still
                // inspected afterwards.
                var plugin = OfficePlugin.FindPlugin(out path, out version);
                if (!plugin)
                {
                    result.PluginNotFound = true;
                }
                // A null or zero version leaves Version empty, so no version appears in the
                // output.
                if (version != null && version != CKVersion.Zero)
                {
                    result.Version = version.ToString(1);
                }
                if (!string.IsNullOrWhiteSpace(path))
                {
                    // The path is shortened through TruncatePath with a limit of 80 before
                    // display.
                    result.Path = UtilityFunctions.TruncatePath(path, 80);
                }
            }
            catch
            {
                // Any exception during the probe sets ErrorsDetected. ToString checks
                // PluginNotFound first, so a not-found result set before the exception takes
                // precedence.
                result.ErrorsDetected = true;
            }

            return result;
        }
    }
}
