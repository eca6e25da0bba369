using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using TorroNix.FileView.Models;

namespace TorroNix
{
    /// <summary>
    /// Finds the plug-ins (MEF exports of IDMSPlugin, IConnectionPlugin and IPreviewPlugin with their
    /// DMSPluginMetadata) in the assemblies of the program's folder and hands them the host
    /// (IMelveVo: the plug-in bridge). An assembly that can't be loaded or read is logged and left out.
    /// </summary>
    internal class PluginManager : Singleton<PluginManager>
    {
        private readonly CompositionContainer m_Container;

        public PluginManager()
        {
            var catalog = new AggregateCatalog();
            string folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            foreach (var file in Directory.GetFiles(folder, "*.dll"))
            {
                try
                {
                    var assemblyCatalog = new AssemblyCatalog(Assembly.LoadFrom(file));
                    // Reading the parts throws for an assembly whose types can't be loaded.
                    if (assemblyCatalog.Parts.Any())
                        catalog.Catalogs.Add(assemblyCatalog);
                }
                catch (Exception ex) when (ex is BadImageFormatException || ex is ReflectionTypeLoadException || ex is FileLoadException || ex is FileNotFoundException)
                {
                    Logging.WriteDebug("PluginManager: " + Path.GetFileName(file) + " skipped: " + ex.Message);
                }
            }
            m_Container = new CompositionContainer(catalog);
            m_Container.ComposeExportedValue<IMelveVo>(Singleton<PluginBridge>.Instance);

            AllPlugins = Load<IDMSPlugin>();
            ConnectionPlugins = Load<IConnectionPlugin>();
            PreviewPlugins = Load<IPreviewPlugin>();
        }

        private PluginEntry<T>[] Load<T>()
        {
            try
            {
                return m_Container.GetExports<T, IDMSPluginMetadata>().Select(a => new PluginEntry<T>(a)).ToArray();
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                return new PluginEntry<T>[0];
            }
        }

        public IEnumerable<PluginEntry<IDMSPlugin>> AllPlugins { get; }

        public IEnumerable<PluginEntry<IConnectionPlugin>> ConnectionPlugins { get; }

        public IEnumerable<PluginEntry<IPreviewPlugin>> PreviewPlugins { get; }

        /// <summary>Creates the preview plug-ins (once); one that fails is logged and skipped.</summary>
        public void InitPreviewPlugins()
        {
            foreach (var plugin in PreviewPlugins)
            {
                try
                {
                    _ = plugin.Value;
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            }
        }

        /// <summary>A preview controller (the preview pane) for a window.</summary>
        public IPreviewControllerInt GetPreviewController(IParentWindow parentWindow)
        {
            InitPreviewPlugins();
            return new Preview.PreviewController(parentWindow);
        }

        /// <summary>Disposes the plug-ins that were created, at the program's end.</summary>
        public void DisposePlugins()
        {
            foreach (var plugin in ConnectionPlugins.Where(a => a.IsValueCreated))
            {
                try
                {
                    plugin.Value.Dispose();
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            }
            m_Container.Dispose();
        }
    }

    [Flags]
    internal enum PluginCompatibilityStatus
    {
        None = 0,
        /// <summary>The plug-in was built against another major version of the plug-in API than the client's.</summary>
        WrongAPIVersion = 1,
    }

    /// <summary>A plug-in export with its metadata and how it fits the client's plug-in API.</summary>
    internal class PluginEntry<T> : Lazy<T, IDMSPluginMetadata>
    {
        /// <summary>The plug-in API version of the client (the file version of the API assembly).</summary>
        private static readonly Version s_apiVersion = ReadVersion(typeof(IDMSPlugin).Assembly.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version)
            ?? typeof(IDMSPlugin).Assembly.GetName().Version;

        public PluginEntry(Lazy<T, IDMSPluginMetadata> export)
            : base(() => export.Value, export.Metadata)
        {
            var version = ReadVersion(export.Metadata?.PluginAPIVersion);
            Status = version == null || version.Major != s_apiVersion.Major ? PluginCompatibilityStatus.WrongAPIVersion : PluginCompatibilityStatus.None;
        }

        public PluginCompatibilityStatus Status { get; }

        private static Version ReadVersion(string text) => Version.TryParse(text, out var version) ? version : null;
    }
}
