/*
 * Supplies plugin metadata for MEF exports and fills gaps from the plugin assembly's attributes.
 * The constructor reads the assembly of the given type and derives the path, name, display name,
 * file version and plugin API version.
 */
using System;
using System.ComponentModel.Composition;
using System.Reflection;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.Common;

namespace MelnoTec.DMS.ClientPlugin.Base
{
    [MetadataAttribute]
    public class DMSPluginMetadataAttribute : Attribute
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Version { get; set; }
        public string AssemblyPath { get; private set; }

        public string PluginAPIVersion { get; private set; }

        /// <summary>
        /// Named arguments of an attribute are assigned after its constructor runs. At this point
        /// Name, DisplayName and Version are therefore still empty and always receive the derived
        /// defaults, which named arguments then replace.
        /// </summary>
        public DMSPluginMetadataAttribute(Type type)
        {
            try
            {
                this.AssemblyPath = new Uri(type.Assembly.CodeBase).LocalPath;
            }
            catch
            {
                this.AssemblyPath = "";
            }
            if (string.IsNullOrEmpty(Name))
            {
                Name = type.Assembly.GetName().Name;
            }
            // Falls back from AssemblyTitle to AssemblyProduct to the assembly name.
            if (string.IsNullOrEmpty(DisplayName))
            {
                object[] attributes = type.Assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                if (attributes.Length == 0)
                {
                    attributes = type.Assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                    if (attributes.Length == 0)
                    {
                        DisplayName = Name;
                    }
                    else
                    {
                        DisplayName = ((AssemblyProductAttribute)attributes[0]).Product;
                    }
                }
                else
                {
                    DisplayName = ((AssemblyTitleAttribute)attributes[0]).Title;
                }

            }
            if (string.IsNullOrEmpty(Version))
            {
                object[] attributes = type.Assembly.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
                if (attributes.Length == 0)
                {
                    // Without a file version attribute the version defaults to 0.0.0.0.
                    Version = "0.0.0.0";
                }
                else
                {
                    Version = ((AssemblyFileVersionAttribute)attributes[0]).Version;
                }
            }

            object[] apiversion = type.Assembly.GetCustomAttributes(
                typeof(PluginAPIVersionAttribute), false);
            if (apiversion.Length == 0)
            {
                this.PluginAPIVersion = this.Version;
            }
            else
            {
                this.PluginAPIVersion = ((PluginAPIVersionAttribute)apiversion[0]).Version;
            }
        }
    }
}
